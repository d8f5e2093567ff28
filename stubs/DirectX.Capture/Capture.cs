// Stand-in for the DirectX.Capture library, which can't be had here. Capture holds the devices it
// is opened on and captures nothing: it finds no sources and no tuner on them.
using System;
using System.Collections.Generic;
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

        public void Dispose()
        {
        }
    }
}
