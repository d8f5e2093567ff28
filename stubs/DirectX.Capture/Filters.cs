// Stand-in for the DirectX.Capture library, which can't be had here. No capture device exists on
// these machines: the device lists start empty and only what is added to them is listed.
using System.Collections.Generic;

namespace DirectX.Capture
{
    public class Filter
    {
        public string Name;
        public string MonikerString;

        public Filter(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
    }

    /// <summary>
    /// The lists are shared by every Filters, as the machine's devices are.
    /// </summary>
    public class Filters
    {
        private static readonly List<Filter> videoInputDevices = new List<Filter>();
        private static readonly List<Filter> audioInputDevices = new List<Filter>();

        public List<Filter> VideoInputDevices { get { return videoInputDevices; } }
        public List<Filter> AudioInputDevices { get { return audioInputDevices; } }
    }
}
