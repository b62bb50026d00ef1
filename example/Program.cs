/*
 * Saves a Contact to an XML document with TISerialize, prints the XML, loads a Contact back from
 * that document and prints its fields. It then compresses a string with TIZip, prints it, and
 * prints what DecompressString gives back from it.
 */
using System;
using EVTARIX.Common;

[TISerializeDocument("contacts")]
[TISerializeBlock("contact")]
public class Contact
{
    [TISerializeField("name")] public string Name { get; set; }
    [TISerializeField("age")] public int Age { get; set; }
    [TISerializeField("notes", ContentType = "zip")] public string Notes { get; set; }
}

public static class Program
{
    public static void Main()
    {
        var contact = new Contact { Name = "Ada", Age = 36, Notes = "Wrote the first program." };

        var document = TISerialize.Save(contact);
        Console.WriteLine(document.OuterXml);

        // Load is given the target type and its result is cast back to Contact so the fields can
        // be read.
        var loaded = (Contact)TISerialize.Load(typeof(Contact), document);
        Console.WriteLine("Loaded: {0}, {1}, {2}", loaded.Name, loaded.Age, loaded.Notes);

        string packed = TIZip.CompressString("Hello, EVTARIX");
        Console.WriteLine("Compressed: {0}", packed);
        Console.WriteLine("Decompressed: {0}", TIZip.DecompressString(packed));
    }
}
