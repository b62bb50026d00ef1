using System;
using System.Diagnostics;
using System.Globalization;
using System.Messaging;
using System.Security;
using System.Text;
using System.Threading;

namespace EVTARIX.Common
{
	/// <summary>
	/// XML Trace listener over message queue
	/// Messageformat:
	/// With detailed info and message:
	/// <trace pid='8376' tid='9' type='Information'>
	///     <message>
	///         <![CDATA[Getting appropriate menu method for path: [Customer]     ]]>
	///     </message>
	///     <message>
	///         <![CDATA[Detailed message]]>
	///     </message>
	///     <category>default</category>
	/// </trace>
	///
	/// Without message
	/// <trace pid='8376' tid='9' type='Information'>
	///     <message>
	///         <![CDATA[no message specified]]>
	///     </message>
	///     <category>default</category>
	/// </trace>
	/// </summary>
	public class TIQueueTraceListener : TraceListener
	{
		#region Private Members
		
		/// <summary>
		/// Default category "default" to use if not called with extended methods
		/// </summary>
		private const string DEFAULTCATEGORY = "default";

		/// <summary>
		/// Label for all MSMQ trace messages, "EVTARIX-TRACE"
		/// </summary>
		private const string TITRACELABEL = "EVTARIX-TRACE";

		/// <summary>
		/// MessageQueue to use
		/// </summary>
		private MessageQueue mobjQueue = null;

		/// <summary>
		/// Queue handed to the constructor, as a configuration hands in its initializeData
		/// </summary>
		private string mstrInitializeData = null;
		
		#endregion

		#region Constructors
		/// <summary>
		/// Standard constructor
		/// </summary>
		public TIQueueTraceListener()
			: base()
		{
		}

		/// <summary>
		/// Constructor with name; a configuration calls it with its initializeData, the queue to use
		/// </summary>
		/// <param name="name">Name of the listener, and the queue to use</param>
		public TIQueueTraceListener(string name)
			: base (name)
		{
			// Kept because the name is also the queue to use when no initializeData attribute is
			// set.
			mstrInitializeData = name;
		}
		#endregion
		
		#region Public Methods

		/// <summary>
		/// Close resources.
		/// </summary>
		public override void Close()
		{
			// Closes only a queue that was opened. The reference stays set afterwards.
			if (mobjQueue != null)
			{
				mobjQueue.Close();
			}
		}

		/// <summary>
		/// Fail. Writes a message to trace listeners when a failure has occurred.
		/// </summary>
		/// <param name="message">The message to write.</param>
		public override void Fail (string message)
		{
			this.WriteMessageToQueue(CreateXmlMessage(message, null, DEFAULTCATEGORY));
		}

		/// <summary>
		/// Fail. Writes a message to trace listeners when a failure has occurred.
		/// </summary>
		/// <param name="message">The message to write.</param>
		/// <param name="detailMessage">The detailed message to write.</param>
		public override void Fail (string message, string detailMessage)
		{
			this.WriteMessageToQueue(CreateXmlMessage(message, detailMessage, DEFAULTCATEGORY));
		}
		
		/// <param name="eventCache">A System.Diagnostics.TraceEventCache object that contains the current process ID, thread ID, and stack trace information.</param>
		/// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
		/// <param name="eventType">One of the System.Diagnostics.TraceEventType values specifying the type of event that has caused the trace.</param>
		/// <param name="id">A numeric identifier for the event.</param>
		/// <param name="data">The trace data to emit.</param>
		public override void TraceData(System.Diagnostics.TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
		{
			this.WriteMessageToQueue(CreateXmlTraceMessage(eventCache, source, eventType, id, data));
		}

		/// <param name="eventCache">A System.Diagnostics.TraceEventCache object that contains the current process ID, thread ID, and stack trace information.</param>
		/// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
		/// <param name="eventType">One of the System.Diagnostics.TraceEventType values specifying the type of event that has caused the trace.</param>
		/// <param name="id">A numeric identifier for the event.</param>
		/// <param name="data">An trace data to emit.</param>
		public override void TraceData(System.Diagnostics.TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
		{
			// The array itself becomes the params array, so each item gets its own data element. A
			// single object gives one element.
			this.WriteMessageToQueue(CreateXmlTraceMessage(eventCache, source, eventType, id, data));
		}

		/// <param name="eventCache">A System.Diagnostics.TraceEventCache object that contains the current process ID, thread ID, and stack trace information.</param>
		/// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
		/// <param name="eventType">One of the System.Diagnostics.TraceEventType values specifying the type of event that has caused the trace.</param>
		/// <param name="id">A numeric identifier for the event.</param>
		public override void TraceEvent(System.Diagnostics.TraceEventCache eventCache, string source, TraceEventType eventType, int id)
		{
			// Null binds to the params array itself, so no data element is written.
			this.WriteMessageToQueue(CreateXmlTraceMessage(eventCache, source, eventType, id, null));
		}

		/// <param name="eventCache">A System.Diagnostics.TraceEventCache object that contains the current process ID, thread ID, and stack trace information.</param>
		/// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
		/// <param name="eventType">One of the System.Diagnostics.TraceEventType values specifying the type of event that has caused the trace.</param>
		/// <param name="id">A numeric identifier for the event.</param>
		/// <param name="format">A format string that contains zero or more format items, which correspond to objects in the args array.</param>
		/// <param name="args">An object array containing zero or more objects to format.</param>
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			// With null args the format string is written as it is, with no substitution.
			this.WriteMessageToQueue(CreateXmlTraceMessage(eventCache, source, eventType, id, (args != null) ? string.Format(CultureInfo.InvariantCulture, format, args) : format));
		}

		/// <param name="eventCache">A System.Diagnostics.TraceEventCache object that contains the current process ID, thread ID, and stack trace information.</param>
		/// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
		/// <param name="eventType">One of the System.Diagnostics.TraceEventType values specifying the type of event that has caused the trace.</param>
		/// <param name="id">A numeric identifier for the event.</param>
		/// <param name="message">A message to write.</param>
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			this.WriteMessageToQueue(CreateXmlTraceMessage(eventCache, source, eventType, id, message));
		}

		/// <param name="eventCache">A System.Diagnostics.TraceEventCache object that contains the current process ID, thread ID, and stack trace information.</param>
		/// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
		/// <param name="id">A numeric identifier for the event.</param>
		/// <param name="message">A message to write.</param>
		/// <param name="relatedActivityId">A System.Guid object identifying a related activity.</param>
		public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
		{
			// The message and the related activity ID become two separate data elements.
			this.WriteMessageToQueue(CreateXmlTraceMessage(eventCache, source, TraceEventType.Transfer, id, message, relatedActivityId));
		}

		/// <summary>
		/// Write. Writes an object to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="o">An System.Object to write. If o is not null, this method will call o.ToString().</param>
		public override void Write(object o)
		{
			this.WriteMessageToQueue(CreateXmlMessage((o != null) ? o.ToString() : string.Empty, null, DEFAULTCATEGORY));
		}

		/// <summary>
		/// Write. Writes a message to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="message">A message to write.</param>
		public override void Write(string message)
		{
			this.WriteMessageToQueue(CreateXmlMessage(message, null, DEFAULTCATEGORY));
		}

		/// <summary>
		/// Write. Writes an object to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="o">An System.Object to write. If o is not null, this method will call o.ToString().</param>
		/// <param name="category">A category name used to organize the output.</param>
		public override void Write(object o, string category)
		{
			this.WriteMessageToQueue(CreateXmlMessage((o != null) ? o.ToString() : string.Empty, null, category));
		}

		/// <summary>
		/// Write. Writes a message to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="message">A message to write.</param>
		/// <param name="category">A category name used to organize the output.</param>
		public override void Write(string message, string category)
		{
			this.WriteMessageToQueue(CreateXmlMessage(message, null, category));
		}

		/// <summary>
		/// WriteLine. Writes an object followed by a line terminator to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="o">An System.Object to write. If o is not null, this method will call o.ToString().</param>
		public override void WriteLine(object o)
		{
			this.WriteMessageToQueue(CreateXmlMessage((o != null) ? o.ToString() : string.Empty, null, DEFAULTCATEGORY));
		}

		/// <summary>
		/// WriteLine. Writes an object followed by a line terminator to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="o">An System.Object to write. If o is not null, this method will call o.ToString().</param>
		/// <param name="category">A category name used to organize the output.</param>
		public override void WriteLine(object o, string category)
		{
			this.WriteMessageToQueue(CreateXmlMessage((o != null) ? o.ToString() : string.Empty, null, category));
		}

		/// <summary>
		/// WriteLine. Writes a message followed by a line terminator to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="message">A message to write.</param>
		public override void WriteLine(string message)
		{
			this.WriteMessageToQueue(CreateXmlMessage(message, null, DEFAULTCATEGORY));
		}

		/// <summary>
		/// WriteLine. Writes a message followed by a line terminator to the listener you create when you implement the System.Diagnostics.TraceListener class.
		/// </summary>
		/// <param name="message">A message to write.</param>
		/// <param name="category">A category name used to organize the output.</param>
		public override void WriteLine(string message, string category)
		{
			this.WriteMessageToQueue(CreateXmlMessage(message, null, category));
		}
		
		#endregion

		#region Private Methods

		/// <summary>
		/// Creates a valid xml trace message with the specified fields
		/// </summary>
		/// <param name="strMessage">Message</param>
		/// <param name="strDetailMessage">Detailled message</param>
		/// <param name="strCategory">category name</param>
		/// <returns></returns>
		private static string CreateXmlMessage(string strMessage, string strDetailMessage, string strCategory)
		{
			StringBuilder objMessage = new StringBuilder();
			// Plain writes always report type Information, with the caller's process ID and
			// managed thread ID.
			objMessage.AppendFormat("<trace pid='{0}' tid='{1}' type='Information'>", Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);
			// A null message is written as "no message specified", but an empty one stays empty. A
			// null or empty detail leaves its element out.
			objMessage.AppendFormat("<message><![CDATA[{0}]]></message>", EscapeCData(strMessage??"no message specified"));
			if (!string.IsNullOrEmpty(strDetailMessage))
			{
				objMessage.AppendFormat("<message><![CDATA[{0}]]></message>", EscapeCData(strDetailMessage));
			}
			// The category is element text, not CDATA, so it is entity-escaped instead.
			objMessage.AppendFormat("<category>{0}</category>", SecurityElement.Escape(strCategory));
			objMessage.Append("</trace>");
			return objMessage.ToString();		
		}

		/// <summary>
		/// Creates a valid xml trace message from the trace event fields
		/// </summary>
		/// <param name="eventCache">Process, thread, time and stack information</param>
		/// <param name="source">Source of the trace event</param>
		/// <param name="eventType">Type of the trace event</param>
		/// <param name="id">Identifier of the trace event</param>
		/// <param name="data">Data items to write</param>
		/// <returns></returns>
		private static string CreateXmlTraceMessage(TraceEventCache eventCache, string source, TraceEventType eventType ,int id, params object[] data)
		{
			StringBuilder objMessage = new StringBuilder();
			// <trace id='0' pid='3960' tid='6228' type='Information'>
			objMessage.AppendFormat(CultureInfo.InvariantCulture, "<trace id='{0}' pid='{1}' tid='{2}' type='{3}'>", id, eventCache.ProcessId, eventCache.ThreadId, Enum.GetName(typeof(TraceEventType), eventType));
			// <time>2009-04-14T12:20:13.687</time>
			DateTime eventTime = eventCache.DateTime;
			// Matches "yyyy-MM-ddTHH:mm:ss.fff" and is built from fields so it stays invariant.
			objMessage.AppendFormat(CultureInfo.InvariantCulture, "<time>{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}.{6:D3}</time>", eventTime.Year, eventTime.Month, eventTime.Day, eventTime.Hour, eventTime.Minute, eventTime.Second, eventTime.Millisecond);
			if (data != null)
			{
				foreach (object item in data)
				{
					// Each data item gets its own element. A null item array writes none.
					objMessage.AppendFormat("<data><![CDATA[{0}]]></data>", EscapeCData(item));
				}
			}
			objMessage.AppendFormat("<source><![CDATA[{0}]]></source>", EscapeCData(source));
			// <category>default</category>
			objMessage.AppendFormat("<category>{0}</category>", DEFAULTCATEGORY);
			objMessage.AppendFormat("<stack><![CDATA[{0}]]></stack>", eventCache.Callstack);
			objMessage.Append("</trace>");
			return objMessage.ToString();		
		}

		/// <summary>
		/// Text of the value, empty for null, with each CDATA terminator split so it stays inside its CDATA section
		/// </summary>
		/// <param name="objValue">Value to write</param>
		/// <returns></returns>
		private static string EscapeCData(object objValue)
		{
			// Each "]]>" is split so the section closes after "]]" and a new one opens with ">":
			// "a]]>b" gives "a]]]]><![CDATA[>b". Null gives "", and numbers and dates use the
			// current culture.
			return Convert.ToString(objValue, CultureInfo.CurrentCulture).Replace("]]>", "]]]]><![CDATA[>");
		}

		/// <summary>
		/// Opens the queue if needed and sends the message to it.
		/// </summary>
		private void WriteMessageToQueue(string strMessage)
		{
			this.OpenQueue();
			using (Message objMessage = new Message(strMessage, mobjQueue.Formatter))
			{
				// The fixed label lets readers pick trace messages out of the queue.
				objMessage.Label = TITRACELABEL;
				// Messages not received within five minutes are discarded by the queue system, so
				// a stalled reader loses trace data instead of filling the queue.
				objMessage.TimeToBeReceived = new TimeSpan(0, 5, 0);
				// No sender identity is attached to trace messages.
				objMessage.AttachSenderId = false;
				mobjQueue.Send(objMessage);
			}
		}

		/// <summary>
		/// Opens the queue specified in the initialize data attribute, or handed to the constructor.
		/// Local .\private$\tracequeue if none is specified
		/// Sets up the formatter as an ActiveX formatter
		/// </summary>
		private void OpenQueue()
		{
			// Opened on the first write and then reused for every later message.
			if (mobjQueue == null)
			{
				// The queue path comes from the initializeData attribute first, then the
				// constructor name, then the local private queue "tracequeue".
				string strInitializeData = this.Attributes["initializeData"] ?? mstrInitializeData ?? @".\private$\tracequeue";
				// A plain path becomes a direct format name, so "host\private$\q" becomes
				// "DIRECT=OS:host\private$\q". Text already in a DIRECT= form is kept.
				if (!strInitializeData.StartsWith("DIRECT=", StringComparison.OrdinalIgnoreCase))
				{
					strInitializeData = "DIRECT=OS:" + strInitializeData;
				}
				// A direct format name opens without a directory lookup. Passing false leaves the
				// queue open to other receivers.
				this.mobjQueue = new MessageQueue("FormatName:" + strInitializeData, false);
				// Bodies are written with the ActiveX formatter, and readers of the queue must use
				// it too.
				this.mobjQueue.Formatter = new ActiveXMessageFormatter();
			}
		}
		#endregion
	}

}
