using System;
using System.Collections.Generic;
using System.Linq;

namespace NAudio.Wave.SampleProviders
{
    /// <summary>
    /// A sample provider mixer, allowing inputs to be added and removed,
    /// and can route to multiple output channels
    /// </summary>
    public class MultiChannelMixerSampleProvider : ISampleProvider
    {
        public List<Input> sources;
        private Input _Solo;

        /// <summary>
        /// Setting solo raises SoloInputChanged even when the value is unchanged.
        /// </summary>
        public Input Solo
        {
            get => _Solo;

            set
            {
                this._Solo = value;
                SoloInputChanged?.Invoke(this,value);
            }
        }
        public event EventHandler<Input> SoloInputChanged;

        private float[] sourceBuffer;

        private const int MaxInputs = 1024; // protect ourselves against doing something silly
        public bool[] PostFaderOutput;
        public float[] OutputChannelsMasters;
        /// <summary>
        /// Bins any overflow
        /// </summary>
        public bool LimitMaster = true;
        /// <summary>
        /// Master volume
        /// </summary>
        public float MasterVolume = 1;
        public readonly int OutputChannels = 1;

        /// <summary>
        /// Creates a new MultiChannelMixerSampleProvider, with no inputs, but a specified WaveFormat
        /// </summary>
        /// <param name="waveFormat">The WaveFormat of this mixer. All inputs must be in this format</param>
        public MultiChannelMixerSampleProvider(WaveFormat waveFormat, int OutputChannels)
        {
            if (waveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
            {
                throw new ArgumentException("Mixer wave format must be IEEE float");
            }
            this.sources = new List<Input>();
            this.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(waveFormat.SampleRate, OutputChannels);
            this.PostFaderOutput = new bool[OutputChannels];
            this.OutputChannelsMasters = new float[OutputChannels];
            for (int i = 0; i < OutputChannels; i++)
            {
                PostFaderOutput[i] = true;
                OutputChannelsMasters[i] = 1f;
            }
            this.OutputChannels = OutputChannels;
        }

        /// <summary>
        /// Creates a new MultiChannelMixerSampleProvider, based on the given inputs
        /// </summary>
        /// <param name="sources">Mixer inputs - must all have the same waveformat, and must
        /// all be of the same WaveFormat. There must be at least one input</param>
        public MultiChannelMixerSampleProvider(IEnumerable<ISampleProvider> sources, int OutputChannels)
        {
            this.sources = new List<Input>();
            this.OutputChannels = OutputChannels;
            foreach (var source in sources)
            {
                AddMixerInput(source);
                if (WaveFormat == null) // Only executed on the first source added regardless, ensures the Waveformat is updated to any sample providers.
                {
                    WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, OutputChannels);
                }
            }
            if (this.sources.Count == 0)
            {
                throw new ArgumentException("Must provide at least one input in this constructor");
            }
            if (this.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
            {
                throw new ArgumentException("Mixer wave format must be IEEE float");
            }
            this.PostFaderOutput = new bool[OutputChannels];
            this.OutputChannelsMasters = new float[OutputChannels];
            for (int i = 0; i < OutputChannels; i++)
            {
                PostFaderOutput[i] = true;
                OutputChannelsMasters[i] = 1f;
            }
        }

        /// <summary>
        /// Returns the mixer inputs (read-only - use AddMixerInput to add an input
        /// </summary>
        public IEnumerable<Input> MixerInputs => this.sources;

        /// <summary>
        /// Add a new mixer input
        /// Must all have the same waveformat, and must all be of the same WaveFormat. 
        /// Use MupltiplexingWaveProvider if you want to combine
        /// streams that aren't all the same channel count
        /// </summary>
        /// <param name="mixerInput">IWaveProvider mixer input</param>
        public void AddMixerInput(ISampleProvider mixerInput)
        {
            Input newInput = new Input();
            newInput.source = mixerInput;
            newInput.ChannelVolumes = new List<float[]>();
            newInput.PostFader = new bool[OutputChannels];
            for (int i = 0; i < mixerInput.WaveFormat.Channels; i++)
            {
                newInput.ChannelVolumes.Add(new float[OutputChannels]);
            }
            for (int i = 0; i < mixerInput.WaveFormat.Channels; i++)
            {
                for (int j = 0; j < OutputChannels; j++)
                {
                    // Output Channel Count always 1, or InputChannelCount
                    if ((OutputChannels == 1) | (OutputChannels >= 2 & i == j) | (mixerInput.WaveFormat.Channels == 1))
                    {
                        newInput.ChannelVolumes[i][j] = 1;
                    }
                    else //implicit mixer
                    {
                        newInput.ChannelVolumes[i][j] = 0;
                    }
                    newInput.PostFader[j] = true;
                }
            }
            // New inputs start with the fader fully down.
            newInput.Volume = 0;
            if (this.WaveFormat == null) // Only executed on the first source added regardless, ensures the Waveformat is updated to any sample providers.
            {
                this.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mixerInput.WaveFormat.SampleRate, OutputChannels);
            }
            else
            {
                // Only the sample rate must match; inputs may have any channel count, which the
                // routing gains map to the outputs.
                if (this.WaveFormat.SampleRate != mixerInput.WaveFormat.SampleRate)
                {
                    throw new ArgumentException("All mixer inputs must have the same Sample Rate");
                }
            }
            lock (this.sources)
            {
                if (this.sources.Count >= MaxInputs)
                {
                    throw new InvalidOperationException("Too many mixer inputs");
                }
                this.sources.Add(newInput);
            }
        }

        /// <summary>
        /// Removes a mixer input
        /// </summary>
        /// <param name="mixerInput">Mixer input to remove</param>
        public void RemoveMixerInput(ISampleProvider mixerInput)
        {
            lock (sources)
            {
                foreach (Input input in sources)
                {
                    if (input.source == mixerInput)
                    {
                        // Breaking right after Remove avoids continuing to enumerate a list that
                        // has just changed.
                        sources.Remove(input);
                        break;
                    }
                }
            }

        }
        /// <summary>
        /// Removes a mixer input
        /// </summary>
        /// <param name="mixerInput">Mixer input to remove</param>
        public void RemoveMixerInput(Input mixerInput)
        {
            lock (sources)
            {
                sources.Remove(mixerInput);
            }
        }

        /// <summary>
        /// Removes all mixer inputs
        /// </summary>
        public void RemoveAllMixerInputs()
        {
            lock (sources)
            {
                sources.Clear();
            }
        }

        /// <summary>
        /// The WaveFormat of this Sample Provider
        /// </summary>
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// Reads samples from this sample provider
        /// </summary>
        /// <param name="buffer">Sample buffer</param>
        /// <param name="offset">Offset into sample buffer</param>
        /// <param name="count">Number of samples required</param>
        /// <returns>Number of samples read</returns>
        public int Read(float[] buffer, int offset, int count)
        {
            int lastSampleWrote = -1;
            int sourceSamplesRead = 0;
            bool notYetFetched = true;
            // count is interleaved output samples, so this is frames. Example: 512 samples across
            // 2 outputs gives 256 frames read from each input.
            int AssignableSamples = count / OutputChannels;
            int n;
            bool EarlierInputMixed = false;
            lock (sources)
            {
                // The lock keeps inputs from being added or removed during a mix pass.
                for (int sourceIndex = 0; sourceIndex < sources.Count; sourceIndex++)
                {
                    Input source = sources[sourceIndex];
                    // Each input is read in its own channel count, so a stereo input fills 512
                    // samples for those 256 frames.
                    sourceBuffer = NAudio.Utils.BufferHelpers.Ensure(sourceBuffer, AssignableSamples * source.source.WaveFormat.Channels);
                    sourceSamplesRead = source.source.Read(sourceBuffer, 0, AssignableSamples * source.source.WaveFormat.Channels);
                    // Inputs are read even when muted, soloed out or faded down, so every source
                    // keeps advancing in time.
                    if (!source.Mute)
                    {
                        // only add if the fader isn't fully down, or there's post fader mixing
                        if (source.Volume != 0 | source.PostFader.Contains(false))
                        {
                            // Skip if solo isn't null but isn't this
                            if ((Solo != null && Solo == source) | Solo == null)
                            {
                                // only add if the master isn't fully down or there's post
                                // fader mixing
                                if (this.MasterVolume != 0 | PostFaderOutput.Contains(false))
                                {
                                    notYetFetched = false;
                                    for (n = 0; n < sourceSamplesRead; n++)
                                    {
                                        // inputChannel is a channel within the input
                                        int inputChannel = n % source.source.WaveFormat.Channels;
                                        for (int outputChannel = 0; outputChannel < OutputChannels; ++outputChannel)
                                        {
                                            // find the output channel
                                            int outSampleNumber = (n / source.source.WaveFormat.Channels) * OutputChannels + outputChannel;
                                            // After the first mixed input, a zero routing gain is
                                            // skipped where earlier inputs wrote, as it adds nothing
                                            // there; past that it still writes its silence.
                                            if (!(source.ChannelVolumes[inputChannel][outputChannel] == 0 & EarlierInputMixed & outSampleNumber <= lastSampleWrote))
                                            {
                                                // The first write to an output sample assigns and
                                                // later ones add; this relies on output indices
                                                // rising within each input.
                                                if (outSampleNumber > lastSampleWrote)
                                                {
                                                    // Gain is routing gain, fader when post fader,
                                                    // channel master, master when post fader, then
                                                    // polarity of 1 or -1.
                                                    buffer[outSampleNumber + offset] = sourceBuffer[n]
                                                    * source.ChannelVolumes[inputChannel][outputChannel]
                                                    * (source.PostFader[outputChannel] ? source.Volume : 1)
                                                    * OutputChannelsMasters[outputChannel]
                                                    * (PostFaderOutput[outputChannel] ? MasterVolume : 1)
                                                    * source.PolarityReverseMultiplier;
                                                    lastSampleWrote = outSampleNumber;
                                                }
                                                else
                                                {
                                                    buffer[outSampleNumber + offset] += sourceBuffer[n]
                                                    * source.ChannelVolumes[inputChannel][outputChannel]
                                                    * (source.PostFader[outputChannel] ? source.Volume : 1)
                                                    * OutputChannelsMasters[outputChannel]
                                                    * (PostFaderOutput[outputChannel] ? MasterVolume : 1)
                                                    * source.PolarityReverseMultiplier;
                                                }
                                            }
                                        }
                                    }
                                    // Set after the first mixed input so later inputs sum into the
                                    // buffer instead of replacing it.
                                    EarlierInputMixed = true;
                                }
                            }
                        }
                    }
                }
            }
            // The highest output index written plus one, so the result reflects the furthest
            // sample reached, not the requested count.
            int samplesRead = lastSampleWrote + 1;
            if (this.LimitMaster)
            {
                // Bins the mixed value so it doesn't overstate the speaker output, after every
                // input has been summed.
                for (int i = offset; i < offset + samplesRead; i++)
                {
                    buffer[i] = Math.Max(-1, Math.Min(1, buffer[i]));
                }
            }
            // With nothing mixed the whole requested range is zeroed and count is returned, giving
            // silence rather than an end of stream.
            if (notYetFetched) // Nothing was mixed, output silence
            {
                for (int i = offset; i < offset + count; i++)
                {
                    buffer[i] = 0;
                }
                samplesRead = count;
            }
            return samplesRead;
        }

        public class Input
        {
            public ISampleProvider source;
            /// <summary>
            /// Inputchannelcount[OutputChannelCount]
            /// </summary>
            /// <remarks>For mapping, this might seem bad, but the operation will mainly be reading left to right, meaning
            /// that paging memory is much more efficient</remarks>
            public List<float[]> ChannelVolumes;
            public float Volume;
            public bool Mute;
            public bool[] PostFader;
            /// <summary>
            /// Always 1 or -1, use the Boolean Property instead to set.
            /// </summary>
            public sbyte PolarityReverseMultiplier = 1;
            public bool PolarityReverse
            {
                get
                {
                    // Any value other than 1 reads as reversed.
                    if (PolarityReverseMultiplier == 1)
                    {
                        return false;
                    }
                    return true;
                }
                set
                {
                    if (value)
                    {
                        PolarityReverseMultiplier = -1;
                    }
                    else
                    {
                        PolarityReverseMultiplier = 1;
                    }
                }
            }
        }
    }
}
