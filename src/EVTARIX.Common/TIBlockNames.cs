/*
 * Holds the name strings for EVTARIX block XML as constants, so every piece of code that reads or
 * writes blocks spells them the same way.
 */
namespace EVTARIX.Common
{
  /// <summary>
  /// EVTARIX xml blocks names
  /// </summary>
  public static class TIBlockNames
  {
    #region Xml

    /// <summary>
    /// Being const, these values are copied into the calling assemblies when they compile, so
    /// changing one here needs those assemblies rebuilt.
    /// </summary>
    public const string XmlNS = "xmlns";
    public const string Xml = "xml";

    #endregion Xml

    #region Names

    public const string BlocksNS = "http://www.vendor.example/data/blocks";
    public const string Blocks = "blocks";
    public const string Block = "block";
    public const string Members = "members";
    public const string Member = "member";
    public const string Id = "id";
    public const string Relation = "relation";
    public const string Prefix = "ti";
    public const string ContentNamespace = "contentnamespace";
    public const string ContentType = "contenttype";
    public const string Null = "null";
    public const string True = "true";
    public const string False = "false";
    public const string Zip = "zip";
    public const string Base64 = "base64";

    #endregion Names
  }
}
