/*
 * These tests check which sound the plug-in plays for a kitchen order and how CachedAudioPlayer
 * chooses an output device. The first test starts the plug-in with edited settings and counts the
 * sounds played. The second test calls the player directly, using devices named in AUDIO_DEVICES,
 * and checks the console output and the log.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.DigitalVoice.Models.Configs;
using Xunit;

namespace Resto.Front.Api.DigitalVoice.Tests
{
    public class SoundTests : PluginTest
    {
        [Fact]
        public void OnlyTheFirstEnabledSoundOfAnEnabledConfigPlays()
        {
            // The balancer and the IdleKitchenOrder stage are turned off, so only the
            // NewKitchenOrder list can produce a sound.
            Start(Config(v1 =>
            {
                v1.BalanserConfig.IsEnable = false;
                // The first sound leaves IsEnable unset, so Tone.wav is the first enabled sound
                // and the only one expected to play. ServedKitchenOrder.wav is enabled but comes
                // later, so it must stay silent.
                v1.KitchenOrderConfig.NewKitchenOrder.Sounds = new List<Sound>
                {
                    new Sound { Path = "IdleKitchenOrder.wav" },
                    new Sound { Path = "Tone.wav", IsEnable = true },
                    new Sound { Path = "ServedKitchenOrder.wav", IsEnable = true }
                };
                v1.KitchenOrderConfig.IdleKitchenOrder.IsEnable = false;
            }));

            Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);

            // Waiting for the disabled stage's log line ensures the event has been handled before
            // the sounds are counted.
            WaitFor("Для Заказ поступил, ожидается начало его приготовления Оповещение выключено");
            Assert.Equal(1, Sounds("Tone"));
            Assert.Equal(0, Sounds("IdleKitchenOrder") + Sounds("ServedKitchenOrder"));
        }

        [Fact]
        public void PlayerPicksTheDeviceByNameFallsBackToTheDefaultAndGoesOnAfterAMissingFile()
        {
            // The device list is read from this variable, which here gives two devices; the first
            // one, Speakers, is the default.
            Environment.SetEnvironmentVariable("AUDIO_DEVICES", "Speakers;HDMI Output");
            try
            {
                using var player = new CachedAudioPlayer();

                // The name "hdmi" is expected to select "HDMI Output". The missing file is logged
                // as an error, and the player still plays the calls that follow.
                player.Play("Missing.wav", "hdmi");
                WaitFor("ERROR FileNotFoundException: Файл не найден");
                player.Play("Tone.wav", "hdmi");
                // No device matches "nowhere", so playback is expected on the default device,
                // Speakers.
                player.Play("Tone.wav", "nowhere");

                Assert.True(SpinWait.SpinUntil(() => Output().Contains("[HDMI Output] played") && Output().Contains("[Speakers] played"), 5000), Output());
                WaitFor("Не нашли устройство nowhere. Берем системное по умолчанию");
            }
            finally
            {
                // The variable is cleared so that other tests see the single default device again.
                Environment.SetEnvironmentVariable("AUDIO_DEVICES", null);
            }
        }
    }
}
