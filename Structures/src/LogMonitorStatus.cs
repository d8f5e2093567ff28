using System;
using System.Management;
using System.Threading;
using System.Xml.Serialization;

namespace Structures
{
    /// <summary>
    /// Logs whether the display is powered, as WMI reports it, and the player's own events.
    /// </summary>
    [XmlInclude(typeof(LogMonitorStatusEntry))]
    public class LogMonitorStatus : Log
    {
        /// <summary>
        /// Win32_DesktopMonitor's Availability for a display that runs at full power.
        /// </summary>
        private const int RunningOrFullPower = 3;

        private Timer timer;
        private Status? monitorStatus;
        private bool queryFailed;

        public LogMonitorStatus() : base("LogMonitorStatus") { }

        public void LogEvent(Status status)
        {
            this.Entries.Add(new LogMonitorStatusEntry(DateTime.Now, status));
        }

        /// <summary>
        /// Reads the display's state now and every ten seconds until Stop.
        /// </summary>
        public void Start()
        {
            timer = new Timer(CheckMonitor, null, 0, 10000);
        }

        public void Stop()
        {
            if (timer != null) timer.Dispose();
        }

        /// <summary>
        /// The display counts as powered when any monitor runs at full power. A change is logged
        /// as MonitorOn or MonitorOff; a failing query is logged once.
        /// </summary>
        private void CheckMonitor(object state)
        {
            try
            {
                bool powered = false;
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Availability FROM Win32_DesktopMonitor"))
                {
                    foreach (ManagementBaseObject monitor in searcher.Get())
                        if (Convert.ToInt32(monitor["Availability"]) == RunningOrFullPower)
                            powered = true;
                }

                Status status = powered ? Status.MonitorOn : Status.MonitorOff;
                if (monitorStatus != status)
                {
                    monitorStatus = status;
                    LogEvent(status);
                }
            }
            catch (Exception ex)
            {
                if (!queryFailed)
                {
                    queryFailed = true;
                    CommonStatics.logErrors.Add("Monitor status cannot be read", ex);
                }
            }
        }
    }
}
