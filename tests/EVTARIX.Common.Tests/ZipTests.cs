/*
 * Tests round trips through the compression helpers for strings and bytes, for files in three
 * on-disk forms, and for XML elements chosen by their pack attribute. It also covers include
 * processing that pulls files into a document and writes them back, and the case-insensitive
 * CompareOI. File tests run inside a TempFolder.
 */
using System.IO;
using System.Text;
using System.Xml;
using EVTARIX.Common;
using Xunit;

public class ZipTests
{
    [Fact]
    public void StringsAndBytesRoundTrip()
    {
        string text = "héllo wörld, héllo wörld";
        string packed = new AXTIZip().CompressString(text);

        // This only checks that the packed text differs; the instance and static forms are
        // expected to read each other's output.
        Assert.NotEqual(text, packed);
        Assert.Equal(text, TIZip.DecompressString(packed));
        Assert.Equal(text, new AXTIZip().DecompressString(TIZip.CompressString(text)));
        byte[] bytes = { 0, 1, 2, 255 };
        Assert.Equal(bytes, TIZip.DecompressBytes(TIZip.CompressBytes(bytes)));
        Assert.Equal(bytes, TIZip.UnZipBytes(TIZip.ZipBytes(bytes, "name")));
    }

    [Fact]
    public void EmptyInputGivesNull()
    {
        // Empty or null input is expected to give null, not an empty result.
        Assert.Null(TIZip.CompressString(""));
        Assert.Null(TIZip.DecompressString(null));
        Assert.Null(TIZip.CompressBytes(null));
    }

    [Fact]
    public void FilesRoundTripThroughEachMethod()
    {
        using (var folder = new TempFolder())
        {
            string fileName = folder.File("data.txt", "some text, some text");

            // CompressFile writes the name plus ".zip" beside the source and returns that path.
            // The source is then deleted, so decompression must recreate it.
            Assert.Equal(fileName + ".zip", TIZip.CompressFile(fileName));
            File.Delete(fileName);
            Assert.Equal(fileName, TIZip.DecompressFile(fileName + ".zip"));
            Assert.Equal("some text, some text", File.ReadAllText(fileName));

            TIZip.ZipFile(fileName);
            File.Delete(fileName);
            TIZip.UnzipFile(fileName + ".zip");
            Assert.Equal("some text, some text", File.ReadAllText(fileName));

            Assert.Equal(fileName + ".b64", TIZip.EncodeFile(fileName));
            File.Delete(fileName);
            TIZip.DecodeFile(fileName + ".b64");
            Assert.Equal("some text, some text", File.ReadAllText(fileName));

            // A missing source gives an empty string rather than an exception.
            Assert.Equal(string.Empty, TIZip.CompressFile(Path.Combine(folder.Path, "missing.txt")));
        }
    }

    [Fact]
    public void DeflateFileRoundTrips()
    {
        using (var folder = new TempFolder())
        {
            string fileName = folder.File("data.txt", "deflated text, deflated text");

            string zipFileName = TIZip.CompressFile2(fileName);
            File.Delete(fileName);

            // A nonzero length shows that CompressFile2 wrote data before the source was deleted.
            Assert.NotEqual(0, new FileInfo(zipFileName).Length);
            Assert.Equal(fileName, TIZip.DecompressFile2(zipFileName));
            Assert.Equal("deflated text, deflated text", File.ReadAllText(fileName));
        }
    }

    [Fact]
    public void XmlElementsCompressAndDecompressByAttribute()
    {
        var document = new XmlDocument();
        document.LoadXml("<root><part pack='compress'><a>1</a><b/></part><keep pack='other'>x</keep></root>");

        // Compressing swaps pack='compress' for unpack='decompress' and adds contenttype='zip', so
        // a second call finds nothing and returns false.
        Assert.True(TIZip.CompressXml(document));
        var part = (XmlElement)document.DocumentElement.FirstChild;
        Assert.Equal("zip", part.GetAttribute("contenttype"));
        Assert.Equal("decompress", part.GetAttribute("unpack"));
        Assert.False(part.HasAttribute("pack"));
        Assert.False(TIZip.CompressXml(document));

        Assert.True(TIZip.DecompressXml(document));
        // After decompression, unpack and contenttype are gone and the content is back. The
        // element with another pack value is untouched.
        Assert.Equal("<root><part><a>1</a><b /></part><keep pack=\"other\">x</keep></root>", document.OuterXml);

        document.LoadXml("<root><part pack='compress'/></root>");
        Assert.True(TIZip.CompressXml(document));
        Assert.True(TIZip.DecompressXml(document));
        Assert.Equal(string.Empty, document.DocumentElement.FirstChild.InnerXml);
    }

    [Fact]
    public void ProcessIncludePacksEveryKindAndDeprocessWritesThemBack()
    {
        using (var folder = new TempFolder())
        {
            string zipped = folder.File("zipped.txt", "zipped content");
            string encoded = folder.File("encoded.txt", "encoded content");
            string included = folder.File("included.txt", "included content");
            var document = new XmlDocument();
            // Each element holds a file path as its text, one element for each pack kind:
            // compress, encode and include.
            document.LoadXml(string.Format("<root><z pack='compress' name=''>{0}</z><e pack='encode' name=''>{1}</e><i pack='include'>{2}</i></root>", zipped, encoded, included));

            Assert.True(TIZip.ProcessInclude(document, true));

            Assert.Equal("zip", ((XmlElement)document.SelectSingleNode("//z")).GetAttribute("contenttype"));
            // Encoded content is expected as Base64 of the UTF-8 bytes.
            Assert.Equal("encoded content", Encoding.UTF8.GetString(System.Convert.FromBase64String(document.SelectSingleNode("//e").InnerText)));
            Assert.Equal("included content", document.SelectSingleNode("//i").InnerText);
            // Passing true is expected to delete the source files once they are packed into the
            // document.
            Assert.Empty(Directory.GetFiles(folder.Path));

            Assert.True(TIZip.DeprocessInclude(document));

            // Deprocessing puts the file path back as text and recreates each file.
            Assert.Equal(zipped, document.SelectSingleNode("//z").InnerText);
            Assert.Equal("zipped content", File.ReadAllText(zipped));
            Assert.Equal("encoded content", File.ReadAllText(encoded));
            Assert.Equal("included content", File.ReadAllText(included));
            Assert.Null(document.SelectSingleNode("//*[@unpack]"));
        }
    }

    [Fact]
    public void CompareOIIgnoresCaseWholeOrFirstCharacters()
    {
        Assert.True(TIZip.CompareOI("Hello", "hELLO"));
        Assert.False(TIZip.CompareOI("Hello", "Help"));
        Assert.True(TIZip.CompareOI(null, null));
        Assert.False(TIZip.CompareOI("a", null));
        Assert.False(TIZip.CompareOI(null, "a"));

        // With a count, only the first count characters are compared, ignoring case, so "HELlo"
        // and "helP" match on "hel".
        Assert.True(TIZip.CompareOI("HELlo", "helP", 3));
        Assert.False(TIZip.CompareOI("Hello", "Help", 4));
        Assert.True(TIZip.CompareOI("Hi", "hI there", 2));
        // A count longer than either string, or a negative count, gives false, while two nulls
        // still match.
        Assert.False(TIZip.CompareOI("Hi", "hI", 3));
        Assert.False(TIZip.CompareOI("a", "a", -1));
        Assert.True(TIZip.CompareOI(null, null, 2));
    }
}
