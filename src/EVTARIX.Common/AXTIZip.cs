/*
 * Wraps the static TIZip operations in an instance class. Each method passes its arguments
 * unchanged to the TIZip member of the same name and returns what that member returns. The class
 * has no fields, so any instance behaves the same as any other.
 */
namespace EVTARIX.Common
{
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "AXTI")]
	public class AXTIZip
	{
		/// <summary>
		/// The CA1822 suppression keeps this an instance member even though it uses no instance
		/// data, and the same applies to the other methods.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public string CompressString(string input)
		{
			return TIZip.CompressString(input);
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public string DecompressString(string input)
		{
			return TIZip.DecompressString(input);
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void FolderToZipFile(string inputFolder, string outputFile)
		{
			TIZip.FolderToZipFile(inputFolder, outputFile);
		}

		/// <summary>
		/// The key is forwarded as given, so how a null or empty key is handled is decided by
		/// TIZip.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void FolderToZipFile(string inputFolder, string outputFile, string encryptionKey)
		{
			TIZip.FolderToZipFile(inputFolder, outputFile, encryptionKey);
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void ZipFileToFolder(string inputFile, string outputFolder)
		{
			TIZip.ZipFileToFolder(inputFile, outputFolder);
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void ZipFileToFolder(string inputFile, string outputFolder, string encryptionKey)
		{
			TIZip.ZipFileToFolder(inputFile, outputFolder, encryptionKey);
		}
	}
}
