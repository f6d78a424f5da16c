/*
 * Plays sound files from a Sounds folder beside the entry assembly on a Windows audio output
 * device, in the background. Play hands work to a thread-pool task that picks the device by a
 * partial friendly-name match, falling back to the system default. Playback is serialized per
 * device name through a static semaphore shared by all instances. File bytes are read once per
 * path into memory and copied to a temp file, which the reader opens and later calls reuse. Clear
 * deletes those temp files and empties both caches, and runs on Dispose and at process exit.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Resto.Front.Api.DigitalVoice.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.DigitalVoice
{
    public class CachedAudioPlayer : IDisposable
    {
        /// <summary>
        /// Static, so every instance waits on the same semaphore for a given name; the default
        /// comparer is case-sensitive, so "Speakers" and "speakers" get separate locks.
        /// </summary>
        private static readonly Dictionary<string, SemaphoreSlim> _deviceLocks = new Dictionary<string, SemaphoreSlim>();
        /// <summary>
        /// Keyed by the full source path; together with _tempFiles it makes each file be read and
        /// written to disk once until Clear.
        /// </summary>
        private readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> _tempFiles = new Dictionary<string, string>();
        /// <summary>
        /// Guards _cache and _tempFiles together, since a lookup touches both.
        /// </summary>
        private readonly object _lock = new object();
        private readonly string _currentDirectory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);

        public CachedAudioPlayer()
        {
            // Deletes the temp copies on exit even if Dispose is never called.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Clear();
        }

        /// <summary>
        /// Воспроизводит аудиофайл на указанном устройстве с кешированием.
        /// </summary>
        public void Play(string filePath, string deviceFriendlyName = null)
        {
            // Returns at once; the caller gets no signal of completion or failure, since errors
            // are only logged inside the task.
            Task.Run(async () =>
            {
                var totalTimer = Stopwatch.StartNew();

                PluginContext.Log.Info($"В настройках устройство {deviceFriendlyName}");
                var devicename = deviceFriendlyName;

                // If the settings name is also blank, GetDevice falls back to the system default
                // endpoint.
                if (string.IsNullOrWhiteSpace(deviceFriendlyName))
                    devicename = Settings.Default.default_device_friendly_name;

                var device = GetDevice(devicename);
                PluginContext.Log.Info($"Нашли устройство {device.DeviceFriendlyName}");

                // Получить или создать блокировку для устройства
                SemaphoreSlim deviceLock;
                lock (_deviceLocks)
                {
                    if (!_deviceLocks.TryGetValue(devicename, out deviceLock))
                    {
                        deviceLock = new SemaphoreSlim(1, 1);
                        _deviceLocks[devicename] = deviceLock;
                    }
                }

                // Ждём освобождения устройства
                await deviceLock.WaitAsync();

                PluginContext.Log.Info($"Проигрываем {filePath} на устройстве {device.DeviceFriendlyName}");
                try
                {
                    var fullPath = Path.Combine(_currentDirectory, "Sounds", filePath);

                    // Opens the temp copy, not the file under Sounds.
                    using var reader = new MediaFoundationReader(GetCachedTempFilePath(fullPath));
                    // Shared mode with event-driven callbacks and 200 ms latency.
                    using var output = new WasapiOut(device, AudioClientShareMode.Shared, true, 200);
                    using var playbackFinished = new ManualResetEvent(false);

                    PluginContext.Log.Info($"Длительность аудио: {reader.TotalTime.TotalSeconds:F2} сек.");

                    output.Init(reader);
                    // Subscribed before Play so that even a short clip's stop event is caught.
                    output.PlaybackStopped += (s, e) => playbackFinished.Set();
                    output.Play();

                    // Blocks the pool thread for the whole clip while holding the device lock, so
                    // the next call for this name starts only after this one ends.
                    playbackFinished.WaitOne();
                    totalTimer.Stop();

                    PluginContext.Log.Info($"Воспроизведение завершено за {totalTimer.Elapsed.TotalSeconds:F2} сек.");
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex.GetType().Name}: {ex.Message}");
                }
                finally
                {
                    // Without this, an exception would leave the device locked for every later
                    // call.
                    deviceLock.Release(); // Освобождаем устройство в любом случае
                }
            });
        }

        private string GetCachedTempFilePath(string fullPath)
        {
            lock (_lock)
            {
                if (!_cache.TryGetValue(fullPath, out var bytes))
                {
                    if (!File.Exists(fullPath))
                        throw new FileNotFoundException("Файл не найден", fullPath);

                    bytes = File.ReadAllBytes(fullPath);
                    _cache[fullPath] = bytes;
                }

                if (!_tempFiles.TryGetValue(fullPath, out var tempFile))
                {
                    // A fresh GUID name avoids clashes between paths and keeps the original
                    // extension.
                    tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(fullPath));
                    File.WriteAllBytes(tempFile, bytes);
                    _tempFiles[fullPath] = tempFile;
                }

                return tempFile;
            }
        }

        private MMDevice GetDevice(string name)
        {
            using var enumerator = new MMDeviceEnumerator();
            var deviceSource = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

            MMDevice device = null;

            if (string.IsNullOrWhiteSpace(name))
            {
                PluginContext.Log.Info("В настройках не заполнено устройство вывода");
                device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
            else
            {
                PluginContext.Log.Info($"В настройках заполнено устройство {name}");
                // Case-insensitive substring match taking the first active render endpoint, so
                // "usb" matches "Speakers (USB Audio)".
                device = deviceSource.FirstOrDefault(d => d.FriendlyName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // Covers a name that matched no active device.
            if (device == null)
            {
                PluginContext.Log.Info($"Не нашли устройство {name}. Берем системное по умолчанию");
                device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }

            PluginContext.Log.Info($"Выбрали устройство {device.DeviceFriendlyName}");

            return device;
        }
        public void Clear()
        {
            lock (_lock)
            {
                foreach (var file in _tempFiles.Values)
                {
                    // Delete failures are ignored, and the entry is removed from the map either
                    // way.
                    try { File.Delete(file); } catch { }
                }

                _cache.Clear();
                _tempFiles.Clear();
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
