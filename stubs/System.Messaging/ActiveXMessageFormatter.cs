// Stand-in for MSMQ (System.Messaging), which needs Windows: string bodies as UTF-16 bytes.
using System.IO;
using System.Text;

namespace System.Messaging
{
	/// <summary>
	/// Formats a string body as UTF-16 bytes.
	/// </summary>
	public class ActiveXMessageFormatter : IMessageFormatter
	{
		/// <summary>
		/// Reads the UTF-16 string out of the message's body stream.
		/// </summary>
		public object Read(Message message)
		{
			message.BodyStream.Position = 0;
			using (StreamReader objReader = new StreamReader(message.BodyStream, Encoding.Unicode))
				return objReader.ReadToEnd();
		}

		/// <summary>
		/// Writes the string body as UTF-16 bytes into the message's body stream.
		/// </summary>
		public void Write(Message message, object obj)
		{
			message.BodyStream = new MemoryStream(Encoding.Unicode.GetBytes((string)obj));
		}
	}
}
