// Stand-in of the Windows audio endpoints (the device): the devices are the names in the environment variable
// AUDIO_DEVICES, separated by semicolons, or one device named "Speakers" when it is unset; the default is the first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render
    }

    public enum DeviceState
    {
        Active
    }

    public enum Role
    {
        Multimedia
    }

    public enum AudioClientShareMode
    {
        Shared
    }

    public class MMDevice
    {
        internal MMDevice(string name)
        {
            FriendlyName = name;
            DeviceFriendlyName = name;
        }

        public string FriendlyName { get; }

        public string DeviceFriendlyName { get; }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
        {
            var names = Environment.GetEnvironmentVariable("AUDIO_DEVICES") ?? "Speakers";
            return names.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(name => new MMDevice(name.Trim())).ToList();
        }

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            return EnumerateAudioEndPoints(dataFlow, DeviceState.Active).First();
        }

        // Holds nothing to release.
        public void Dispose()
        {
        }
    }
}
