/*
 * Round-trips folders through zip files with TIZip's static methods and AXTIZip's instance
 * methods, with and without a key. The tests check that a key makes the stored xml unreadable yet
 * restorable, that a wrong key fails, and that an entry naming a path outside the target folder is
 * refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARIX.Common;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class FolderZipTests
{
    /// <summary>
    /// Strips the folder and its separator from each path and sorts what remains, so two trees
    /// compare equal when they hold the same relative file names. For folder C:\a, the file
    /// C:\a\sub\b.txt becomes sub\b.txt.
    /// </summary>
    private static string[] RelativeFiles(string folder)
    {
        return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f).ToArray();
    }

    [Fact]
    public void FolderRoundTripsWithoutKeyThroughComWrapper()
    {
        using (var source = new TempFolder())
        using (var target = new TempFolder())
        {
            source.File("a.txt", "first");
            source.File(Path.Combine("sub", "b.txt"), "second");
            string zip = Path.Combine(target.Path, "all.zip");

            // Without a key, both the nested sub folder and its file come back with the same
            // relative names and content.
            new AXTIZip().FolderToZipFile(source.Path, zip);
            new AXTIZip().ZipFileToFolder(zip, Path.Combine(target.Path, "out"));

            string output = Path.Combine(target.Path, "out");
            Assert.Equal(RelativeFiles(source.Path), RelativeFiles(output));
            Assert.Equal("second", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));
        }
    }

    [Fact]
    public void XmlFolderRoundTripsEncryptedWithKey()
    {
        using (var source = new TempFolder())
        using (var target = new TempFolder())
        {
            source.File("a.xml", "<root><secret>visible words</secret></root>");
            source.File(Path.Combine("sub", "b.xml"), "<other attr='1'>more words</other>");
            string zip = Path.Combine(target.Path, "all.zip");
            string raw = Path.Combine(target.Path, "raw");
            string plain = Path.Combine(target.Path, "plain");

            // Unzipping without the key yields the stored bytes: the same file names, but text in
            // which the words cannot be found and which does not parse as xml. With the key, each
            // document comes back equal node for node to its source.
            TIZip.FolderToZipFile(source.Path, zip, "the key");
            TIZip.ZipFileToFolder(zip, raw);
            TIZip.ZipFileToFolder(zip, plain, "the key");

            Assert.Equal(RelativeFiles(source.Path), RelativeFiles(raw));
            foreach (string name in RelativeFiles(source.Path))
            {
                Assert.DoesNotContain("words", File.ReadAllText(Path.Combine(raw, name)));
                Assert.Throws<System.Xml.XmlException>(() => XDocument.Load(Path.Combine(raw, name)));
                Assert.True(XNode.DeepEquals(XDocument.Load(Path.Combine(source.Path, name)), XDocument.Load(Path.Combine(plain, name))));
            }
        }
    }

    [Fact]
    public void EntriesOutsideTheFolderAreNotWritten()
    {
        using (var target = new TempFolder())
        {
            string zip = Path.Combine(target.Path, "parent.zip");
            using (var zipStream = new ZipOutputStream(File.Create(zip)))
            {
                // Unpacked into out/in, this ../ entry would land in out as outside.xml.
                zipStream.PutNextEntry(new ZipEntry("../outside.xml"));
                byte[] text = System.Text.Encoding.UTF8.GetBytes("<root/>");
                zipStream.Write(text, 0, text.Length);
            }
            string output = Path.Combine(target.Path, "out", "in");

            // Both overloads, with and without a key, throw InvalidDataException, and the last
            // assertion shows that nothing was written outside the target.
            Assert.Throws<InvalidDataException>(() => TIZip.ZipFileToFolder(zip, output));
            Assert.Throws<InvalidDataException>(() => TIZip.ZipFileToFolder(zip, output, "the key"));
            Assert.False(File.Exists(Path.Combine(target.Path, "out", "outside.xml")));
        }
    }

    [Fact]
    public void EncryptedFolderDoesNotOpenWithAnotherKey()
    {
        using (var source = new TempFolder())
        using (var target = new TempFolder())
        {
            source.File("a.xml", "<root>words</root>");
            string zip = Path.Combine(target.Path, "all.zip");
            // The folder is zipped with one key and then unzipped with another, so the test only
            // needs some exception.
            new AXTIZip().FolderToZipFile(source.Path, zip, "the key");

            // Almost always the padding fails (CryptographicException); rarely it passes and the XML does not.
            Assert.ThrowsAny<Exception>(() => new AXTIZip().ZipFileToFolder(zip, Path.Combine(target.Path, "out"), "another key"));
        }
    }
}
