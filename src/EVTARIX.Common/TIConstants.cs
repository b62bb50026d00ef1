using System;

namespace EVTARIX.Common
{
  /// <summary>
  /// EVTARIX Constants
  /// </summary>
  public static class TIConstants
  {
    /// <summary>
    /// Content Namespace
    /// value: System.String
    /// </summary>
    public const string DotNetStringType = "System.String";

    /// <summary>
    /// Content Namespace
    /// value: System.Boolean
    /// </summary>
    public const string DotNetBooleanType = "System.Boolean";

    /// <summary>
    /// Content Namespace
    /// value: System.DateTime
    /// </summary>
    public const string DotNetDateTimeType = "System.DateTime";

    /// <summary>
    /// Content Namespace
    /// value: System.Int32
    /// </summary>
    public const string DotNetIntegerType = "System.Int32";

    /// <summary>
    /// Content Namespace
    /// value: System.Int64
    /// </summary>
    public const string DotNetLongType = "System.Int64";

    /// <summary>
    /// Content Namespace
    /// value: System.Double
    /// </summary>
    public const string DotNetDoubleType = "System.Double";

    /// <summary>
    /// Content Namespace
    /// value: System.Decimal
    /// </summary>
    public const string DotNetDecimalType = "System.Decimal";

    /// <summary>
    /// Content Namespace
    /// value: System.Object
    /// </summary>
    public const string DotNetObjectType = "System.Object";

    /// <summary>
    /// Content Type
    /// value: String
    /// </summary>
    public const string StringType = "String";

    /// <summary>
    /// Content Type
    /// value: Boolean
    /// </summary>
    public const string BooleanType = "Boolean";

    /// <summary>
    /// Content Type
    /// value: DateTime
    /// </summary>
    public const string DateTimeType = "DateTime";

    /// <summary>
    /// Content Type
    /// value: Integer
    /// </summary>
    public const string IntegerType = "Integer";

    /// <summary>
    /// Content Type
    /// value: Double
    /// </summary>
    public const string DoubleType = "Double";

    /// <summary>
    /// Content Type
    /// value: Object
    /// </summary>
    public const string ObjectType = "Object";

    /// <summary>
    /// These match TIBlockNames.True and TIBlockNames.False, but each assembly compiles in its own
    /// copy of the value.
    /// </summary>
    public const string True = "true";
    public const string False = "false";
  }
}
