using System;

namespace NAudio.Wave.SampleProviders
{
    /// <summary>
    /// Sample provider that guarantees exactly the requested count
    /// or fill with 0.0f, guarantees the processing buffer actually gets filled
    /// </summary>
    public class BufferFillerSampleProvider : ISampleProvider
    {
        private readonly ISampleProvider source;

        /// <summary>
        /// Initializes a new instance of BufferFillerSampleProvider
        /// </summary>
        /// <param name="source">Source sample provider</param>
        public BufferFillerSampleProvider(ISampleProvider source)
        {
            this.source = source;
            this.WaveFormat = source.WaveFormat;
        }

        /// <summary>
        /// The WaveFormat of this Sample Provider
        /// </summary>
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// Fill the whole of the buffer, padding with 0.0f where the source returns fewer samples
        /// </summary>
        /// <param name="buffer">Buffer to be filled with sample data</param>
        /// <param name="offset">Offset to write to within buffer, usually 0</param>
        /// <param name="count">Number of SAMPLES required</param>
        /// <returns>Number of samples read</returns>
        public int Read(float[] buffer, int offset, int count)
        {
            // The source may return fewer than count samples; only the shortfall after what it
            // wrote is zeroed.
            int samplesRead = source.Read(buffer, offset, count);
            if (samplesRead < count)
            {
                int outputIndex = offset + samplesRead;
                while (outputIndex < offset + count)
                {
                    buffer[outputIndex++] = 0f;
                }
                // Reporting count rather than the source's figure means callers never see a short
                // read, so a source at its end yields endless silence instead of zero.
                samplesRead = count;
            }
            return samplesRead;
        }
    }
}
