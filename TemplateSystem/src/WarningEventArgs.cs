using System;

namespace TemplateSystem
{
    /// <summary>
    /// What a template reports that went wrong without ending its turn.
    /// </summary>
    public class WarningEventArgs : EventArgs
    {
        public string Warning { get; private set; }
        public Exception Exception { get; private set; }

        public WarningEventArgs(string warning, Exception exception)
        {
            Warning = warning;
            Exception = exception;
        }
    }
}
