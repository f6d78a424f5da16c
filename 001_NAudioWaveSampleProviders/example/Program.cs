using System;
using System.Linq;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

// A generated stereo sine at half scale, split into its channels, mixed back to two outputs
// and shared by two readers.
var signal = new SignalGenerator(44100, 2) { Type = SignalGeneratorType.Sin, Frequency = 440, Gain = 0.5 };
var separator = new ChannelSeparator(signal);
var left = new ChannelSeparatorConnector(separator, 0);
var right = new ChannelSeparatorConnector(separator, 1);

var mixer = new MultiChannelMixerSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 1), 2);
mixer.AddMixerInput(left);
mixer.AddMixerInput(right);
var inputs = mixer.MixerInputs.ToList();
// New inputs start with the fader at 0: left goes to output 0 at full volume, right to output 1 at half.
inputs[0].Volume = 1f;
inputs[0].ChannelVolumes[0] = new[] { 1f, 0f };
inputs[1].Volume = 0.5f;
inputs[1].ChannelVolumes[0] = new[] { 0f, 1f };

var shared = new MultiOutput(mixer);
var first = new BufferFillerSampleProvider(new MultiOutputConnector(shared));
var second = new MultiOutputConnector(shared);
var silence = new SilenceSampleProvider(mixer.WaveFormat);

Show("ChannelSeparator left", left, 512);
Show("ChannelSeparator right", right, 512);
Show("Mixer via MultiOutput A and BufferFiller", first, 1024);
Show("Mixer via MultiOutput B", second, 1024);
Show("Silence", silence, 1024);

static void Show(string stage, ISampleProvider provider, int count)
{
    var buffer = new float[count];
    int read = provider.Read(buffer, 0, count);
    int channels = provider.WaveFormat.Channels;
    var peaks = Enumerable.Range(0, channels).Select(channel =>
        Enumerable.Range(0, read / channels).Max(frame => Math.Abs(buffer[frame * channels + channel])));
    Console.WriteLine($"{stage}: {read} samples, peak per channel {string.Join(" / ", peaks.Select(p => p.ToString("F3")))}");
}
