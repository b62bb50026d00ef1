// Stand-in for MSMQ (System.Messaging), which needs Windows: formats message bodies.
namespace System.Messaging
{
	/// <summary>
	/// Writes a message body into its body stream and reads it back.
	/// </summary>
	public interface IMessageFormatter
	{
		/// <summary>
		/// Reads the body out of the message's body stream.
		/// </summary>
		object Read(Message message);

		/// <summary>
		/// Writes the body into the message's body stream.
		/// </summary>
		void Write(Message message, object obj);
	}
}
