using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace EVTARIX.Common
{
  /// <summary>
  /// Writes EVTARIX xml blocks, as TISerialize reads them back
  /// </summary>
  internal sealed class BlockWriter
  {
    /// <summary>
    /// Every Start method opens one element and every End method closes whichever element is open
    /// at that moment, so callers must nest their calls in matching pairs.
    /// </summary>
    private readonly XmlWriter mobjWriter;

    /// <summary>
    /// Creates a block writer on an xml writer
    /// </summary>
    /// <param name="writer">The xml writer</param>
    public BlockWriter(XmlWriter writer)
    {
      mobjWriter = writer;
    }

    /// <summary>
    /// Starts the document, with its content namespace when given
    /// </summary>
    /// <param name="documentId">The content namespace of the document</param>
    public void Begin(string documentId)
    {
      // The root is written as prefix:xml in the blocks namespace, which is the element SearchRoot
      // looks for when reading.
      mobjWriter.WriteStartElement(TIBlockNames.Prefix, TIBlockNames.Xml, TIBlockNames.BlocksNS);
      // An empty document id writes no content namespace attribute at all, rather than an empty
      // one.
      if (!string.IsNullOrEmpty(documentId))
        mobjWriter.WriteAttributeString(TIBlockNames.ContentNamespace, documentId);
    }

    /// <summary>
    /// Ends the document
    /// </summary>
    public void End()
    {
      mobjWriter.WriteEndElement();
    }

    /// <summary>
    /// Starts a list of blocks
    /// </summary>
    public void StartBlocks()
    {
      mobjWriter.WriteStartElement(TIBlockNames.Prefix, TIBlockNames.Blocks, TIBlockNames.BlocksNS);
    }

    /// <summary>
    /// Ends a list of blocks
    /// </summary>
    public void EndBlocks()
    {
      mobjWriter.WriteEndElement();
    }

    /// <summary>
    /// Starts a block, with its relation when given
    /// </summary>
    /// <param name="id">The block id</param>
    /// <param name="relation">The relation id</param>
    public void StartBlock(string id, string relation)
    {
      mobjWriter.WriteStartElement(TIBlockNames.Prefix, TIBlockNames.Block, TIBlockNames.BlocksNS);
      // The id is always written. The loader matches it against the block id, or uses it to pick a
      // subclass.
      mobjWriter.WriteAttributeString(TIBlockNames.Id, id);
      // When the relation is omitted, the loader rebuilds it as "parentId-childId".
      if (!string.IsNullOrEmpty(relation))
        mobjWriter.WriteAttributeString(TIBlockNames.Relation, relation);
    }

    /// <summary>
    /// Ends a block
    /// </summary>
    public void EndBlock()
    {
      mobjWriter.WriteEndElement();
    }

    /// <summary>
    /// Starts the members of a block
    /// </summary>
    public void StartMembers()
    {
      mobjWriter.WriteStartElement(TIBlockNames.Prefix, TIBlockNames.Members, TIBlockNames.BlocksNS);
    }

    /// <summary>
    /// Ends the members of a block
    /// </summary>
    public void EndMembers()
    {
      mobjWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes a member as text
    /// </summary>
    /// <param name="id">The field id</param>
    /// <param name="value">The value</param>
    /// <param name="isNull">True when the value is null</param>
    public void WriteMember(string id, string value, bool isNull)
    {
      WriteMember(id, value, isNull, null);
    }

    /// <summary>
    /// Writes a member encoded by its content type
    /// </summary>
    /// <param name="id">The field id</param>
    /// <param name="value">The value</param>
    /// <param name="isNull">True when the value is null</param>
    /// <param name="contentType">The content type: zip, base64, xml or none</param>
    [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
    public void WriteMember(string id, string value, bool isNull, string contentType)
    {
      mobjWriter.WriteStartElement(TIBlockNames.Prefix, TIBlockNames.Member, TIBlockNames.BlocksNS);
      mobjWriter.WriteAttributeString(TIBlockNames.Id, id);
      // A null member carries only the null attribute and no text, so the loader reads it as null
      // rather than as an empty string.
      if (isNull)
        mobjWriter.WriteAttributeString(TIBlockNames.Null, TIBlockNames.True);
      else
        TISerialize.SaveValue(value, contentType == null ? null : contentType.ToLowerInvariant(), mobjWriter);
      mobjWriter.WriteEndElement();
    }
  }
}
