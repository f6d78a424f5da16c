using System;

namespace NAudio.Wave.SampleProviders
{

    /// <summary>
    /// Creates silence
    /// </summary>
    public class SilenceSampleProvider : ISampleProvider
    {
        /// <summary>
        /// Initializes a new instance of SilenceSampleProvider
        /// </summary>
        /// <param name="WaveFormat">WaveFormat of the silence</param>
        public SilenceSampleProvider(WaveFormat WaveFormat)
        {
            this.WaveFormat = WaveFormat;
        }

        /// <summary>
        /// WaveFormat of this Sample Provider
        /// </summary>
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// Read from this Sample Provider
        /// </summary>
        /// <param name="buffer">Buffer to be filled with silence</param>
        /// <param name="offset">Offset to write to within buffer</param>
        /// <param name="count">Number of samples required</param>
        /// <returns>Number of samples written</returns>
        public int Read(float[] buffer, int offset, int count)
        {
            // Writes exactly count zeros from offset.
            for (int i = offset; i < (offset + count); i++)
            {
                buffer[i] = 0.0F;
            }

            // Always returns count, so this provider never ends.
            return count;
        }
    }
}
