using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NAudio.Wave.SampleProviders
{
    /// <summary>
    /// Splits a multi-channel sample provider into mono connectors, one per channel
    /// </summary>
    public class ChannelSeparator : ISampleProvider
    {
        private readonly ISampleProvider source;
        private float[] sourceBuffer;
        private bool[] readchannels;
        private List<float[]> bufferbackup;
        private int offsetbackup;
        private int countbackup;
        private int outputbackup;
        private int ReadRequestsSinceMaster;
        private int AmountOfOutputs;
        private ChannelSeparatorConnector MasterConnection;

        /// <summary>
        /// Initializes a new instance of ChannelSeparator
        /// </summary>
        /// <param name="source">Source sample provider</param>
        public ChannelSeparator(ISampleProvider source)
        {
            this.source = source;
            if (WaveFormat == null)
            {
                WaveFormat = source.WaveFormat;
            }
            this.readchannels = new bool[AvailableChannels];
            this.bufferbackup = new List<float[]>();
        }

        /// <summary>
        /// Shows how many channels the source contains
        /// </summary>
        public int AvailableChannels
        {
            get { return this.WaveFormat.Channels; }
        }

        /// <summary>
        /// The WaveFormat of this Sample Provider
        /// </summary>
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// Reads frames from the source into the internal buffer
        /// </summary>
        /// <param name="buffer">Not used, the data goes to the internal buffer</param>
        /// <param name="offset">Not used</param>
        /// <param name="count">Number of frames required</param>
        /// <returns>Number of frames read</returns>
        public int Read(float[] buffer, int offset, int count)
        {
            // count is in frames here, so a request for 256 frames of stereo reads 512 source
            // samples.
            int readingcount = count * AvailableChannels;
            sourceBuffer = NAudio.Utils.BufferHelpers.Ensure(sourceBuffer, readingcount);
            int Samples = source.Read(sourceBuffer, 0, readingcount);
            outputbackup = Samples / AvailableChannels;
            return outputbackup;
        }
        public int AppropriateRead(float[] buffer, int offset, int count, ChannelSeparatorConnector Connection)
        {
            ReadRequestsSinceMaster += 1;

            // A connector becomes master when every registered output has read since the last
            // master read, when nothing has been buffered yet, or when the master was
            // unregistered.
            if (ReadRequestsSinceMaster == AmountOfOutputs | (sourceBuffer == null || sourceBuffer.Length == 0) | MasterConnection == null)
            {
                MasterConnection = Connection;
            }
            if (Connection == MasterConnection)
            {
                ReadRequestsSinceMaster = 0;
                // Only the master pulls a new block from the source; every other connector copies
                // its channel out of the same interleaved block.
                Read(sourceBuffer, offset, count);
            }
            // Every connector gets at most the frames of the last master read, and no more than it
            // asked for.
            int frames = Math.Min(count, outputbackup);
            // De-interleaves one channel. Example: with 2 channels and channel 1, output samples
            // come from source indices 1, 3, 5 and so on.
            BuffPaste(sourceBuffer, offset, frames, buffer, AvailableChannels, Connection.ChannelNumber);
            return frames;
        }

        public void Register(ChannelSeparatorConnector Input)
        {
            AmountOfOutputs += 1;
            if (MasterConnection == null)
            {
                MasterConnection = Input;
            }
        }
        public void UnRegister(ChannelSeparatorConnector Input)
        {
            AmountOfOutputs = Math.Max(0, AmountOfOutputs - 1);
            if (MasterConnection == Input)
            {
                MasterConnection = null;
            }
        }
        public void BuffPaste(float[] buffer, int offset, int count, float[] destinationbuffer, int framesize, int positioninframe)
        {
            for (int index = 0; index < count; index++)
            {
                // Reads frame index times frame size plus the channel position, so the buffer must
                // hold count full frames.
                destinationbuffer[offset + index] = buffer[(index * framesize) + positioninframe];
            }
        }
    }

    public class ChannelSeparatorConnector : ISampleProvider, IDisposable
    {
        private readonly ChannelSeparator source;
        private int _ChannelNumber;

        /// <summary>
        /// What channel of the source does this represent. 0 indexed.
        /// </summary>            
        public int ChannelNumber
        {
            get => _ChannelNumber;
            set
            {
                // Only the upper bound is checked; the value is compared against the source
                // channel count.
                if (value >= source.AvailableChannels)
                {
                    throw new Exception("This stream only has " + source.AvailableChannels
                        + " channels");
                }
                this._ChannelNumber = value;
            }
        }
        public ChannelSeparatorConnector(ChannelSeparator source, int ChannelNumber)
        {
            this.source = source;
            this.ChannelNumber = ChannelNumber;
            // Registration raises the output count used to decide when the next master read
            // happens.
            source.Register(this);
            //Assume Mono
            if (WaveFormat == null)
            {
                // Each connector carries a single channel, so it is mono IEEE float at the source
                // sample rate.
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, 1);
            }
        }

        public void Dispose()
        {
            source.UnRegister(this);
        }
        /// <summary>
        /// The WaveFormat of this Sample Provider
        /// </summary>
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// Reads the samples of this connector's channel
        /// </summary>
        /// <param name="buffer">Buffer to be filled with sample data</param>
        /// <param name="offset">Offset to write to within buffer, usually 0</param>
        /// <param name="count">Number of SAMPLES required</param>
        /// <returns>Number of samples read</returns>
        public int Read(float[] buffer, int offset, int count)
        {
            // Locking on the shared separator keeps the read counter and shared buffer consistent
            // across connectors.
            lock (source)
            {
                return source.AppropriateRead(buffer, offset, count, this);
            }
        }
    }
}
