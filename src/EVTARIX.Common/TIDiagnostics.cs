using System;
using System.Diagnostics;
using System.Text;

namespace EVTARIX.Common
{
	/// <summary>
	/// Class used for simpler console debugging and EventLog exception handling
	/// </summary>
	public sealed class TIDiagnostics
	{
		/// <summary>
		/// Format for writing trace lines
		/// </summary>
		private const string LineFormat = "{0, -20} {1, -8} {2}: {3}";

		/// <summary>
		/// DateTime format for trace lines
		/// </summary>
		private const string DateFormat = "dd/MM/yyyy HH:mm:ss";

		/// <summary>
		/// Constructor must not be used.
		/// </summary>
		private TIDiagnostics()
		{
		}

		/// <summary>
		/// Writes an exception to the eventlog with the defined TraceSwitch
		/// </summary>
		/// <param name="traceSwitch">TraceSwitch to use</param>
		/// <param name="exception">Exception to log</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		static public void HandleException(TraceSwitch traceSwitch, Exception exception)
		{
			HandleException(traceSwitch, exception, string.Empty);
		}

		/// <summary>
		/// Writes an exception to the eventlog with the defined TraceSwitch
		/// </summary>
		/// <param name="traceSwitch">TraceSwitch to use</param>
		/// <param name="exception">Exception to log</param>
		/// <param name="extraMessage">Extra message to add in header</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		static public void HandleException(TraceSwitch traceSwitch, Exception exception, string extraMessage)
		{
			try
			{
				// Returning inside the try skips the catch, so a null argument writes nothing
				// anywhere.
				if (traceSwitch == null || exception == null)
					return;

				// The separator is added once here, so both the event log entry and the trace line
				// begin with "extra: ".
				if (!string.IsNullOrEmpty(extraMessage))
					extraMessage += ": ";

				using (EventLog eventLog = new EventLog())
				{
					// Creating an event source needs administrative rights. Any failure here or
					// while writing goes to the catch, which traces the full exception instead.
					if (!EventLog.SourceExists(traceSwitch.DisplayName))
						EventLog.CreateEventSource(traceSwitch.DisplayName, "Application");

					eventLog.Source = traceSwitch.DisplayName;

					StringBuilder errorMessage = new StringBuilder();
					if (!string.IsNullOrEmpty(extraMessage))
						errorMessage.AppendLine(extraMessage);
					errorMessage.Append(exception.ToString());
					eventLog.WriteEntry(errorMessage.ToString(), EventLogEntryType.Error);
				}

				// Reached only after the event log write succeeded, and traces only the message
				// because the full text is already in the log.
				TraceLine(traceSwitch, TraceLevel.Error, extraMessage + exception.Message);
			}
			catch (System.Exception)
			{
				TraceLine(traceSwitch, TraceLevel.Error, "Currently it is not possible to write the error to the Event Viewer. Please refer to https://support.example/hc/en-us/articles/not-allowed-to-write-in-event-viewer for a solution. The error will be added below.");
				TraceLine(traceSwitch, TraceLevel.Error, extraMessage + exception.ToString());
			}
		}

		/// <summary>
		/// Writes a single line of trace
		/// </summary>
		/// <param name="traceSwitch">Trace switch to use</param>
		/// <param name="level">Trace level to set</param>
		/// <param name="message">Message to write</param>
		static public void TraceLine(TraceSwitch traceSwitch, TraceLevel level, string message)
		{
			if (traceSwitch == null)
				return;

			bool writeTrace = false;
			// Levels outside this switch, such as Off, never write.
			switch (level)
			{
				case TraceLevel.Error:
					writeTrace = traceSwitch.TraceError;
					break;

				case TraceLevel.Warning:
					writeTrace = traceSwitch.TraceWarning;
					break;

				case TraceLevel.Info:
					writeTrace = traceSwitch.TraceInfo;
					break;

				case TraceLevel.Verbose:
					writeTrace = traceSwitch.TraceVerbose;
					break;
			}

			// Write the trace to console
			if (writeTrace)
			{
				string levelString = string.Empty;
				switch (level)
				{
					case TraceLevel.Error:
						levelString = "Error";
						break;

					case TraceLevel.Warning:
						levelString = "Warning";
						break;

					case TraceLevel.Info:
						levelString = "Info";
						break;

					case TraceLevel.Verbose:
						levelString = "Verbose";
						break;
				}

				// Columns are the switch name padded to 20, the level padded to 8, then local time
				// and the message. Every line after the first is indented by a tab.
				Trace.WriteLine(string.Format(LineFormat,
					traceSwitch.DisplayName + ",",
					levelString + ",",
					DateTime.Now.ToString(DateFormat),
					message.Replace("\n", "\n\t")));
			}
		}
	}
}
