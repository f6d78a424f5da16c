// Stand-in of WASAPI playback: Play reads the whole stream on a background thread, prints the device's name and
// the seconds of audio read, then raises PlaybackStopped. MediaFoundationReader hands on to NAudio.Core's
// WaveFileReader, so it reads WAV files only.
using System;
using System.Threading;
using NAudio.CoreAudioApi;

namespace NAudio.Wave
{
    public class WasapiOut : IDisposable
    {
        private readonly MMDevice device;
        private IWaveProvider source;

        public WasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
        {
            this.device = device;
        }

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            source = waveProvider;
        }

        public void Play()
        {
            new Thread(() =>
            {
                Exception error = null;
                try
                {
                    var buffer = new byte[source.WaveFormat.AverageBytesPerSecond];
                    long bytes = 0;
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        bytes += read;
                    }
                    Console.WriteLine($"[{device.FriendlyName}] played {(double)bytes / source.WaveFormat.AverageBytesPerSecond:F2} s of audio");
                }
                catch (Exception e)
                {
                    error = e;
                }
                PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
        }
    }

    public class MediaFoundationReader : WaveFileReader
    {
        public MediaFoundationReader(string file) : base(file)
        {
        }
    }
}
