/*
 * These tests check how DigitalVoicePlugin creates, reads and reloads its JSON settings file at
 * ConfigPath through the static PluginConfigManager. Each test prepares the file first and then
 * constructs the plugin, because the settings are read during construction and
 * PluginConfigManager.Current holds the result. The reload test waits for ConfigChanged before it
 * raises an event, so the event is handled with the new settings.
 */
using System;
using System.IO;
using System.Threading;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.DigitalVoice.Models.Configs;
using Xunit;

namespace Resto.Front.Api.DigitalVoice.Tests
{
    public class SettingsTests : PluginTest
    {
        [Fact]
        public void MissingConfigIsWrittenWithDefaultsAndReadsBack()
        {
            // With the file deleted, the constructor finds nothing to read, so every value checked
            // below comes from the defaults it writes.
            File.Delete(ConfigPath);

            Plugin = new DigitalVoicePlugin();

            // The check runs right after construction with no wait, so the default file is
            // expected to exist as soon as the constructor returns.
            Assert.True(File.Exists(ConfigPath));
            var config = DigitalVoicePlugin.PluginConfigManager.Current;
            Assert.False(config.IsEnabled);
            // VersionType picks the concrete type of Versions. An unknown value such as "V2" makes
            // the whole file unreadable, as the theory below shows.
            var v1 = Assert.IsType<V1>(config.Versions);
            Assert.Equal("V1", v1.VersionType);
            Assert.False(v1.KitchenOrderConfig.IsEnable);
            // The defaults differ by section: kitchen orders are off, delivery orders are on, and
            // the plug-in as a whole is off.
            Assert.True(v1.DeliveryOrderConfig.IsEnable);
            Assert.Equal("Новый заказ", v1.KitchenOrderConfig.NewKitchenOrder.Name);
            Assert.Equal(0, Count("Оповещение включено"));
        }

        [Fact]
        public void LoadedConfigGetsTheStageNamesAndKeepsOnlyItsOwnSounds()
        {
            // The file gives the stage one sound and no Name. After loading, the stage has its
            // standard name and only that one sound, with no default sounds merged in.
            File.WriteAllText(ConfigPath, "{ \"Versions\": { \"VersionType\": \"V1\", \"KitchenOrderConfig\": { \"NewKitchenOrder\": "
                + "{ \"Sounds\": [ { \"Path\": \"Tone.wav\", \"IsEnable\": true } ] } } } }");

            Plugin = new DigitalVoicePlugin();

            var stage = ((V1)DigitalVoicePlugin.PluginConfigManager.Current.Versions).KitchenOrderConfig.NewKitchenOrder;
            Assert.Equal("Новый заказ", stage.Name);
            Assert.Equal("Tone.wav", Assert.Single(stage.Sounds).Path);
        }

        /// <summary>
        /// There are two kinds of unreadable file: a version type that does not exist, and JSON
        /// that is cut off partway through an object.
        /// </summary>
        [Theory]
        [InlineData("{ \"IsEnabled\": true, \"Versions\": { \"VersionType\": \"V2\" } }")]
        [InlineData("{ \"IsEnabled\": true, ")]
        public void UnreadableConfigLogsTheErrorAndSubscribesNothing(string json)
        {
            File.WriteAllText(ConfigPath, json);

            Plugin = new DigitalVoicePlugin();
            // An event is raised after the failed load, so any handler that had been subscribed
            // would show up in the count below.
            Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);

            Assert.Contains("ERROR Испорчен файл настройки файла", Host.Log.Lines);
            Assert.Equal(0, Count("KitchenOrderChangedNotification"));
        }

        [Fact]
        public void ChangedConfigIsReloadedAndUsedByTheNextEvent()
        {
            Start(Config());
            // The handler sets this event so the test can block until a reload has been reported,
            // with a limit of 5000 ms.
            using var changed = new ManualResetEventSlim();
            EventHandler<PluginConfig> onChanged = (_, config) => changed.Set();
            DigitalVoicePlugin.PluginConfigManager.ConfigChanged += onChanged;
            try
            {
                // Only the first NewKitchenOrder sound changes, to Tone.wav. The new settings take
                // effect when ConfigChanged is raised, not when Save returns.
                DigitalVoicePlugin.PluginConfigManager.Save(Config(v1 => v1.KitchenOrderConfig.NewKitchenOrder.Sounds[0].Path = "Tone.wav"));

                Assert.True(changed.Wait(5000), "ConfigChanged not raised");
                Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);

                WaitForSound("Tone");
                // The sound from the default settings must not play once the reloaded one is in
                // use.
                Assert.Equal(0, Sounds("NewKitchenOrder"));

                // An emptied file keeps the config in use.
                changed.Reset();
                File.WriteAllText(ConfigPath, "");
                // ConfigChanged is still raised for the empty file. The next event then plays Tone
                // again, which brings its total to 2.
                Assert.True(changed.Wait(5000), "ConfigChanged not raised");
                Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);
                WaitForSound("Tone", 2);
            }
            finally
            {
                // PluginConfigManager is static, so the handler is detached even when an assertion
                // fails; otherwise it would keep firing in later tests.
                DigitalVoicePlugin.PluginConfigManager.ConfigChanged -= onChanged;
            }
        }
    }
}
