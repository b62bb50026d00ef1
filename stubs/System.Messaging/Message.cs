// Stand-in for MSMQ (System.Messaging), which needs Windows: a message as the in-memory queues keep it.
using System.IO;

namespace System.Messaging
{
	/// <summary>
	/// A message with a body, its formatted body stream and a label.
	/// </summary>
	public class Message : IDisposable
	{
		private object mobjBody;

		/// <summary>
		/// Creates a message with a body and the formatter of that body.
		/// </summary>
		/// <param name="body">The body</param>
		/// <param name="formatter">The formatter</param>
		public Message(object body, IMessageFormatter formatter)
		{
			mobjBody = body;
			Formatter = formatter;
		}

		/// <summary>
		/// The body; read from the body stream with the formatter when not set
		/// </summary>
		public object Body
		{
			get { return mobjBody ?? (mobjBody = Formatter.Read(this)); }
			set { mobjBody = value; }
		}

		/// <summary>
		/// The formatted body
		/// </summary>
		public Stream BodyStream { get; set; }

		/// <summary>
		/// Formatter of the body
		/// </summary>
		public IMessageFormatter Formatter { get; set; }

		/// <summary>
		/// Label of the message
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// Time the message may wait in the queue; not enforced by the stand-in
		/// </summary>
		public TimeSpan TimeToBeReceived { get; set; }

		/// <summary>
		/// Whether the sender id goes with the message
		/// </summary>
		public bool AttachSenderId { get; set; }

		/// <summary>
		/// Nothing to release: the body stream stays with the queued message.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
