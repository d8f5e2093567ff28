using System;

namespace Structures
{
    /// <summary>
    /// Base of every log entry: the moment it was logged. Logs tell entries apart by it.
    /// </summary>
    public class LogEntry
    {
        private DateTime when;

        public DateTime When
        {
            get { return when; }
            set { when = value; }
        }

        public LogEntry(DateTime when)
        {
            this.when = when;
        }

        public LogEntry()
        {
        }
    }
}
