// Stand-in for the DirectX.Capture library, which can't be had here. Capture holds the devices it
// is opened on and the settings it is given, and captures nothing: it finds no sources and no
// tuner on the devices, and its preview window stays empty.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DShowNET;

namespace DirectX.Capture
{
    public class Source
    {
        public string Name;
    }

    public class Tuner
    {
        public int Channel;
        public TunerInputType InputType;
    }

    public class VideoCapabilities
    {
    }

    public class AudioCapabilities
    {
    }

    public class Capture : IDisposable
    {
        public Capture(Filter videoDevice, Filter audioDevice)
        {
            if (videoDevice == null && audioDevice == null)
                throw new ArgumentException("A video or an audio device is needed.");
            VideoCaps = videoDevice == null ? null : new VideoCapabilities();
            AudioCaps = audioDevice == null ? null : new AudioCapabilities();
        }

        public List<Source> VideoSources = new List<Source>();
        public List<Source> AudioSources = new List<Source>();
        public Tuner Tuner;
        public VideoCapabilities VideoCaps { get; private set; }
        public AudioCapabilities AudioCaps { get; private set; }

        public Size FrameSize;
        public double FrameRate;
        public Source VideoSource;
        public Source AudioSource;
        public int AudioChannels;
        public int AudioSamplingRate;
        public int AudioSampleSize;
        public Control PreviewWindow;

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
