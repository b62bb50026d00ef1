/*
 * Round-trips object graphs through TISerialize in two forms. The blocks form is an XmlDocument of
 * ti:block and ti:member elements under TIBlockNames.BlocksNS. The plain form is an XDocument
 * whose element names come from the serialize attributes, in a given namespace. The types below
 * declare names, content types and relations; NewOrder builds a sample and AssertSameOrder
 * compares what loads back. WriteDefaults is static, so its test restores it in finally.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EVTARIX.Common;
using Xunit;

public enum Color { Red, Green, Blue }

/// <summary>
/// The document attribute supplies the contentnamespace attribute of the blocks form and the root
/// element name of the plain form.
/// </summary>
[TISerializeDocument("orders")]
[TISerializeBlock("order")]
public class Order
{
    [TISerializeField("name")] public string Name { get; set; }
    [TISerializeField("count")] public int Count { get; set; }
    [TISerializeField("paid")] public bool Paid { get; set; }
    [TISerializeField("price")] public double Price { get; set; }
    [TISerializeField("date")] public DateTime Date { get; set; }
    [TISerializeField("color")] public Color Color { get; set; }
    /// <summary>
    /// The content type is given in upper case, yet the written contenttype attribute reads zip, so
    /// the value is lower-cased on save.
    /// </summary>
    [TISerializeField("packed", ContentType = "ZIP")] public string Packed { get; set; }
    [TISerializeField("encoded", ContentType = "base64")] public string Encoded { get; set; }
    /// <summary>
    /// With content type none and a null value, the member is written with null set to true.
    /// </summary>
    [TISerializeField("note", "none")] public string Note { get; set; }
    [TISerializeField("tags")] public int[] Tags { get; set; }
    [TISerializeRelation("customer")] public Customer Customer { get; set; }
    [TISerializeRelation("lines")] public Line[] Lines { get; set; }
    /// <summary>
    /// With WriteEmptyBlockMode.Write, a null Invoice still produces an empty customer block with
    /// relation invoice.
    /// </summary>
    [TISerializeRelation("invoice", WriteEmptyBlockMode.Write)] public Customer Invoice { get; set; }
}

[TISerializeBlock("customer")]
public class Customer
{
    [TISerializeField("name")] public string Name { get; set; }
}

[TISerializeBlock("line", Plural = "lines")]
public class Line
{
    [TISerializeField("item")] public string Item { get; set; }
}

/// <summary>
/// A subclass with its own block id: a Line array holding one is written as a special block and
/// loaded back as SpecialLine with its discount.
/// </summary>
[TISerializeBlock("special")]
public class SpecialLine : Line
{
    [TISerializeField("discount")] public int Discount { get; set; }
}

public class SerializeTests
{
    private const string Ns = "urn:test:orders";

    private static Order NewOrder()
    {
        // Covers a quote and xml special characters in text, milliseconds in the date, an enum,
        // both encoded content types, a null field, a single relation and a mixed array of Line
        // and SpecialLine.
        return new Order
        {
            Name = "O'Brien <&>", Count = 3, Paid = true, Price = 12.5, Date = new DateTime(2026, 12, 10, 8, 5, 3, 7),
            Color = Color.Blue, Packed = "packed text", Encoded = "é encoded", Note = null,
            Customer = new Customer { Name = "ACME" },
            Lines = new Line[] { new Line { Item = "bolt" }, new SpecialLine { Item = "nut", Discount = 10 } },
        };
    }

    private static void AssertSameOrder(Order expected, Order actual)
    {
        Assert.Equal(expected.Name, actual.Name);
        Assert.Equal(expected.Count, actual.Count);
        Assert.Equal(expected.Paid, actual.Paid);
        Assert.Equal(expected.Price, actual.Price);
        Assert.Equal(expected.Date, actual.Date);
        Assert.Equal(expected.Color, actual.Color);
        Assert.Equal(expected.Packed, actual.Packed);
        Assert.Equal(expected.Encoded, actual.Encoded);
        Assert.Null(actual.Note);
        Assert.Equal("ACME", actual.Customer.Name);
        Assert.Equal(2, actual.Lines.Length);
        Assert.Equal("bolt", actual.Lines[0].Item);
        SpecialLine special = Assert.IsType<SpecialLine>(actual.Lines[1]);
        Assert.Equal("nut", special.Item);
        Assert.Equal(10, special.Discount);
        // The empty invoice block written on save loads back as a null Invoice.
        Assert.Null(actual.Invoice);
    }

    [Fact]
    public void BlocksFormatRoundTripsFieldsRelationsAndSubclass()
    {
        Order order = NewOrder();

        XmlDocument document = TISerialize.Save(order);

        XmlElement root = document.DocumentElement;
        Assert.Equal(TIBlockNames.BlocksNS, root.NamespaceURI);
        Assert.Equal("ti:xml", root.Name);
        Assert.Equal("orders", root.GetAttribute("contentnamespace"));
        var ns = new XmlNamespaceManager(document.NameTable);
        ns.AddNamespace("ti", TIBlockNames.BlocksNS);
        Assert.Equal("zip", ((XmlElement)root.SelectSingleNode("//ti:member[@id='packed']", ns)).GetAttribute("contenttype"));
        // The zip member's text differs from the original, so the value is stored encoded.
        Assert.NotEqual("packed text", root.SelectSingleNode("//ti:member[@id='packed']", ns).InnerText);
        Assert.Equal("true", ((XmlElement)root.SelectSingleNode("//ti:member[@id='note']", ns)).GetAttribute("null"));
        Assert.Equal("lines", ((XmlElement)root.SelectSingleNode("//ti:block[@id='special']", ns)).GetAttribute("relation"));
        Assert.NotNull(root.SelectSingleNode("//ti:block[@id='customer' and @relation='invoice' and not(*)]", ns));

        AssertSameOrder(order, (Order)TISerialize.Load(typeof(Order), document));
    }

    [Fact]
    public void BlocksFormatRoundTripsAnArrayThroughWriterAndReader()
    {
        var builder = new System.Text.StringBuilder();
        using (XmlWriter writer = XmlWriter.Create(builder))
            TISerialize.Save(new[] { NewOrder(), new Order { Name = "second" } }, writer);

        // An array is saved as several order blocks and loaded back as Order[] in the same order.
        var orders = (Order[])TISerialize.Load(typeof(Order[]), XmlReader.Create(new System.IO.StringReader(builder.ToString())));

        Assert.Equal(2, orders.Length);
        AssertSameOrder(NewOrder(), orders[0]);
        Assert.Equal("second", orders[1].Name);
    }

    [Fact]
    public void BlocksFormatLoadsIntoAnExistingObject()
    {
        var order = new Order { Name = "before" };

        // Loading into an object fills the given instance, replacing the Name set before.
        TISerialize.Load(order, TISerialize.Save(NewOrder()));

        AssertSameOrder(NewOrder(), order);
    }

    [Fact]
    public void BlocksFromAnotherNamespaceAreNotRead()
    {
        var document = new XmlDocument();
        // The prefix is ti as usual but bound to another namespace, so nothing matches and Load
        // returns null.
        document.LoadXml("<ti:xml xmlns:ti='http://other'><ti:blocks><ti:block id='order'/></ti:blocks></ti:xml>");

        Assert.Null(TISerialize.Load(typeof(Order), document));
    }

    [Fact]
    public void PlainXmlRoundTripsFieldsArraysAndRelations()
    {
        Order order = NewOrder();
        order.Tags = new[] { 4, 5 };

        XDocument document = TISerialize.Save(order, Ns);

        Assert.Equal(XName.Get("orders", Ns), document.Root.Name);
        XElement block = document.Root.Element(XName.Get("order", Ns));
        Assert.Equal("zip", block.Element(XName.Get("packed", Ns)).Attribute("contenttype").Value);
        // An int array field is written as one int element per item.
        Assert.Equal(new[] { "4", "5" }, block.Element(XName.Get("tags", Ns)).Elements(XName.Get("int", Ns)).Select(e => e.Value));
        Assert.NotNull(block.Element(XName.Get("lines", Ns)).Element(XName.Get("special", Ns)));

        var loaded = (Order)TISerialize.Load(typeof(Order), document.Root, Ns);

        AssertSameOrder(order, loaded);
        Assert.Equal(new[] { 4, 5 }, loaded.Tags);
    }

    [Fact]
    public void NullInARelationArrayIsLeftOutInBothFormats()
    {
        Order order = NewOrder();
        order.Lines = new Line[] { new Line { Item = "bolt" }, null };

        // The null entry is dropped on save in both forms, so one line comes back instead of two.
        Assert.Equal(new[] { "bolt" }, ((Order)TISerialize.Load(typeof(Order), TISerialize.Save(order))).Lines.Select(l => l.Item));
        Assert.Equal(new[] { "bolt" }, ((Order)TISerialize.Load(typeof(Order), TISerialize.Save(order, Ns).Root, Ns)).Lines.Select(l => l.Item));
    }

    [Fact]
    public void WriteDefaultsWritesANullArrayFieldAsNull()
    {
        // Turns on writing of default values, so a null array field appears with null set to true.
        // The flag is reset afterwards for the other tests.
        TISerialize.WriteDefaults = true;
        try
        {
            XElement block = TISerialize.Save(new Order { Name = "n" }, Ns).Root.Element(XName.Get("order", Ns));
            Assert.Equal("true", block.Element(XName.Get("tags", Ns)).Attribute("null").Value);
        }
        finally
        {
            TISerialize.WriteDefaults = false;
        }
    }

    [Fact]
    public void PlainXmlArrayUsesThePluralName()
    {
        XDocument document = TISerialize.Save(new[] { new Line { Item = "a" }, new Line { Item = "b" } }, Ns);

        // An array root takes the block's Plural name, lines, rather than line.
        Assert.Equal(XName.Get("lines", Ns), document.Root.Name);
        var lines = (Line[])TISerialize.Load(typeof(Line[]), document.Root, Ns);
        Assert.Equal(new[] { "a", "b" }, lines.Select(l => l.Item));
    }

    [Fact]
    public void PlainXmlLoadsIntoAnExistingObjectFromAReader()
    {
        var order = new Order { Name = "before" };

        // The plain form also loads from an XmlReader over the XDocument into an existing object.
        TISerialize.Load(order, TISerialize.Save(NewOrder(), Ns).CreateReader(), Ns);

        AssertSameOrder(NewOrder(), order);
    }
}
