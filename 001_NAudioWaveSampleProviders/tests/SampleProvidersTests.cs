/*
 * Checks NAudio sample providers against small TestSource inputs. It covers padding by
 * BufferFillerSampleProvider, channel splitting by ChannelSeparator, routing and gains in
 * MultiChannelMixerSampleProvider, block sharing by MultiOutput and OutputHostSampleProvider, and
 * silence. Shared providers are read in rounds: the first connector read in a round pulls a block
 * from the source and the others copy from that block, which the tests confirm through
 * TestSource.Reads. Buffers are often prefilled with 9 so that written zeros can be told apart
 * from untouched slots. MixFirstFrame builds one fixed two-input mixer and lets each case change a
 * single setting before the read.
 */
using System;
using System.Linq;
using NAudio.Wave;
using Xunit;

namespace NAudio.Wave.SampleProviders.Tests
{
    public class SampleProvidersTests
    {
        [Fact]
        public void BufferFillerPadsShortReadWithZerosAndReportsFullCount()
        {
            // The source stops after two samples, so the filler must zero the other three slots
            // and still report all five; the 9s show that the zeros are really written.
            var filler = new BufferFillerSampleProvider(new TestSource(1, new[] { 0.5f, 0.25f }, repeat: false));
            var buffer = Enumerable.Repeat(9f, 5).ToArray();

            Assert.Equal(5, filler.Read(buffer, 0, 5));
            Assert.Equal(new[] { 0.5f, 0.25f, 0f, 0f, 0f }, buffer);
        }

        [Fact]
        public void ChannelSeparatorHandsEachConnectorItsChannelReadingTheSourceOncePerRound()
        {
            var source = new TestSource(2, new[] { 1f, -1f, 2f, -2f, 3f, -3f, 4f, -4f });
            var separator = new ChannelSeparator(source);
            var left = new ChannelSeparatorConnector(separator, 0);
            var right = new ChannelSeparatorConnector(separator, 1);
            var leftBuffer = new float[2];
            var rightBuffer = new float[2];

            // The frames are (1,-1), (2,-2), (3,-3), (4,-4); the left read pulls two frames from
            // the source, and the right read takes its channel from that same block.
            Assert.Equal(2, left.Read(leftBuffer, 0, 2));
            Assert.Equal(2, right.Read(rightBuffer, 0, 2));
            Assert.Equal(new[] { 1f, 2f }, leftBuffer);
            Assert.Equal(new[] { -1f, -2f }, rightBuffer);
            Assert.Equal(1, source.Reads);

            left.Read(leftBuffer, 0, 2);
            right.Read(rightBuffer, 0, 2);
            Assert.Equal(new[] { 3f, 4f }, leftBuffer);
            Assert.Equal(new[] { -3f, -4f }, rightBuffer);
            Assert.Equal(2, source.Reads);

            // Another connector gets no more frames than it asks for, nor than the master read.
            left.Read(leftBuffer, 0, 2);
            // The repeating source wraps to frames (1,-1), (2,-2); right asks for one frame, so
            // only its first slot becomes -1 and the second keeps -4 from the previous round.
            Assert.Equal(1, right.Read(rightBuffer, 0, 1));
            Assert.Equal(new[] { -1f, -4f }, rightBuffer);
            left.Read(leftBuffer, 0, 2);
            // Left read two frames this round, so a three-frame request on the right gets only 2.
            Assert.Equal(2, right.Read(new float[3], 0, 3));
        }

        /// <summary>
        /// Mixes a mono input of 0.5 routed to output 0 and one of 0.25 routed to output 1, both at
        /// full volume, after the given change, and gives the first frame.
        /// </summary>
        private static float[] MixFirstFrame(Action<MultiChannelMixerSampleProvider, MultiChannelMixerSampleProvider.Input, MultiChannelMixerSampleProvider.Input> change)
        {
            // The mixer has IEEE float samples and two output channels, so reading 4 samples gives
            // two frames of two outputs.
            var mixer = new MultiChannelMixerSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 1), 2);
            mixer.AddMixerInput(new TestSource(1, new[] { 0.5f }));
            mixer.AddMixerInput(new TestSource(1, new[] { 0.25f }));
            var a = mixer.MixerInputs.First();
            var b = mixer.MixerInputs.Last();
            // Both faders go to 1, and each ChannelVolumes[0] row gives input channel 0's gain per
            // output: a reaches only output 0 and b only output 1.
            a.Volume = b.Volume = 1;
            a.ChannelVolumes[0] = new[] { 1f, 0f };
            b.ChannelVolumes[0] = new[] { 0f, 1f };
            change(mixer, a, b);
            var buffer = new float[4];
            Assert.Equal(4, mixer.Read(buffer, 0, 4));
            // The sources repeat one value, so the second frame must equal the first.
            Assert.Equal(buffer.Take(2), buffer.Skip(2));
            return buffer.Take(2).ToArray();
        }

        [Fact]
        public void MixerRoutesInputsAndAppliesEveryGain()
        {
            // Traced from 0.5 and 0.25: a's volume of 0.5 gives 0.25; output 1's master of 2 gives
            // 0.5; a master volume of 0.5 halves both; muting a clears output 0; soloing a clears
            // output 1; polarity reversal negates a; routing b to both outputs adds 0.25 to output
            // 0, giving 0.75.
            Assert.Equal(new[] { 0.5f, 0.25f }, MixFirstFrame((m, a, b) => { }));
            Assert.Equal(new[] { 0.25f, 0.25f }, MixFirstFrame((m, a, b) => a.Volume = 0.5f));
            Assert.Equal(new[] { 0.5f, 0.5f }, MixFirstFrame((m, a, b) => m.OutputChannelsMasters[1] = 2));
            Assert.Equal(new[] { 0.25f, 0.125f }, MixFirstFrame((m, a, b) => m.MasterVolume = 0.5f));
            Assert.Equal(new[] { 0f, 0.25f }, MixFirstFrame((m, a, b) => a.Mute = true));
            Assert.Equal(new[] { 0.5f, 0f }, MixFirstFrame((m, a, b) => m.Solo = a));
            Assert.Equal(new[] { -0.5f, 0.25f }, MixFirstFrame((m, a, b) => a.PolarityReverse = true));
            Assert.Equal(new[] { 0.75f, 0.25f }, MixFirstFrame((m, a, b) => b.ChannelVolumes[0] = new[] { 1f, 1f }));
        }

        [Fact]
        public void MixerCapsAtOneOnlyWhenLimitMasterIsSet()
        {
            // A volume of 4 makes a 0.5 × 4 = 2, which is cut to 1 by default and kept at 2 once
            // LimitMaster is false.
            Assert.Equal(new[] { 1f, 0.25f }, MixFirstFrame((m, a, b) => a.Volume = 4));
            Assert.Equal(new[] { 2f, 0.25f }, MixFirstFrame((m, a, b) => { a.Volume = 4; m.LimitMaster = false; }));
        }

        [Fact]
        public void MixerSumsTheChannelsOfAStereoInputIntoOneOutput()
        {
            var mixer = new MultiChannelMixerSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 1), 1);
            // With only the volume set, both channels of the stereo input reach the single output:
            // 0.25 + 0.5 = 0.75 for each of the three frames.
            mixer.AddMixerInput(new TestSource(2, new[] { 0.25f, 0.5f }));
            mixer.MixerInputs.Single().Volume = 1;
            var buffer = new float[3];

            Assert.Equal(3, mixer.Read(buffer, 0, 3));
            Assert.Equal(new[] { 0.75f, 0.75f, 0.75f }, buffer);
        }

        [Fact]
        public void MixerEndsWithItsInputsAndWritesEveryOutputWhenAnEarlierInputHasEnded()
        {
            var mixer = new MultiChannelMixerSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 1), 2);
            // The first input has no samples and the second has one, so a two-frame read gets only
            // one frame.
            mixer.AddMixerInput(new TestSource(1, new float[0], repeat: false));
            mixer.AddMixerInput(new TestSource(1, new[] { 0.5f }, repeat: false));
            foreach (var input in mixer.MixerInputs)
            {
                input.Volume = 1;
                input.ChannelVolumes[0] = new[] { 1f, 0f };
            }
            var buffer = Enumerable.Repeat(9f, 4).ToArray();

            // Output 1 has nothing routed to it but is still written as 0 rather than left at 9;
            // once both inputs are spent, the mixer returns 0.
            Assert.Equal(2, mixer.Read(buffer, 0, 4));
            Assert.Equal(new[] { 0.5f, 0f }, buffer.Take(2));
            Assert.Equal(0, mixer.Read(buffer, 0, 4));
        }

        [Fact]
        public void MultiOutputHandsEveryConnectorTheSameBlockAdvancingTheSourceOncePerRound()
        {
            var source = new TestSource(1, new[] { 1f, 2f, 3f, 4f });
            var shared = new MultiOutput(source);
            var first = new MultiOutputConnector(shared);
            var second = new MultiOutputConnector(shared);
            var a = new float[2];
            var b = new float[2];

            // Each round the first connector pulls two new samples and the second gets the same
            // pair: 1, 2 and then 3, 4.
            for (int round = 0; round < 2; round++)
            {
                Assert.Equal(2, first.Read(a, 0, 2));
                Assert.Equal(2, second.Read(b, 0, 2));
                Assert.Equal(new[] { 2f * round + 1, 2f * round + 2 }, a);
                Assert.Equal(a, b);
                Assert.Equal(round + 1, source.Reads);
            }

            // Offsets are kept, and another connector gets no more than it asks for.
            var c = new float[3];
            // The third round wraps to 1, 2, written from offset 1; second asks for one sample and
            // gets only the first of that block.
            Assert.Equal(2, first.Read(c, 1, 2));
            Assert.Equal(new[] { 0f, 1f, 2f }, c);
            var d = new float[1];
            Assert.Equal(1, second.Read(d, 0, 1));
            Assert.Equal(new[] { 1f }, d);
        }

        [Fact]
        public void OutputHostPassesItsSourceBlockThrough()
        {
            var host = new OutputHostSampleProvider(new TestSource(2, new[] { 0.1f, 0.2f, 0.3f, 0.4f }));
            var buffer = new float[4];

            // Read directly, the host returns what its source gives.
            Assert.Equal(4, host.Read(buffer, 0, 4));
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f }, buffer);

            // A master read keeps the offset; another connector gets no more than it asks for.
            var shared = new MultiOutput(new SilenceSampleProvider(host.WaveFormat));
            var master = new MultiOutputConnector(shared);
            var other = new MultiOutputConnector(shared);
            // With both connectors registered, a read through master draws a new block from the
            // host's own source, not from the MultiOutput's silent source, and places it from
            // offset 1.
            host.Register(master);
            host.Register(other);
            var offsetBuffer = new float[5];
            Assert.Equal(4, host.AppropriateRead(offsetBuffer, 1, 4, master));
            Assert.Equal(new[] { 0f, 0.1f, 0.2f, 0.3f, 0.4f }, offsetBuffer);
            var small = new float[2];
            // other receives the first two samples of the block that master read.
            Assert.Equal(2, host.AppropriateRead(small, 0, 2, other));
            Assert.Equal(new[] { 0.1f, 0.2f }, small);
        }

        [Fact]
        public void SilenceFillsZerosFromTheOffset()
        {
            var buffer = Enumerable.Repeat(9f, 4).ToArray();

            // Only the two slots from offset 1 become zero; the slots on either side keep 9.
            Assert.Equal(2, new SilenceSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(8000, 1)).Read(buffer, 1, 2));
            Assert.Equal(new[] { 9f, 0f, 0f, 9f }, buffer);
        }

        [Fact]
        public void InvalidFormatsAndChannelsAreRefused()
        {
            // A 16-bit PCM output format is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new MultiChannelMixerSampleProvider(new WaveFormat(44100, 16, 1), 2));

            var mixer = new MultiChannelMixerSampleProvider(new[] { new TestSource(1, new[] { 0f }) }, 2);
            // An input at 48000 Hz does not match the mixer's 44100 Hz input and is refused
            // without being added.
            Assert.Throws<ArgumentException>(() => mixer.AddMixerInput(new TestSource(1, new[] { 0f }, sampleRate: 48000)));
            Assert.Single(mixer.MixerInputs);

            var separator = new ChannelSeparator(new TestSource(2, new[] { 0f }));
            // The stereo source has only channels 0 and 1; Assert.Throws checks for exactly
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => new ChannelSeparatorConnector(separator, 2));
        }
    }
}
