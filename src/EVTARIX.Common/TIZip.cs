using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Runtime.InteropServices;

namespace EVTARIX.Common
{
    /// <summary>
    /// This class provides methods to zip and unzip strings
    /// </summary>
    [ComVisible(false)]
    public static class TIZip
    {
        #region Constants
        /// <summary>
        /// Defines the use for TIZip
        /// </summary>
        public const string ContentAttribute = "contenttype";
        /// <summary>
        /// Defines the use for zipping a string
        /// </summary>
        public const string InactionAttribute = "pack";
        /// <summary>
        /// Defines the use for unzipping a string
        /// </summary>
        public const string OutActionAttribute = "unpack";
        /// <summary>
        /// The method of data packaging ('zip')
        /// </summary>
        public const string Zip = "zip";
        /// <summary>
        /// Chunk size for copying zip entry data in ZipFileToFolder and UnZipBytes.
        /// </summary>
        private const int cintBufferSize = 2048;
        #endregion

        #region Document

        #region Process processing instructions
        /// <summary>
        /// Processes all TIZip processing instructions
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="remove">Remove the included files</param>
        /// <returns>True when instructions are processed</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool ProcessInclude(XmlDocument document, bool remove)
        {
            // The non-short-circuit | runs all three steps even when an earlier one already
            // returned true. Each step removes the pack attribute from the elements it handles, so
            // an element is handled by one step only. The order is compress, then encode, then
            // include.
            bool processed = CompressInclude(document, remove) | EncodeInclude(document, remove) | IncludeInclude(document, remove);

            return (processed);
        }

        /// <summary>
        /// Deprocesses all TIZip processing instructions
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True when instructions are deprocessed</returns>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Deprocess")]
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool DeprocessInclude(XmlDocument document)
        {
            // | again makes all three steps run. Each step selects by the unpack value that the
            // matching processing step set: "decompress", "decode" or "exclude".
            bool processed = DecompressInclude(document) | DecodeInclude(document) | ExcludeInclude(document);

            return (processed);
        }
        #endregion

        #region CompressXml
        /// <summary>
        /// Compresses the specified portions in the provided document with the zip method
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True when the document was changed</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool CompressXml(XmlDocument document)
        {
            if (document == null) return (false);

            bool changed = false;

            // Note: do not select elements processingInstruction with attribute name
            // this is a marker that the file was already compressed
            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='compress' and not (@{1})]", new object[] { TIZip.InactionAttribute, "name" }));
            // Only elements with pack="compress" and no name attribute are inline XML. Elements
            // with a name are file includes, which CompressInclude handles.
            foreach (XmlElement element in elements) {
                TIZip.CompressElement(element);
                // Removing pack keeps a second run from compressing the element again.
                // unpack="decompress" is only set when no unpack value is present, so an existing
                // value is kept. DecompressXml picks up elements that carry it.
                element.RemoveAttribute(TIZip.InactionAttribute);
                if (string.IsNullOrEmpty(element.GetAttribute(TIZip.OutActionAttribute))) {
                    element.SetAttribute(TIZip.OutActionAttribute, "decompress");
                }
                changed = true;
            }

            return (changed);
        }

        /// <summary>
        /// Decompresses the specified portions in the provided document
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True when the document was changed</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool DecompressXml(XmlDocument document)
        {
            if (document == null) return (false);

            bool changed = false;

            // Matches what CompressXml leaves: unpack="decompress" and no name attribute.
            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='decompress' and not(@name)]", new object[] { TIZip.OutActionAttribute }));
            foreach (XmlElement element in elements) {
                TIZip.DecompressElement(element);
                element.RemoveAttribute(TIZip.OutActionAttribute);
                changed = true;
            }

            return (changed);
        }
        #endregion

        #region CompressInclude, DecompressInclude
        /// <summary>
        /// Compresses all the included files in the provided document with the zip method
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True when the document was changed</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool CompressInclude(XmlDocument document)
        {
            return (CompressInclude(document, false));
        }

        /// <summary>
        /// Compresses all the included files in the provided document with the zip method
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="remove">Remove the file</param>
        /// <returns>True when the document was changed</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool CompressInclude(XmlDocument document, bool remove)
        {
            if (document == null) return (false);

            bool changed = false;

            // Note: do not select elements processingInstruction with attribute name
            // this is a marker that the file was already compressed
            var names = new List<string>();
            // Unlike CompressXml, this takes only elements that carry a name attribute. The
            // element text is the path of the file to read.
            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='compress' and @{1}]", new object[] { TIZip.InactionAttribute, "name" }));
            foreach (XmlElement element in elements) {
                // The path is saved before CompressFile replaces the text with Base64, so the
                // files can be deleted after the loop.
                names.Add(element.InnerText);
                TIZip.CompressFile(element);
                // pack is removed and unpack set even when the file did not exist. In that case
                // CompressFile leaves the path as text with no contenttype, and DecompressFile,
                // which only acts on contenttype="zip", leaves it alone.
                element.RemoveAttribute(TIZip.InactionAttribute);
                if (string.IsNullOrEmpty(element.GetAttribute(TIZip.OutActionAttribute))) {
                    element.SetAttribute(TIZip.OutActionAttribute, "decompress");
                }
                changed = true;
            }

            // Deletion waits until every element is done, so a file named by several elements is
            // read by each of them first.
            if (remove) {
                foreach (var name in names) {
                    if ((string.IsNullOrEmpty(name) == false) && (File.Exists(name))) File.Delete(name);
                }
            }

            return (changed);
        }

        /// <summary>
        /// Decompress all the included files in the provided document
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True when the document was changed</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool DecompressInclude(XmlDocument document)
        {
            if (document == null) return (false);

            bool changed = false;

            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='decompress' and @{1}]", new object[] { TIZip.OutActionAttribute, "name" }));
            foreach (XmlElement element in elements) {
                TIZip.DecompressFile(element);
                element.RemoveAttribute(TIZip.OutActionAttribute);
                changed = true;
            }

            return (changed);
        }
        #endregion

        #endregion

        #region Helper routines

        #region CompressFile, DecompressFile
        /// <summary>
        /// Compresses the file specified in the element with the 'name' attribute
        /// </summary>
        /// <param name="element">The element containing the file name (the 'name' attribute) and the contents in Base64-encoded, zipped format for future expansion</param>
        /// <remarks>The 'contenttype' attribute will be set to 'zip'</remarks>
        /// <returns>True when the file was compressed properly</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool CompressFile(XmlElement element)
        {
            if (element == null) return (false);

            bool changed = false;

            if (element.GetAttribute(ContentAttribute) != TIZip.Zip)
            {
                string fileName = element.InnerText;

                if (File.Exists(fileName))
                {
                    // The zip entry is named with the path as written in the element. The name
                    // attribute gets the same path so that DecompressFile can write the file back
                    // there.
                    element.InnerText = Convert.ToBase64String(TIZip.ZipBytes(File.ReadAllBytes(fileName), fileName));
                    element.SetAttribute(ContentAttribute, TIZip.Zip);
                    element.SetAttribute("name", fileName);
                    changed = true;
                }
            }

            return (changed);
        }

        /// <summary>
        /// Compresses the specified file name with the zip method
        /// </summary>
        /// <param name="fileName">The fileName</param>
        /// <returns>Name of compressed file when file was compressed properly, otherwise an empty string</returns>
        public static string CompressFile(string fileName)
        {
            // The ".zip" file holds Base64 text of a zip archive, not the archive itself.
            // DecompressFile(string) reads this form back, while ZipFile and UnzipFile use raw
            // archive bytes.
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            var zipFileName = fileName + ".zip";
            using (var stream = new StreamWriter(zipFileName, false))
            {
                // The entry is named with fileName exactly as passed, including any folder part.
                stream.Write(Convert.ToBase64String(TIZip.ZipBytes(File.ReadAllBytes(fileName), fileName)));
                stream.Flush();
            }

            return (zipFileName);
        }

        /// <summary>
        /// Compresses the specified file name with the deflate method
        /// </summary>
        /// <param name="fileName">The fileName</param>
        /// <returns>Name of compressed file when file was compressed properly, otherwise an empty string</returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static string CompressFile2(string fileName)
        {
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            // Raw deflate data with no zip header, stored as Base64 text. Only DecompressFile2
            // reads this form.
            var zipFileName = fileName + ".zip";
            using (var fileXml = new StreamWriter(zipFileName, false))
            {
                using (var memoryStreamCompressed = new MemoryStream() )
                {
                    // leaveOpen is true so the memory stream still holds the data after the
                    // deflate stream is disposed. Disposal writes the final block, which is why
                    // the bytes are taken after the inner using.
                    using (var deflateCompressed = new DeflateStream(memoryStreamCompressed, CompressionMode.Compress, true))
                    {
                        byte[] bufferFile = File.ReadAllBytes(fileName);
                        deflateCompressed.Write(bufferFile, 0, bufferFile.Length);
                        deflateCompressed.Flush();
                    }
                    memoryStreamCompressed.Position = 0;
                    // convert to Base64
                    string encoded = Convert.ToBase64String(memoryStreamCompressed.ToArray());
                    fileXml.Write(encoded);
                    fileXml.Flush();
                }
            }

            return (zipFileName);
        }

        /// <summary>
        /// Zips the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Name of the zip file when it was zipped, otherwise an empty string</returns>
        public static string ZipFile(string fileName)
        {
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            var zipFileName = fileName + ".zip";
            using (var fileXml = File.Create(zipFileName))
            {
                // Unlike CompressFile, the entry is named with the file name only, without its
                // folder.
                byte[] compressed = TIZip.ZipBytes(File.ReadAllBytes(fileName), Path.GetFileName(fileName));
                fileXml.Write(compressed, 0, compressed.Length);
                fileXml.Flush();
            }

            return (zipFileName);
        }

        /// <summary>
        /// Decompresses the file specified in the element with the 'name' attribute
        /// </summary>
        /// <param name="element">The element with name which contains zipped content</param>
        /// <remarks>Existing file will be overwritten</remarks>
        /// <returns>Always false</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool DecompressFile(XmlElement element)
        {
            if (element == null) return (false);

            bool changed = false;

            if (element.GetAttribute(ContentAttribute) == TIZip.Zip)
            {
                byte[] decompressed = TIZip.UnZipBytes(Convert.FromBase64String(element.InnerText));

                string fileName = string.Empty;
                // When the archive holds no entry, no file is written and the element text becomes
                // empty.
                if (decompressed != null)
                {
                    fileName = TIZip.GetFileName(element.GetAttribute("name"));
                    using (FileStream fileXml = File.Create(fileName))
                    {
                        fileXml.Write(decompressed, 0, decompressed.Length);
                        fileXml.Flush();
                    }
                }
                // The text becomes the path actually written to. This can differ from the name
                // attribute when GetFileName redirected it to the temp folder.
                element.InnerText = fileName;
                element.RemoveAttribute(ContentAttribute);
            }

            return (changed);
        }

        /// <summary>
        /// Decompresses the specified file which was previously compressed.
        /// </summary>
        /// <param name="fileName">Compressed filename</param>
        /// <returns>Name of decompressed file when file was decompressed properly, otherwise an empty string</returns>
        public static string DecompressFile(string fileName)
        {
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            // The output name drops the last extension and stays in the same folder:
            // "C:\in\a.xml.zip" gives "C:\in\a.xml". An existing file of that name is overwritten.
            var decompressedFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
            using (FileStream fileXml = File.Create(decompressedFileName))
            {
                var decompressed = TIZip.UnZipBytes(Convert.FromBase64String(File.ReadAllText(fileName)));
                fileXml.Write(decompressed, 0, decompressed.Length);
            }

            return (decompressedFileName);
        }

        /// <summary>
        /// Decompresses the specified file which was previously compressed with the deflate method.
        /// </summary>
        /// <param name="fileName">Compressed filename</param>
        /// <returns>Name of decompressed file when file was decompressed properly, otherwise an empty string</returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static string DecompressFile2(string fileName)
        {
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            // Same naming rule as DecompressFile: "a.xml.zip" gives "a.xml" next to it.
            var decompressedFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
            using (FileStream fileXml = File.Create(decompressedFileName))
            {
                using (MemoryStream memoryStreamDecompressed = new MemoryStream(Convert.FromBase64String(File.ReadAllText(fileName))))
                {
                    using (DeflateStream deflateDecompressed = new DeflateStream(memoryStreamDecompressed, System.IO.Compression.CompressionMode.Decompress, true))
                    {
                        byte[] bufferFile = new byte[4096];
                        int readSize = -1;
                        // Read returns 0 at the end of the deflate data.
                        while ((readSize = deflateDecompressed.Read(bufferFile, 0, 4096)) > 0) {
                            fileXml.Write(bufferFile, 0, readSize);
                        }
                    }
                }

                fileXml.Flush();
            }

            return (decompressedFileName);
        }

        /// <summary>
        /// Unzips the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Name of the unzipped file, or an empty string when the file doesn't exist</returns>
        public static string UnzipFile(string fileName)
        {
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            // Same naming rule: the last extension is dropped and the file is written in the same
            // folder.
            var unzippedFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
            using (FileStream fileXml = File.Create(unzippedFileName))
            {
                var decompressed = TIZip.UnZipBytes(File.ReadAllBytes(fileName));
                fileXml.Write(decompressed, 0, decompressed.Length);
            }

            return (unzippedFileName);
        }
        #endregion

        #region CompressElement, DecompressElement
        /// <summary>
        /// Compresses the element provided
        /// </summary>
        /// <param name="element">The element.</param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static void CompressElement(XmlElement element)
        {
            if (element == null) return;
            if (element.GetAttribute(ContentAttribute) != TIZip.Zip)
            {
                // InnerXml (the child markup) is UTF-8 encoded, zipped and stored as Base64 text,
                // replacing all children. The contenttype check keeps an element from being
                // compressed twice.
                element.InnerText = TIZip.CompressString(element.InnerXml);
                element.SetAttribute(ContentAttribute, TIZip.Zip);
            }
        }

        /// <summary>
        /// Decompresses the element provided
        /// </summary>
        /// <param name="element">The element.</param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static void DecompressElement(XmlElement element)
        {
            if (element == null) return;
            if (element.GetAttribute(ContentAttribute) == TIZip.Zip)
            {
                // DecompressString returns null for empty text. The empty string then clears the
                // element's children.
                string xml = TIZip.DecompressString(element.InnerText) ?? string.Empty;
                // An XML declaration is only allowed at the start of a document, so a leading
                // "<?...?>" is cut off before the text is assigned to InnerXml. Example: "<?xml
                // version="1.0"?><a/>" becomes "<a/>".
                if (xml.StartsWith("<?", StringComparison.OrdinalIgnoreCase))
                {
                    int i = xml.IndexOf("?>", StringComparison.OrdinalIgnoreCase);
                    element.InnerXml = xml.Substring(i + 2);
                }
                else element.InnerXml = xml;

                element.RemoveAttribute(ContentAttribute);
            }
        }
        #endregion

        #region CompressString, DecompressString, CompressBytes, DecompressBytes
        /// <summary>
        /// Compresses a string into a string with the zip method
        /// </summary>
        /// <param name="content">The string to be compressed</param>
        /// <returns>A compressed string</returns>
        public static string CompressString(string content)
        {
            // Null or empty content gives null, not an archive of an empty string.
            if (string.IsNullOrEmpty(content)) return (null);

            return (TIZip.CompressBytes(Encoding.UTF8.GetBytes(content)));
        }

        /// <summary>
        /// Compresses the bytes with the zip method
        /// </summary>
        /// <param name="content">The bytes.</param>
        /// <returns>A compressed string</returns>
        public static string CompressBytes(byte[] content)
        {
            if (content == null) return (null);

            // The entry is always called "content". UnZipBytes takes the first entry without
            // looking at its name.
            return (Convert.ToBase64String(ZipBytes(content, "content")));
        }

        /// <summary>
        /// Decompresses a string into a string with the zip method
        /// </summary>
        /// <param name="content">The string to be decompressed</param>
        /// <returns>An uncompressed string</returns>
        public static string DecompressString(string content)
        {
            // Null or empty content gives null without decoding.
            if (string.IsNullOrEmpty(content)) return (null);

            return (Encoding.UTF8.GetString(TIZip.DecompressBytes(content)));
        }

        /// <summary>
        /// Decompresses a string into an array of bytes with the zip method
        /// </summary>
        /// <param name="content">The string to be decompressed</param>
        /// <returns>An uncompressed array of bytes</returns>
        public static byte[] DecompressBytes(string content)
        {
            if (string.IsNullOrEmpty(content)) return (null);

            return (TIZip.UnZipBytes(Convert.FromBase64String(content)));
        }
        #endregion
        #endregion

        #region Encoding routines

        #region EncodeInclude, DecodeInclude

        /// <summary>
        /// Encodes the include.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True if the file is encoded</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool EncodeInclude(XmlDocument document)
        {
            return (EncodeInclude(document, false));
        }

        /// <summary>
        /// Encodes the include.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="remove">Remove the file</param>
        /// <returns>True if the file is encoded</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool EncodeInclude(XmlDocument document, bool remove)
        {
            if (document == null) return (false);

            bool changed = false;

            // Note: do not select elements processingInstruction with attribute name
            // this is a marker that the file was already compressed
            var names = new List<string>();
            // Selects pack="encode" with a name. The file bytes are stored as plain Base64,
            // without compression.
            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='encode' and @{1}]", new object[] { TIZip.InactionAttribute, "name" }));
            foreach (XmlElement element in elements) {
                names.Add(element.InnerText);
                TIZip.EncodeFile(element);
                element.RemoveAttribute(TIZip.InactionAttribute);
                if (string.IsNullOrEmpty(element.GetAttribute(TIZip.OutActionAttribute))) {
                    element.SetAttribute(TIZip.OutActionAttribute, "decode");
                }
                changed = true;
            }

            if (remove) {
                foreach (var name in names) {
                    if ((string.IsNullOrEmpty(name) == false) && (File.Exists(name))) File.Delete(name);
                }
            }

            return (changed);
        }

        /// <summary>
        /// Decodes the provided document
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True if the file is decoded</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool DecodeInclude(XmlDocument document)
        {
            if (document == null) return (false);

            bool changed = false;

            // DecodeFile does not check contenttype. It always Base64-decodes the element text and
            // writes the bytes to a file.
            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='decode' and @{1}]", new object[] { TIZip.OutActionAttribute, "name" }));
            foreach (XmlElement element in elements) {
                TIZip.DecodeFile(element);
                element.RemoveAttribute(TIZip.OutActionAttribute);
                changed = true;
            }

            return (changed);
        }
        #endregion

        #region EncodeFile, DecodeFile

        /// <summary>
        /// Encodes the include file.
        /// </summary>
        /// <param name="element">The element.</param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool EncodeFile(XmlElement element)
        {
            if (element == null) return (false);

            bool changed = false;

            string fileName = element.InnerText;
            if (File.Exists(fileName))
            {
                element.InnerText = Convert.ToBase64String(File.ReadAllBytes(fileName));
                element.SetAttribute("name", fileName);
                changed = true;
            }

            return (changed);
        }

        /// <summary>
        /// Encodes the specified file name to Base64
        /// </summary>
        /// <param name="fileName">The fileName</param>
        /// <returns>
        /// Name of encoded file when file was encoded properly, otherwise an empty string
        /// </returns>
        public static string EncodeFile(string fileName)
        {
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            // The output is the Base64 text of the file; DecodeFile(string) reverses it by
            // dropping the ".b64" extension.
            var encodedFileName = fileName + ".b64";
            using (var stream = new StreamWriter(encodedFileName, false))
            {
                stream.Write(Convert.ToBase64String(File.ReadAllBytes(fileName)));
                stream.Flush();
            }

            return (encodedFileName);
        }

        /// <summary>
        /// Decodes the include file.
        /// </summary>
        /// <param name="element">The element with filename</param>
        /// <returns>Always false</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool DecodeFile(XmlElement element)
        {
            if (element == null) return (false);

            bool changed = false;

            byte[] expanded = Convert.FromBase64String(element.InnerText);

            string fileName = string.Empty;
            if (expanded != null)
            {
                fileName = TIZip.GetFileName(element.GetAttribute("name"));
                using (FileStream fileXml = File.Create(fileName))
                {
                    fileXml.Write(expanded, 0, expanded.Length);
                    fileXml.Flush();
                }
            }
            // The text becomes the path actually written to; the name attribute is left in place.
            element.InnerText = fileName;

            return (changed);
        }

        /// <summary>
        /// Decodes the specified file which was previously encoded.
        /// </summary>
        /// <param name="fileName">Encoded filename</param>
        /// <returns>
        /// Name of decoded file when file was decoded properly, otherwise an empty string
        /// </returns>
        public static string DecodeFile(string fileName)
        {
            if ((string.IsNullOrEmpty(fileName)) || (!File.Exists(fileName))) return (string.Empty);

            // The last extension is dropped: "a.xml.b64" gives "a.xml" in the same folder,
            // overwriting any existing file.
            var decodedFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
            using (FileStream fileXml = File.Create(decodedFileName))
            {
                var expanded = Convert.FromBase64String(File.ReadAllText(fileName));
                fileXml.Write(expanded, 0, expanded.Length);
                fileXml.Flush();
            }

            return (decodedFileName);
        }
        #endregion

        #region IncludeInclude, ExcludeInclude

        /// <summary>
        /// Includes the include.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True if the file is included</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool IncludeInclude(XmlDocument document)
        {
            return (IncludeInclude(document, false));
        }

        /// <summary>
        /// Includes the include.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="remove">Remove the file</param>
        /// <returns>True if the file is included</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool IncludeInclude(XmlDocument document, bool remove)
        {
            if (document == null) return (false);

            bool changed = false;

            // Note: do not select elements processingInstruction with attribute name
            // this is a marker that the file was already compressed
            var names = new List<string>();
            // Unlike compress and encode, include does not require a name attribute; IncludeFile
            // sets it.
            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='include']", new object[] { TIZip.InactionAttribute }));
            foreach (XmlElement element in elements) {
                names.Add(element.InnerText);
                TIZip.IncludeFile(element);
                element.RemoveAttribute(TIZip.InactionAttribute);
                if (string.IsNullOrEmpty(element.GetAttribute(TIZip.OutActionAttribute))) {
                    element.SetAttribute(TIZip.OutActionAttribute, "exclude");
                }
                changed = true;
            }

            if (remove) {
                foreach (var name in names) {
                    if ((string.IsNullOrEmpty(name) == false) && (File.Exists(name))) File.Delete(name);
                }
            }

            return (changed);
        }

        /// <summary>
        /// Unincludes the include.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>True when the document was changed</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool ExcludeInclude(XmlDocument document)
        {
            if (document == null) return (false);

            bool changed = false;

            var elements = document.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//*[@{0}='exclude']", new object[] { TIZip.OutActionAttribute }));
            foreach (XmlElement element in elements) {
                TIZip.ExcludeFile(element);
                element.RemoveAttribute(TIZip.OutActionAttribute);
                changed = true;
            }

            return (changed);
        }
        #endregion

        #region IncludeFile, ExcludeFile

        /// <summary>
        /// Includes the file.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>True if the file is included</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool IncludeFile(XmlElement element)
        {
            if (element == null) return (false);

            var changed = false;

            // read the name of the file from the element
            var fileName = element.InnerText;
            if (File.Exists(fileName))
            {
                // replace the contents of the element with the contents of the file
                element.InnerText = File.ReadAllText(fileName);
                // set the 'name' attribute of the element to the filename
                element.SetAttribute("name", fileName);
                changed = true;
            }

            return (changed);
        }

        /// <summary>
        /// Excludes the file.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Always false</returns>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public static bool ExcludeFile(XmlElement element)
        {
            if (element == null) return (false);

            bool changed = false;

            string text = element.InnerText;
            var fileName = string.Empty;
            // Empty text writes no file and leaves the element text empty.
            if (!string.IsNullOrEmpty(text)) {
                fileName = TIZip.GetFileName(element.GetAttribute("name"));
                // WriteAllText overwrites any existing file at that path.
                File.WriteAllText(fileName, text);
            }
            element.InnerText = fileName;

            return (changed);
        }
        #endregion
        #endregion

        #region COM interop convenience methods
        #region FolderToZipFile, ZipFileToFolder
        /// <summary>
        /// Depth-first: the files of a folder come before those of its subfolders.
        /// </summary>
        private static void GetFileNames(string folder, IList<string> fullFileNames)
        {
            var fileNames = Directory.GetFiles(folder);
            var folderNames = Directory.GetDirectories(folder);

            foreach (string fileName in fileNames)
                fullFileNames.Add(fileName);
            foreach (string folderName in folderNames)
                TIZip.GetFileNames(folderName, fullFileNames);
        }

        private static void GetFileNames(string folder, out string[] fullFileNames, out string[] relativeFileNames)
        {
            var names = new List<string>();
            TIZip.GetFileNames(folder, names);
            fullFileNames = new string[names.Count];
            names.CopyTo(fullFileNames);
            relativeFileNames = new string[fullFileNames.Length];
            int substringStart;
            // Skips the separator that follows the folder. With folder "C:\data" (7 characters)
            // the start is 8, and "C:\data\sub\a.xml" gives "sub\a.xml". With "C:\data\" the start
            // is also 8.
            if ((folder.EndsWith("\\", StringComparison.OrdinalIgnoreCase)) || (folder.EndsWith("/", StringComparison.OrdinalIgnoreCase)))
                substringStart = folder.Length;
            else
                substringStart = folder.Length + 1;
            for (int i = 0; i < fullFileNames.Length; i++)
                relativeFileNames[i] = fullFileNames[i].Substring(substringStart);
        }

        /// <summary>
        /// Folders to zip file.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="zipFile">The zip file.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static void FolderToZipFile(string folder, string zipFile)
        {
            // Entries are named with paths relative to folder and stamped with the current time,
            // not the time of the file.
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFile)))
            {
                Crc32 crcMaker = new Crc32();
                zipStream.SetLevel(9);
                ZipEntry entry;
                byte[] buffer;
                FileStream fileStream;
                string[] fullFileNames;
                string[] relativeFileNames;
                GetFileNames(folder, out fullFileNames, out relativeFileNames);
                for (int i = 0; i < fullFileNames.Length; i++)
                {
                    using (fileStream = File.OpenRead(fullFileNames[i]))
                    {
                        buffer = new byte[fileStream.Length];
                        fileStream.Read(buffer, 0, buffer.Length);
                    }

                    // The CRC is computed over the whole file before PutNextEntry, so the entry
                    // header carries it.
                    crcMaker.Reset();
                    crcMaker.Update(buffer);

                    entry = new ZipEntry(relativeFileNames[i]);
                    entry.DateTime = DateTime.Now;
                    entry.Crc = crcMaker.Value;

                    zipStream.PutNextEntry(entry);
                    zipStream.Write(buffer, 0, buffer.Length);
                }

                zipStream.Finish();
                zipStream.Flush();
            }
        }

        /// <summary>
        /// Folders to zip file, encrypting each XML file.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static void FolderToZipFile(string folder, string zipFile, string encryptionKey)
        {
            // Each call uses its own GUID-named temp folder, so encrypted copies from concurrent
            // calls cannot clash.
            var tempPath = Path.GetTempPath();
            if (!Directory.Exists(tempPath)) throw new DirectoryNotFoundException("Tempfolder " + tempPath + " doesn't exist");
            var folderPath = Path.Combine(tempPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(folderPath);

            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFile)))
            {
                Crc32 crcMaker = new Crc32();
                zipStream.SetLevel(9);
                ZipEntry entry;
                byte[] buffer;
                string[] fullFileNames;
                string[] relativeFileNames;
                GetFileNames(folder, out fullFileNames, out relativeFileNames);
                for (int i = 0; i < fullFileNames.Length; i++)
                {
                    var filePath = fullFileNames[i];
                    // Every file in the folder must be XML; XDocument.Load throws otherwise.
                    var document = XDocument.Load(filePath);
                    if (document == null) throw new InvalidDataException("File '" + filePath + "' is not a valid XML document");
                    // Temp copies are flat, by file name only. Each copy is deleted right after it
                    // is added, so files with the same name in different subfolders do not
                    // collide.
                    var tempFileName = Path.Combine(folderPath, Path.GetFileName(filePath));
                    TIEncryption.SaveEncrypted(document, tempFileName, encryptionKey);

                    using (FileStream fileStream = File.OpenRead(tempFileName))
                    {
                        buffer = new byte[fileStream.Length];
                        fileStream.Read(buffer, 0, buffer.Length);
                    }

                    crcMaker.Reset();
                    crcMaker.Update(buffer);

                    entry = new ZipEntry(relativeFileNames[i]) { DateTime = DateTime.Now, Crc = crcMaker.Value };

                    zipStream.PutNextEntry(entry);
                    zipStream.Write(buffer, 0, buffer.Length);
                    File.Delete(tempFileName);
                }
                zipStream.Finish();
                zipStream.Flush();
            }
            // The temp folder is removed once the archive is written.
            Directory.Delete(folderPath, true);
        }

        /// <summary>
        /// Throws when the file of an archive entry lies outside the folder it is extracted to.
        /// </summary>
        /// <param name="fileName">The file the entry is written to.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="entryName">The name of the entry.</param>
        private static void CheckInFolder(string fileName, string folder, string entryName)
        {
            // Both paths end in a separator so that a sibling folder sharing a prefix does not
            // pass. With folder "C:\out", an entry resolving to "C:\out2\a.xml" becomes
            // "C:\out2\a.xml\", which does not start with "C:\out\". GetFullPath resolves ".."
            // first, so an entry "..\a.xml" resolves to "C:\a.xml" and throws. The comparison is
            // ordinal and so case-sensitive.
            if (!(Path.GetFullPath(fileName) + Path.DirectorySeparatorChar).StartsWith(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new InvalidDataException("Entry '" + entryName + "' lies outside folder '" + folder + "'");
        }

        /// <summary>
        /// Zips the file to folder.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="folder">The folder.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static void ZipFileToFolder(string zipFile, string folder)
        {
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFile)))
            {
                ZipEntry entry;
                byte[] buffer = new byte[cintBufferSize];
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    string directory = Path.Combine(folder, Path.GetDirectoryName(entry.Name));
                    string fileName = Path.Combine(directory, Path.GetFileName(entry.Name));
                    // The check runs before any directory is created or file written, so an entry
                    // that points outside the folder leaves nothing on disk.
                    CheckInFolder(fileName, folder, entry.Name);
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    // For a directory entry such as "sub/", GetFileName gives an empty string and
                    // fileName equals directory. Only the folder is then created and no file is
                    // written. The compare ignores case.
                    if ((fileName.ToUpperInvariant() != directory.ToUpperInvariant()) && (fileName.Length > 0))
                    {
                        // File.Create fails on an existing file that is read-only or hidden, so
                        // those flags are cleared first. attributes keeps the earlier clears, so
                        // each SetAttributes call writes the combined result. XOR only drops a
                        // flag here because each branch first checks that the flag is set.
                        if (File.Exists(fileName))
                        {
                            var attributes = File.GetAttributes(fileName);
                            if ((attributes & FileAttributes.ReadOnly) > 0)
                            {
                                attributes ^= FileAttributes.ReadOnly;
                                File.SetAttributes(fileName, attributes);
                            }
                            if ((attributes & FileAttributes.System) > 0)
                            {
                                attributes ^= FileAttributes.System;
                                File.SetAttributes(fileName, attributes);
                            }
                            if ((attributes & FileAttributes.Hidden) > 0)
                            {
                                attributes ^= FileAttributes.Hidden;
                                File.SetAttributes(fileName, attributes);
                            }
                        }
                        using (FileStream fileStream = File.Create(fileName))
                        {
                            int size;
                            while (true)
                            {
                                try
                                {
                                    size = zipStream.Read(buffer, 0, cintBufferSize);
                                    if (size > 0)
                                        fileStream.Write(buffer, 0, size);
                                    else
                                        break;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    // An ArgumentOutOfRangeException from Read ends this entry as
                                    // if its end had been reached. The bytes written so far are
                                    // kept, and the outer loop goes on with the next entry.
                                    break;
                                }
                            }
                            fileStream.Flush();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zips the file to folder, decrypting each XML file.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static void ZipFileToFolder(string zipFile, string folder, string encryptionKey)
        {
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFile)))
            {
                ZipEntry entry;
                byte[] buffer = new byte[cintBufferSize];
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    string directory = Path.Combine(folder, Path.GetDirectoryName(entry.Name));
                    string fileName = Path.Combine(directory, Path.GetFileName(entry.Name));
                    // Same containment check as the plain variant, done before anything is created
                    // on disk.
                    CheckInFolder(fileName, folder, entry.Name);
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    // Directory entries only create their folder; no file is written or decrypted
                    // for them.
                    if ((fileName.ToUpperInvariant() != directory.ToUpperInvariant()) && (fileName.Length > 0))
                    {
                        // Read-only, system and hidden flags are cleared so File.Create can
                        // overwrite the existing file.
                        if (File.Exists(fileName))
                        {
                            var attributes = File.GetAttributes(fileName);
                            if ((attributes & FileAttributes.ReadOnly) > 0)
                            {
                                attributes ^= FileAttributes.ReadOnly;
                                File.SetAttributes(fileName, attributes);
                            }
                            if ((attributes & FileAttributes.System) > 0)
                            {
                                attributes ^= FileAttributes.System;
                                File.SetAttributes(fileName, attributes);
                            }
                            if ((attributes & FileAttributes.Hidden) > 0)
                            {
                                attributes ^= FileAttributes.Hidden;
                                File.SetAttributes(fileName, attributes);
                            }
                        }
                        using (FileStream fileStream = File.Create(fileName))
                        {
                            int size;
                            while (true)
                            {
                                try
                                {
                                    size = zipStream.Read(buffer, 0, cintBufferSize);
                                    if (size > 0)
                                        fileStream.Write(buffer, 0, size);
                                    else
                                        break;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    break;
                                }
                            }
                            fileStream.Flush();
                        }
                        // The entry is first written to disk as stored in the archive, then read
                        // back with the key and saved decrypted over the same path. Every file
                        // entry must therefore be an encrypted XML file that TIEncryption can
                        // load.
                        var document = TIEncryption.LoadEncryptedXDocument(fileName, encryptionKey);
                        document.Save(fileName);
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Commonly-used methods for comparing strings
        /// <summary>
        /// Compares the two string values and returns true or false
        /// string comparisons are case insensitive
        /// </summary>
        /// <param name="value1">the value to compare to value2</param>
        /// <param name="value2">The value to compare value1 to</param>
        /// <returns>True if the two values are equal.  False if they are not.</returns>
        public static bool CompareOI(string value1, string value2)
        {
            // null equals only null. Otherwise the comparison is ordinal and ignores case.
            if ((value1 == null) && (value2 == null))
                return true;
            else if (value1 == null)
                return false;
            else if (value2 == null)
                return false;
            else if ((value1.Length == 0) && (value2.Length == 0)) 
                return true;
            else
                return (string.Compare(value1, value2, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Compares the two string values, between the two length, and returns true or false
        /// string comparisons are case insensitive
        /// </summary>
        /// <param name="value1">the value to compare to value2</param>
        /// <param name="value2">The value to compare value1 to</param>
        /// <param name="length">how many characters in value1 and value2 to compare</param>
        /// <returns>True if the two values are equal for the given length, even if the strings are different lengths.  False if they are not.</returns>
        public static bool CompareOI(string value1, string value2, int length)
        {
            // null equals only null, and a negative length is always false. Examples:
            // ("ab","ab",3) is false because both are shorter than length; ("abc","ABD",2) is
            // true; ("ab","abc",3) is false.
            if ((value1 == null) && (value2 == null))
                return true;
            else if (value1 == null)
                return false;
            else if (value2 == null)
                return false;
            else if (length < 0)
                return false;
            else if ((value1.Length < length) && (value2.Length < length))
                return false;
            else
                return (string.Compare(value1, 0, value2, 0, length, StringComparison.OrdinalIgnoreCase) == 0);
        }
        #endregion

        #region Internal Helpers
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static byte[] ZipBytes(byte[] content, string name)
        {
            // Wraps content in a zip archive with a single entry called name, at compression level
            // 9. Null content gives null.
            if (content == null) return (null);

            byte[] compressed = null;

            using (var msCompress = new MemoryStream())
            {
                using (var zipCompress = new ZipOutputStream(msCompress))
                {
                    ZipEntry entry = new ZipEntry(name);
                    Crc32 crcMaker = new Crc32();

                    zipCompress.SetLevel(9);
                    entry.DateTime = DateTime.Now;
                    // Size and CRC are set before PutNextEntry so that the entry header carries
                    // them.
                    entry.Size = content.Length;

                    crcMaker.Reset();
                    crcMaker.Update(content);

                    entry.Crc = crcMaker.Value;

                    zipCompress.PutNextEntry(entry);
                    zipCompress.Write(content, 0, content.Length);
                    // Finish writes the end of the archive. ToArray must come after it or the
                    // bytes would not form a complete archive.
                    zipCompress.Finish();
                    zipCompress.Flush();
                    compressed = msCompress.ToArray();
                }
            }

            return compressed;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "UnZip")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Un")]
        public static byte[] UnZipBytes(byte[] data)
        {
            // Only the first entry of the archive is returned; later entries are ignored. Null
            // data gives null, and so does an archive with no entries.
            if (data == null) return (null);

            byte[] decompressed = null;

            using (var msDecompress = new MemoryStream(data))
            {
                using (var zipDecompress = new ZipInputStream(msDecompress))
                {
                    // An empty array is not read at all and yields null.
                    if (data.Length != 0)
                    {
                        while (zipDecompress.GetNextEntry() != null)
                        {
                            using (var msFull = new MemoryStream())
                            {
                                var size = TIZip.cintBufferSize;
                                var buffer = new byte[size];
                                while (true)
                                {
                                    size = zipDecompress.Read(buffer, 0, buffer.Length);
                                    if (size > 0)
                                        msFull.Write(buffer, 0, size);
                                    else
                                        break;
                                }
                                msFull.Flush();
                                decompressed = msFull.ToArray();
                            }
                            // Stop after the first entry.
                            break;
                        }
                    }
                }
            }

            return decompressed;
        }
        #endregion

        #region Private helper methods
        /// <summary>
        /// Chooses the path that a decoded, decompressed or excluded file is written to. An empty
        /// name gives a new temporary file. A name whose folder does not exist keeps only its file
        /// name and goes to the temp folder. A bare name such as "data.xml" has an empty folder
        /// part, which Directory.Exists rejects, so it also ends up as "&lt;temp&gt;\data.xml".
        /// </summary>
        private static string GetFileName(string original)
        {
            var fileName = original;
            if (string.IsNullOrEmpty(fileName))
            {
                return (Path.GetTempFileName());
            }
            else
            {
                if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                {
                    fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));
                }
                return (fileName);
            }
        }
        #endregion
    }
}
