using NAudio.Wave;
using System;
using System.Linq;

namespace NAudio.Wave.SampleProviders
{
    /// <summary>
    /// Shares one sample provider among several connectors, each receiving the same data
    /// </summary>
    public class OutputHostSampleProvider : ISampleProvider
    {
        private readonly ISampleProvider source;
        private float[] bufferbackup;
        private int offsetbackup;
        private int countbackup;
        private int outputbackup;
        private int ReadRequestsSinceMaster;
        private int AmountOfOutputs;
        private MultiOutputConnector MasterConnection;

        /// <summary>
        /// Initializes a new instance of OutputHostSampleProvider
        /// </summary>
        /// <param name="source">Source sample provider</param>
        public OutputHostSampleProvider(ISampleProvider source)
        {
            this.source = source;
            if (WaveFormat == null)
            {
                WaveFormat = source.WaveFormat;
            }
        }

        /// <summary>
        /// The WaveFormat of this Sample Provider
        /// </summary>
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// Reads from the source and keeps a copy for the other connectors
        /// </summary>
        /// <param name="buffer">Buffer to be filled with sample data</param>
        /// <param name="offset">Offset to write to within buffer, usually 0</param>
        /// <param name="count">Number of SAMPLES required</param>
        /// <returns>Number of samples read</returns>
        public int Read(float[] buffer, int offset, int count)
        {
            //This method should only get called by the Master.
            offsetbackup = offset;
            countbackup = count;
            lock (source)
            {
                float[] Backup = new float[count];
                // Backup is new on each read, so the array kept for other connectors is not
                // overwritten afterwards.
                outputbackup = source.Read(Backup, 0, count);
                // The source fills Backup from index 0; the samples read go to buffer from offset.
                BuffPaste(Backup, ref buffer, offset, outputbackup);
                bufferbackup = Backup;
                return outputbackup;
            }
        }
        public int FakeRead(float[] buffer, int offset, int count)
        {
            // This method returns the latest data, under the lock that Read replaces it with.
            lock (source)
            {
                int samples = Math.Min(count, outputbackup);
                BuffPaste(bufferbackup, ref buffer, offset, samples);
                return samples;
            }
        }
        public int AppropriateRead(float[] buffer, int offset, int count, MultiOutputConnector Connection)
        {
            ReadRequestsSinceMaster += 1;

            // Master passes to this connector when every output has read since the last master
            // read, nothing is buffered yet, or the master unregistered.
            if (ReadRequestsSinceMaster == AmountOfOutputs | (bufferbackup == null || bufferbackup.Length == 0) | MasterConnection == null)
            {
                MasterConnection = Connection;
            }
            if (Connection == MasterConnection)
            {
                ReadRequestsSinceMaster = 0;
                // Only the master advances the source; others replay its latest block.
                return Read(buffer, offset, count);
            }
            else
            {

                // Others get the last block, at most the count they asked for.
                return FakeRead(buffer, offset, count);
            }
        }

        public void Register(MultiOutputConnector Input)
        {
            AmountOfOutputs += 1;
            if (MasterConnection == null)
            {
                MasterConnection = Input;
            }
        }
        public void UnRegister(MultiOutputConnector Input)
        {
            AmountOfOutputs = Math.Max(0, AmountOfOutputs - 1);
            if(MasterConnection == Input)
            {
                MasterConnection = null;
            }
        }
        public float[] BuffCopy(float[] buffer)
        {
            float[] Output = new float[buffer.Length];
            for (int index = 0; index <= buffer.Length - 1; index += 1)
            {
                Output[index] = buffer[index];
            }
            return Output;
        }
        public void BuffPaste(float[] buffer, ref float[] destinationbuffer, int offset, int count)
        {
            for (int index = 0; index <= count - 1; index += 1)
            {
                destinationbuffer[offset + index] = buffer[index];
            }
            //Does not Return
        }
    }
}
