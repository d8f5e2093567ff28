using System;

namespace Structures
{
    /// <summary>
    /// Provides the structure for log
    /// </summary>
    public class LogMonitorStatusEntry : LogEntry
    {
        /// <summary>
        /// Describes what status was reported
        /// </summary>
        /// <value>
        /// Type Status
        /// </value>
        public Status Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Left at its default value when the parameterless constructor is used, since that
        /// constructor assigns nothing.
        /// </summary>
        private Status status;

        /// <summary>
        /// Initializes a new instance of the LogMonitorStatusEntry class. 
        /// </summary>
        /// <param name="when">DateTime when status was</param>
        ///<param name="status"> status enum</param>
        public LogMonitorStatusEntry(DateTime when, Status status)
            : base(when)
        {
            // Writes the field directly; the property setter does the same, so both routes give
            // the same result.
            this.status = status;
        }

        /// <summary>
        /// Initializes a new instance of the LogMonitorStatusEntry class. 
        /// </summary>
        public LogMonitorStatusEntry()
        { }
    }
}
