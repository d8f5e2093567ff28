using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DirectX.Capture;
using Structures;
using WPFInterop.Interop;

namespace WpfClient
{
    /// <summary>
    /// Shows the slot's capture device live in the layer. Slots are timed as RSS slots are: an
    /// entry's Tag is its slot's end, and the empty content waits for a later slot. The entries'
    /// ContentInfo stays unset, as RSS entries' does.
    /// </summary>
    class CaptureLayerDispatcher : RssLayerDispatcher
    {
        private readonly Dictionary<CacheEntry, ContentCaptureInfo> captureInfos = new Dictionary<CacheEntry, ContentCaptureInfo>();
        private Capture capture;

        public CaptureLayerDispatcher(Layer layer)
            : base(layer)
        {
        }

        protected override void CacheEntries()
        {
            foreach (var timeZone in playInfo.TimeZoneInfos)
            {
                ContentCaptureInfo info = timeZone.Contents.FirstOrDefault() as ContentCaptureInfo;
                if (info == null)
                    continue;

                CacheEntry ce = new CacheEntry { Tag = timeZone.TimeTo };
                panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    ce.Content = new Grid { Background = Brushes.Black };
                }));
                captureInfos.Add(ce, info);
                cache.Add(timeZone.TimeFrom, ce);
            }
        }

        /// <summary>
        /// Stops the previous slot's capture and starts the next slot's; a device that can't be
        /// opened is logged and the slot shows the empty content.
        /// </summary>
        protected override void ChangeToNextContent(object next)
        {
            panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                if (capture != null)
                {
                    capture.Stop();
                    capture.Dispose();
                    capture = null;
                }

                ContentCaptureInfo info;
                if (!captureInfos.TryGetValue(NextPlaying, out info))
                    return;
                try
                {
                    Grid grid = (Grid)next;
                    grid.Children.Clear();
                    grid.Children.Add(StartCapture(info));
                }
                catch (Exception ex)
                {
                    ClientStatics.logErrors.Add("Capture device cannot be started", ex);
                    next = ((CacheEntry)cache["empty"]).Content;
                }
            }));

            base.ChangeToNextContent(next);
        }

        /// <summary>
        /// Opens the named devices with the content's settings and hosts the preview window. With
        /// AudioViaPci the sound comes from the video device and no audio device is opened.
        /// </summary>
        private Win32HostRenderer StartCapture(ContentCaptureInfo info)
        {
            Filters filters = new Filters();
            Filter video = filters.VideoInputDevices.FirstOrDefault(f => f.Name == info.VideoDevice);
            if (video == null)
                throw new ArgumentException("Video device not found: " + info.VideoDevice);
            Filter audio = null;
            if (!info.AudioViaPci && info.AudioDevice.Length > 0)
            {
                audio = filters.AudioInputDevices.FirstOrDefault(f => f.Name == info.AudioDevice);
                if (audio == null)
                    throw new ArgumentException("Audio device not found: " + info.AudioDevice);
            }

            capture = new Capture(video, audio);
            capture.FrameSize = info.VideoFrameSize;
            capture.FrameRate = info.VideoFrameRate;
            capture.VideoSource = capture.VideoSources.FirstOrDefault(s => s.Name == info.VideoSource);
            if (capture.Tuner != null)
            {
                capture.Tuner.Channel = info.TvTunerChannel;
                capture.Tuner.InputType = info.TvTunerInput;
            }
            if (info.AudioViaPci)
                capture.AudioSource = capture.AudioSources.FirstOrDefault(s => s.Name == info.AudioCrossSource);
            else if (audio != null)
            {
                capture.AudioSource = capture.AudioSources.FirstOrDefault(s => s.Name == info.AudioSource);
                capture.AudioChannels = info.AudioChannels;
                capture.AudioSamplingRate = info.AudioSamplingRate;
                capture.AudioSampleSize = info.AudioSampleSize;
            }

            System.Windows.Forms.Panel preview = new System.Windows.Forms.Panel { BackColor = System.Drawing.Color.Black };
            capture.PreviewWindow = preview;
            return new Win32HostRenderer { ContentControl = preview };
        }
    }
}
