// Stand-in of the host SDK: the plug-in contract and the static context through which a plug-in reaches the host.
using System;
using Resto.Front.Api.StandIn;

namespace Resto.Front.Api
{
    /// <summary>
    /// A plug-in: the host creates it and disposes it when it unloads.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// The host's services, set up by the host (here the stand-in host) before it creates a plug-in.
    /// </summary>
    public static class PluginContext
    {
        public static HostLog Log { get; private set; }

        public static HostOperations Operations { get; private set; }

        public static HostNotifications Notifications { get; private set; }

        public static HostIntegration Integration { get; private set; }

        internal static void Initialize(StandInHost host)
        {
            Log = host.Log;
            Operations = host.Operations;
            Notifications = host.Notifications;
            Integration = host.Integration;
        }
    }
}
