using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NAudio.Wave;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DigitalVoice.Models.Configs;
using Resto.Front.Api.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.DigitalVoice.Tests
{
    /// <summary>
    /// Joins the plug-in as the example host does: PluginContext on the stand-in host, pluginConfig.json and
    /// Sounds/ beside the entry assembly, events raised through the stand-in's notifications.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected static readonly string BaseDirectory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
        protected static readonly string ConfigPath = Path.Combine(BaseDirectory, "pluginConfig.json");
        protected readonly StandInHost Host = new StandInHost(Path.Combine(Path.GetTempPath(), "DigitalVoiceTests", Guid.NewGuid().ToString()));
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console;
        protected DigitalVoicePlugin Plugin;

        static PluginTest()
        {
            // A tenth of a second of silence for every stage's sound, named after its property.
            Directory.CreateDirectory(Path.Combine(BaseDirectory, "Sounds"));
            foreach (var name in StageSounds(Config()).Select(x => x.Name).Append("Tone"))
            {
                using var writer = new WaveFileWriter(Path.Combine(BaseDirectory, "Sounds", name + ".wav"), new WaveFormat(8000, 16, 1));
                writer.Write(new byte[1600], 0, 1600);
            }
        }

        protected PluginTest()
        {
            console = TextWriter.Synchronized(output);
            Console.SetOut(console);
            // As at a fresh start of the host: no config has been loaded yet.
            DigitalVoicePlugin._currentConfig = null;
        }

        /// <summary>
        /// Every stage of the V1 config with its config object, keyed by property name.
        /// </summary>
        private static IEnumerable<(string Name, SoundConfig Config)> StageSounds(PluginConfig config)
        {
            var v1 = (V1)config.Versions;
            return new object[] { v1.KitchenOrderConfig, v1.BalanserConfig, v1.DeliveryOrderConfig }.SelectMany(section =>
                section.GetType().GetProperties()
                    .Where(p => typeof(SoundConfig).IsAssignableFrom(p.PropertyType))
                    .Select(p => (p.Name, (SoundConfig)p.GetValue(section))));
        }

        /// <summary>
        /// An enabled config with the three sections on and one enabled sound a stage, "Property.wav".
        /// </summary>
        protected static PluginConfig Config(Action<V1> change = null)
        {
            var config = new PluginConfig { IsEnabled = true };
            var v1 = (V1)config.Versions;
            v1.KitchenOrderConfig.IsEnable = v1.BalanserConfig.IsEnable = v1.DeliveryOrderConfig.IsEnable = true;
            foreach (var (name, stage) in StageSounds(config))
            {
                stage.Sounds = new List<Sound> { new Sound { Path = name + ".wav", IsEnable = true } };
            }
            change?.Invoke(v1);
            return config;
        }

        protected void Start(PluginConfig config)
        {
            DigitalVoicePlugin.PluginConfigManager.Save(config);
            Plugin = new DigitalVoicePlugin();
        }

        /// <summary>
        /// What the device and popup stand-ins printed so far; the synchronized writer locks on itself.
        /// </summary>
        protected string Output()
        {
            lock (console)
            {
                return output.ToString();
            }
        }

        protected int Count(string text) => Host.Log.Lines.Count(line => line.Contains(text));

        protected void WaitFor(string text, int count = 1)
        {
            Assert.True(SpinWait.SpinUntil(() => Count(text) >= count, 5000),
                $"'{text}' not logged {count} time(s):\n{string.Join("\n", Host.Log.Lines)}");
        }

        protected void WaitForSound(string name, int count = 1) => WaitFor("Звук " + name + ".wav", count);

        protected int Sounds(string name) => Count("Звук " + name + ".wav");

        /// <summary>
        /// Tells the host of a kitchen order event, with a new kitchen order (the ids of <paramref name="like"/>
        /// where given) and its base order in the given status.
        /// </summary>
        protected KitchenOrder Kitchen(EntityEventType eventType, KitchenOrderProcessingStatus status, OrderStatus baseStatus = OrderStatus.New, KitchenOrder like = null)
        {
            var order = new KitchenOrder { Id = like?.Id ?? Guid.NewGuid(), BaseOrderId = like?.BaseOrderId ?? Guid.NewGuid(), ProcessingStatus = status };
            Host.Operations.Store(new Order { Id = order.BaseOrderId, Status = baseStatus });
            Host.Raise(eventType, order);
            return order;
        }

        /// <summary>
        /// Tells the host of a delivery order event, with its kitchen order where items are given, and waits until
        /// the plug-in has read the order back, as the host's state may change after that.
        /// </summary>
        protected void Delivery(EntityEventType eventType, Guid id, DeliveryStatus status, OrderStatus baseStatus = OrderStatus.New, List<KitchenOrderItem> kitchenItems = null)
        {
            if (kitchenItems != null)
            {
                Host.Operations.Store(new KitchenOrder { Id = id, BaseOrderId = id, Items = kitchenItems });
            }
            Host.Operations.Store(new Order { Id = id, Status = baseStatus });
            int read = Count("StoreSnapshot") + Count("DeliveryChangesStatus");
            Host.Raise(eventType, new DeliveryOrder { Id = id, DeliveryStatus = status });
            Assert.True(SpinWait.SpinUntil(() => Count("StoreSnapshot") + Count("DeliveryChangesStatus") > read, 5000), "delivery event not read back");
        }

        public void Dispose()
        {
            Plugin?.Dispose();
        }
    }
}
