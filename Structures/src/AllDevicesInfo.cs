/*
 * Builds a list of the machine's video and audio input devices from DirectX.Capture's Filters,
 * with video devices first. Each entry keeps the device's name and moniker string. When the
 * constructor's flag is set, Load also opens each device in a Capture and reads its source names,
 * whether it has a tuner, and its capabilities.
 */
using System.Collections.Generic;
using System.Linq;
using DirectX.Capture;

namespace Structures
{
    /// <summary>
    /// The capture devices of this machine, as DirectX.Capture lists them.
    /// </summary>
    public class AllDevicesInfo
    {
        public List<CaptureDeviceInfo> Devices = new List<CaptureDeviceInfo>();

        private readonly bool withDetails;

        /// <param name="withDetails">Also open each device for its sources, tuner and capabilities.</param>
        public AllDevicesInfo(bool withDetails)
        {
            this.withDetails = withDetails;
        }

        public void Load()
        {
            // Starts a fresh list, so calling Load again replaces the earlier devices instead of
            // adding them a second time.
            Devices = new List<CaptureDeviceInfo>();
            Filters filters = new Filters();

            foreach (Filter filter in filters.VideoInputDevices)
            {
                VideoDeviceInfo info = new VideoDeviceInfo { deviceName = filter.Name, deviceMonikerString = filter.MonikerString };
                if (withDetails)
                {
                    // Opens only the video device; the using block disposes the Capture once its
                    // details are copied into the entry.
                    using (Capture capture = new Capture(filter, null))
                    {
                        info.videoSources = capture.VideoSources.Select(s => s.Name).ToArray();
                        info.audioSources = capture.AudioSources.Select(s => s.Name).ToArray();
                        info.hasTuner = capture.Tuner != null;
                        info.videoCapabilities = capture.VideoCaps;
                    }
                }
                Devices.Add(info);
            }

            foreach (Filter filter in filters.AudioInputDevices)
            {
                AudioDeviceInfo info = new AudioDeviceInfo { deviceName = filter.Name, deviceMonikerString = filter.MonikerString };
                if (withDetails)
                {
                    // Opens only the audio device, so the entry gets no tuner or video fields.
                    using (Capture capture = new Capture(null, filter))
                    {
                        info.audioSources = capture.AudioSources.Select(s => s.Name).ToArray();
                        info.audioCapabilities = capture.AudioCaps;
                    }
                }
                Devices.Add(info);
            }
        }
    }
}
