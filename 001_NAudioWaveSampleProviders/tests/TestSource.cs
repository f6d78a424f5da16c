/*
 * Feeds tests a fixed interleaved sample array as an IEEE float ISampleProvider and counts every
 * Read call, so tests can tell how often a shared source was pulled.
 */
using System;
using NAudio.Wave;

namespace NAudio.Wave.SampleProviders.Tests
{
    /// <summary>
    /// Serves the given interleaved samples, repeating them or stopping at their end, and counts its reads.
    /// </summary>
    public class TestSource : ISampleProvider
    {
        private readonly float[] data;
        private readonly bool repeat;
        private int position;

        public TestSource(int channels, float[] data, bool repeat = true, int sampleRate = 44100)
        {
            this.data = data;
            this.repeat = repeat;
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);
        }

        public WaveFormat WaveFormat { get; }

        public int Reads { get; private set; }

        public int Read(float[] buffer, int offset, int count)
        {
            Reads++;
            // A repeating source always fills the request, wrapping through the modulo below;
            // otherwise it stops at the end of the data, e.g. 2 samples left and 5 asked gives 2.
            int read = repeat ? count : Math.Min(count, data.Length - position);
            for (int i = 0; i < read; i++)
            {
                buffer[offset + i] = data[position++ % data.Length];
            }
            return read;
        }
    }
}
