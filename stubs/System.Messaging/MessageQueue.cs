// Stand-in for MSMQ (System.Messaging), which needs Windows: queues live in this process's memory, by path.
using System.Collections.Generic;

namespace System.Messaging
{
	/// <summary>
	/// A message queue kept in memory under its path.
	/// </summary>
	public class MessageQueue
	{
		private static readonly Dictionary<string, Queue<Message>> sobjQueues = new Dictionary<string, Queue<Message>>(StringComparer.OrdinalIgnoreCase);

		private readonly Queue<Message> mobjMessages;

		/// <summary>
		/// Opens the queue of the path, creating it on first use.
		/// </summary>
		/// <param name="path">Path or format name of the queue</param>
		/// <param name="sharedModeDenyReceive">Exclusive read access; not kept by the stand-in</param>
		public MessageQueue(string path, bool sharedModeDenyReceive)
		{
			lock (sobjQueues)
			{
				if (!sobjQueues.TryGetValue(path, out mobjMessages))
				{
					mobjMessages = new Queue<Message>();
					sobjQueues.Add(path, mobjMessages);
				}
			}
		}

		/// <summary>
		/// Formatter that reads the bodies of received messages
		/// </summary>
		public IMessageFormatter Formatter { get; set; }

		/// <summary>
		/// Formats the message's body into its body stream and keeps the message in the queue.
		/// </summary>
		/// <param name="obj">The message, or a body to send with the queue's formatter</param>
		public void Send(object obj)
		{
			Message objMessage = obj as Message ?? new Message(obj, Formatter);
			(objMessage.Formatter ?? Formatter).Write(objMessage, objMessage.Body);
			lock (mobjMessages)
				mobjMessages.Enqueue(objMessage);
		}

		/// <summary>
		/// Takes the oldest message out of the queue; throws InvalidOperationException when it is empty.
		/// </summary>
		/// <returns>The message, read with the queue's formatter</returns>
		public Message Receive()
		{
			Message objMessage;
			lock (mobjMessages)
				objMessage = mobjMessages.Dequeue();
			return new Message(null, Formatter) { BodyStream = objMessage.BodyStream, Label = objMessage.Label, TimeToBeReceived = objMessage.TimeToBeReceived, AttachSenderId = objMessage.AttachSenderId };
		}

		/// <summary>
		/// Closes the queue; the messages stay in memory.
		/// </summary>
		public void Close()
		{
		}
	}
}
