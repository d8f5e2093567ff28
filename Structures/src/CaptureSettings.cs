/*
 * Holds the fixed choices offered for capture settings: frame sizes, frame rates, audio channel
 * counts, sampling rates and sample sizes. Each list pairs a value with the text shown for it.
 * Order matters, because the first item of each list is 640 x 480, 25 fps, Stereo, 44.1 kHz and 16
 * bit.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Structures
{
    /// <summary>
    /// The usual capture settings offered for a capture content; the first of each list is the
    /// default of ContentCaptureInfo.
    /// </summary>
    public static class VideoFrameSizes
    {
        /// <summary>
        /// Sizes are width by height in pixels, as System.Drawing.Size takes them. Each Description
        /// spells out the same numbers, so the shown text and the value must be changed together.
        /// </summary>
        public static readonly List<DescriptedValue<Size>> AllFrameSizes = new List<DescriptedValue<Size>>
        {
            new DescriptedValue<Size> { Value = new Size(640, 480), Description = "640 x 480" },
            new DescriptedValue<Size> { Value = new Size(320, 240), Description = "320 x 240" },
            new DescriptedValue<Size> { Value = new Size(720, 576), Description = "720 x 576" },
            new DescriptedValue<Size> { Value = new Size(352, 288), Description = "352 x 288" },
            new DescriptedValue<Size> { Value = new Size(160, 120), Description = "160 x 120" }
        };
    }

    public static class VideoFrameRates
    {
        /// <summary>
        /// Rates are frames per second, held as doubles so that the fractional 29.97 fits beside
        /// the whole-number rates.
        /// </summary>
        public static readonly List<DescriptedValue<double>> AllFrameRates = new List<DescriptedValue<double>>
        {
            new DescriptedValue<double> { Value = 25, Description = "25 fps" },
            new DescriptedValue<double> { Value = 29.97, Description = "29.97 fps" },
            new DescriptedValue<double> { Value = 30, Description = "30 fps" },
            new DescriptedValue<double> { Value = 15, Description = "15 fps" }
        };
    }

    public static class AudioChannels
    {
        /// <summary>
        /// Values are channel counts: 2 for Stereo and 1 for Mono.
        /// </summary>
        public static readonly List<DescriptedValue<int>> AllAudioChannels = new List<DescriptedValue<int>>
        {
            new DescriptedValue<int> { Value = 2, Description = "Stereo" },
            new DescriptedValue<int> { Value = 1, Description = "Mono" }
        };
    }

    public static class AudioSamplingRate
    {
        /// <summary>
        /// Values are samples per second in hertz, so 44100 is shown as 44.1 kHz.
        /// </summary>
        public static readonly List<DescriptedValue<int>> AllSamplingRates = new List<DescriptedValue<int>>
        {
            new DescriptedValue<int> { Value = 44100, Description = "44.1 kHz" },
            new DescriptedValue<int> { Value = 48000, Description = "48 kHz" },
            new DescriptedValue<int> { Value = 22050, Description = "22.05 kHz" },
            new DescriptedValue<int> { Value = 11025, Description = "11.025 kHz" },
            new DescriptedValue<int> { Value = 8000, Description = "8 kHz" }
        };
    }

    public static class AudioSampleSize
    {
        /// <summary>
        /// Values are bits per sample.
        /// </summary>
        public static readonly List<DescriptedValue<int>> AllSampleSizes = new List<DescriptedValue<int>>
        {
            new DescriptedValue<int> { Value = 16, Description = "16 bit" },
            new DescriptedValue<int> { Value = 8, Description = "8 bit" }
        };
    }
}
