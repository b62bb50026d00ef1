/*
 * Checks TIConvert's conversions between values, SQL literals, internal strings, type names and
 * encoded names, each test asserting exact output strings for chosen inputs. The tests share only
 * the fixed Date and change no state, so they can run in any order.
 */
using System;
using EVTARIX.Common;
using Xunit;

public class ConvertTests
{
    /// <summary>
    /// The 6 milliseconds let the expected texts show that both the SQL and the internal date forms
    /// keep milliseconds.
    /// </summary>
    private static readonly DateTime Date = new DateTime(2026, 1, 2, 3, 4, 5, 6);

    [Fact]
    public void ToSqlStringQuotesAndFormatsEachType()
    {
        // A single quote inside text is doubled and the whole value is wrapped in quotes. Booleans
        // become 1 and 0, while both null and an unhandled type such as char give the bare word
        // null.
        Assert.Equal("'O''Brien'", TIConvert.ToSqlString("O'Brien"));
        Assert.Equal("1", TIConvert.ToSqlString(true));
        Assert.Equal("0", TIConvert.ToSqlString(false));
        Assert.Equal("12", TIConvert.ToSqlString(12L));
        Assert.Equal("1.5", TIConvert.ToSqlString(1.5));
        Assert.Equal("'2026-01-02 03:04:05.006'", TIConvert.ToSqlString(Date));
        Assert.Equal("null", TIConvert.ToSqlString(null));
        Assert.Equal("null", TIConvert.ToSqlString('c'));
    }

    [Fact]
    public void ToSqlStringOfTextChecksNumbersByType()
    {
        // With a type name, the text is checked against that type. An unparseable number gives
        // null, but boolean text that is not true gives 0 rather than null, and only string text
        // is quoted.
        Assert.Equal("12.5", TIConvert.ToSqlString("12.5", "System.Double"));
        Assert.Equal("null", TIConvert.ToSqlString("twelve", "System.Int32"));
        Assert.Equal("1", TIConvert.ToSqlString("TRUE", "System.Boolean"));
        Assert.Equal("0", TIConvert.ToSqlString("yes", "System.Boolean"));
        Assert.Equal("'it''s'", TIConvert.ToSqlString("it's", "System.String"));
        Assert.Equal("null", TIConvert.ToSqlString(null, "System.String"));
    }

    [Fact]
    public void InternalStringsRoundTripToObjects()
    {
        // The internal date form uses a T separator and milliseconds, unlike the SQL form.
        // ToObject parses it back to an equal DateTime.
        string text = TIConvert.ToInternalString(Date);

        Assert.Equal("2026-01-02T03:04:05.006", text);
        Assert.Equal(Date, TIConvert.ToObject(text, "System.DateTime", true));
        Assert.Equal("true", TIConvert.ToInternalString(true));
        Assert.Equal(true, TIConvert.ToObject("TRUE", "System.Boolean", true));
        Assert.Equal("1.5", TIConvert.ToInternalString(1.5));
        Assert.Equal(1.5, TIConvert.ToObject("1.5", typeof(double), true));
        Assert.Equal(42L, TIConvert.ToObject("42", typeof(long)));
        // An object of no handled type has no internal string, so null comes back.
        Assert.Null(TIConvert.ToInternalString(new object()));
    }

    [Fact]
    public void EmptyTextIsKeptOnlyForStrings()
    {
        // Empty text survives only as a string. For int, empty or unparseable text gives null
        // instead of an exception.
        Assert.Equal(string.Empty, TIConvert.ToInternalString("", typeof(string)));
        Assert.Null(TIConvert.ToInternalString("", typeof(int)));
        Assert.Equal(string.Empty, TIConvert.ToObject("", typeof(string)));
        Assert.Null(TIConvert.ToObject("", typeof(int)));
        Assert.Null(TIConvert.ToObject("x", typeof(int)));
        Assert.Null(TIConvert.ToObject(null, "System.String", true));
        // Date text without milliseconds is written out in the SQL-style form with .000 added;
        // text that is not a date gives null.
        Assert.Equal("2026-01-02 03:04:05.000", TIConvert.ToInternalString("2026-01-02 03:04:05", "System.DateTime"));
        Assert.Null(TIConvert.ToInternalString("soon", "System.DateTime"));
    }

    [Fact]
    public void TypeNamesMapToXmlAndSqlTypes()
    {
        // Unknown names map to null for ToType and to undefined for the xml and sql type names.
        Assert.Equal(typeof(int), TIConvert.ToType("Integer"));
        Assert.Null(TIConvert.ToType("Integer32"));
        Assert.Equal("dateTime", TIConvert.ToXmlType(typeof(DateTime)));
        Assert.Equal("undefined", TIConvert.ToXmlType(typeof(char)));
        Assert.Equal("nvarchar(max)", TIConvert.ToSqlType(typeof(string)));
        Assert.Equal("bigint", TIConvert.ToSqlType("System.Int64"));
        Assert.Equal("undefined", TIConvert.ToSqlType("System.Char"));
        // All five xml special characters, including both kinds of quote, become entities.
        Assert.Equal("&lt;a href=&quot;x&quot;&gt;&apos;&amp;&apos;&lt;/a&gt;", TIConvert.ToXmlString("<a href=\"x\">'&'</a>"));
    }

    [Fact]
    public void NamesAreBlockedAndEncoded()
    {
        // Each dot-separated part gets its own brackets, so the space inside a part needs no other
        // escaping. Null gives an empty string.
        Assert.Equal("[dbo].[Order Lines]", TIConvert.EnBlock("dbo.Order Lines"));
        Assert.Equal(string.Empty, TIConvert.EnBlock(null));
        // Traced: the first letter is upper-cased, the rest lower-cased, and the space becomes _w.
        Assert.Equal("Hello_wworld", TIConvert.ToNameSpace("hELLO WORLD"));
    }

    [Fact]
    public void NameSpaceEncodeIsUndoneByDecode()
    {
        string name = "9a_b.c/d\\e fé";

        string encoded = TIConvert.NameSpaceEncode(name);

        // Aligning input and output, the leading digit gets a __ prefix. Then _ becomes _u, .
        // becomes _p, / becomes _s, \ becomes _b, space becomes _w, and é becomes an underscore
        // followed by its hex code 00E9.
        Assert.Equal("__9a_ub_pc_sd_be_wf_00E9", encoded);
        Assert.Equal(name, TIConvert.NameSpaceDecode(encoded));
    }
}
