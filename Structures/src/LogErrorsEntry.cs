using System;

namespace Structures {
	/// <summary>Describes an exception log entry.</summary>
	public class LogErrorsEntry : LogEntry {
		/// <summary>
		/// Both fields stay null after the parameterless constructor until the properties set them.
		/// </summary>
		private string title;
		private string exception;

		/// <summary>Gets or sets the brief description of the error.</summary>
		/// <value>The description.</value>
		public string Title { get { return this.title; } set { this.title = value; } }

		/// <summary>Gets or sets the exception details.</summary>
		/// <value>The exception details.</value>
		public string Exception { get { return this.exception; } set { this.exception = value; } }

		/// <summary>Initializes a new instance of the <see cref="LogErrorsEntry"/> class.</summary>
		/// <param name="when">When the exception was caught.</param>
		/// <param name="title">The description of the error.</param>
		/// <param name="ex">The <see cref="System.Exception"/> object.</param>
		public LogErrorsEntry(DateTime when, string title, System.Exception ex)
			: base(when) {
			this.title = title;
			// ToString keeps the type, message, stack trace and inner exceptions as text. A null
			// ex throws NullReferenceException here.
			this.exception = ex.ToString();
		}

		/// <summary>Initializes a new instance of the <see cref="LogErrorsEntry"/> class.</summary>
		public LogErrorsEntry() : base() { }
	}
}
