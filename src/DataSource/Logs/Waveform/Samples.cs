/*
 * Holds one waveform capture as a sample array plus its metadata and derived statistics. Append
 * grows the array by copying in another capture's samples. It takes the metadata from the first
 * capture appended to an unset instance, then recomputes statistics over the whole array.
 * CalculateStatistics makes one pass to find RMS, minimum and maximum with their indexes, and a
 * zero-crossing count filtered by a trend check, and derives frequency from that count.
 */
using System;

namespace LogUtils.DataSource.Logs.Waveform
{
    /// <summary>
    /// An object that contains all necessary objects to describe 
    /// waveform samples.  If Rutiltily is used, this should be 
    /// sufficient.
    /// </summary>
    public class Samples
    {
        public DateTime time_first_sample;
        public string name;
        public string channel_label;
        public string phase_label;
        public double[] sample;
        public int sample_count;
        public double rms_computed;
        public double rms_recorded;
        public double frequency_computed;
        public double frequency_recorded;
        public double nominal_frequency;
        /// <summary>
        /// Seconds per sample. GetTimeOfSample and the frequency calculation both multiply by it,
        /// so a zero value gives every sample the first sample's time and makes the frequency
        /// calculation divide by zero.
        /// </summary>
        public double sample_length;
        public Type sample_type;
        public double max_sample;
        public double min_sample;
        public int max_sample_index;
        public int min_sample_index;
        public int zero_crossings;
        public int samples_per_second;
        /// <summary>
        /// False until the first Append, which then copies the incoming metadata. Later appends
        /// keep that metadata, so captures with different settings are joined under the first one's
        /// settings.
        /// </summary>
        public bool settings_set;

        #region Methods
        /// <summary>
        /// Gets the time of the sample at a specific index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DateTime GetTimeOfSample(int index)
        {
            // sample_length is seconds per sample, so index 10 with 0.5 gives the first time plus
            // 5 s.
            DateTime return_value = this.time_first_sample.AddSeconds(index * this.sample_length);
            return return_value;
        }
        /// <summary>
        /// Appends the samples to the end of a samples set.
        /// </summary>
        /// <param name="new_samples"></param>
        public void Append(Samples new_samples)
        {
            if (!this.settings_set)
            {
                rms_recorded = new_samples.rms_recorded;
                frequency_recorded = new_samples.frequency_recorded;
                sample_length = new_samples.sample_length;
                name = new_samples.name;
                channel_label = new_samples.channel_label;
                phase_label = new_samples.phase_label;
                time_first_sample = new_samples.time_first_sample;
                sample_type = new_samples.sample_type;
                nominal_frequency = new_samples.nominal_frequency;
                samples_per_second = new_samples.samples_per_second;
                this.settings_set = true;
            }
            // Example: 100 held samples plus 50 new ones give a 150-element array, with the new
            // block at indexes 100 to 149. Each Append copies the whole array, so building from
            // many small blocks costs time that grows with the total.
            double[] new_sample = new double[this.sample_count + new_samples.sample_count];
            Array.Copy(sample, new_sample, sample_count);
            Array.Copy(new_samples.sample, 0, new_sample, sample_count, new_samples.sample_count);
            this.sample = new_sample;
            this.sample_count += new_samples.sample_count;
            this.CalculateStatistics();
        }
        public void CalculateStatistics()
        {
            #region Oldie but a Goodie.
            double real_rms = 0;
            double tmp_total_for_rms = 0;
            // Start at the extremes so the first sample replaces both; with no samples they keep
            // these values.
            this.max_sample = double.MinValue;
            this.min_sample = double.MaxValue;
            this.zero_crossings = 0;
            #region ZeroCrossing check Vars
            double last_sample = 0;
            int trend = 0;
            int grace = 0;
            #endregion
            for (int i = 0; i < this.sample_count; ++i)
            {
                double tmp_sample = this.sample[i];
                tmp_total_for_rms += (tmp_sample * tmp_sample);
                if (tmp_sample > this.max_sample)
                {
                    this.max_sample = tmp_sample;
                    this.max_sample_index = i;
                }
                if (tmp_sample < this.min_sample)
                {
                    this.min_sample = tmp_sample;
                    this.min_sample_index = i;
                }
                // Crossings count only while grace is at least 5, which means the signal has kept
                // moving in one direction for several steps, so noise that flips direction near
                // zero is ignored. From a fresh start the first step sets trend and leaves grace
                // at 0, and five more steps in that direction raise it to 5, so index 6 is the
                // earliest sample that can count.
                if (grace >= 5)
                {
                    // A sample exactly at zero is counted once: going from 0.5 to 0, neither side
                    // matches, and then going from 0 to -0.5, the first side matches.
                    if (
                        last_sample >= 0 && tmp_sample < 0
                        || last_sample <= 0 && tmp_sample > 0)
                    {
                        this.zero_crossings++;
                    }
                }
                // Trend checking for zero crossings
                #region code
                if (trend > 0 && last_sample < tmp_sample)
                {
                    grace++;
                }
                else if (trend < 0 && last_sample > tmp_sample)
                {
                    grace++;
                }
                else
                {
                    // A step against the trend, or a flat step, spends one grace. When grace
                    // reaches zero, trend is reset to this step's direction and grace starts again
                    // from zero.
                    grace--;
                    if (grace <= 0)
                    {
                        grace = 0;
                        if (last_sample < tmp_sample)
                        {
                            trend = 1;
                        }
                        else if (last_sample > tmp_sample)
                        {
                            trend = -1;
                        }
                        else
                        {
                            trend = 0;
                        }
                    }
                }
                #endregion
                // The cap limits how long crossings keep counting after the trend breaks. From 10,
                // six opposing steps bring grace to 4, which stops counting from the seventh step
                // on.
                if (grace > 10) grace = 10;
                last_sample = tmp_sample;
            }
            // With sample_count 0, RMS and frequency both come out NaN from 0/0. For frequency,
            // 1000 samples 0.001 s apart span 1 s, so 120 crossings give 60 Hz.
            real_rms = Math.Sqrt(tmp_total_for_rms / this.sample_count);
            // Two zero crossings a cycle, over the capture's length in seconds.
            this.frequency_computed =
                (this.zero_crossings / 2.0) /
                (this.sample_count * this.sample_length);
            this.rms_computed = real_rms;
            #endregion
        }
        #endregion
        #region Ctor
        /// <summary>
        /// The empty array lets the first Append copy zero old samples without a null check.
        /// channel_label and phase_label start null.
        /// </summary>
        public Samples()
        {
            this.time_first_sample = default(DateTime);
            this.name = "";
            this.sample = new double[0];
            this.sample_count = 0;
            this.sample_length = 0;
            this.rms_computed = 0;
            this.rms_recorded = 0;
            this.max_sample = 0;
            this.min_sample = 0;
            this.max_sample_index = 0;
            this.min_sample_index = 0;
            this.zero_crossings = 0;
            this.settings_set = false;
        }
        #endregion
    }
}
