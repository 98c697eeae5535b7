using System;
using System.Linq;
using LogUtils.DataSource.Logs.Waveform;

namespace LogUtilsLib.Tests
{
    // jobs 10 and 3: waveform samples and the waveform import
    public class WaveformTests
    {
        /// <summary>cycles of a 60 Hz cosine of amplitude 100 at 128 samples a cycle.</summary>
        public static double[] Cosine(int cycles)
        {
            return Enumerable.Range(0, cycles * 128).Select(i => 100 * Math.Cos(2 * Math.PI * i / 128)).ToArray();
        }

        [Fact]
        public void AppendedSineGivesRmsFrequencyAndSampleTimes()
        {
            DateTime first = new DateTime(2026, 12, 14, 10, 0, 0);
            double[] half = Cosine(6);
            Samples samples = new Samples();
            for (int i = 0; i < 2; i++)
                samples.Append(new Samples() { sample = half, sample_count = half.Length, sample_length = 1.0 / 7680, time_first_sample = first });

            Assert.Equal(half.Concat(half), samples.sample);
            Assert.Equal(70.71, samples.rms_computed, 2);
            Assert.InRange(samples.frequency_computed, 59, 61);
            Assert.Equal(100, samples.max_sample, 6);
            Assert.Equal(first.AddSeconds(0.2), samples.GetTimeOfSample(samples.sample_count), TimeSpan.FromTicks(10));
            Assert.Equal(first.AddSeconds(1535.0 / 7680), samples.GetTimeOfSample(1535), TimeSpan.FromTicks(10));
        }
    }
}
