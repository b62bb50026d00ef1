using System;
using System.Globalization;

namespace EVTARIX.Common
{
	/// <summary>
	/// Converts objects and object names from different database providers.
	/// </summary>
	public static class TIConvert
	{
		#region Private Members

		/// <summary>
		/// System.String type, from .NET Framework.
		/// </summary>
		static private Type sobjStringType = typeof (String);

		/// <summary>
		/// System.Int32 type, from .NET Framework.
		/// </summary>
		static private Type sobjIntegerType = typeof (System.Int32);

		/// <summary>
		/// System.Double type, from .NET Framework.
		/// </summary>
		static private Type sobjDoubleType = typeof (double);

		/// <summary>
		/// System.DateTime type, from .NET Framework.
		/// </summary>
		static private Type sobjDateTimeType = typeof (DateTime);

		/// <summary>
		/// System.Boolean type, from .NET Framework.
		/// </summary>
		static private Type sobjBooleanType = typeof (bool);

		/// <summary>
		/// System.Object type, from .NET Framework.
		/// </summary>
		static private Type sobjObjectType = typeof (object);

		#endregion Private Members

		#region Public Methods


		/// <summary>
		/// Converts databound values to SQL strings. This is particularly useful in object
		/// persistence. All string values are properly quoted, and single quotes are
		/// doubled.
		/// </summary>
		/// <param name="value">The bound value.</param>
		/// <returns>The resolved SQL literal expression value.</returns>
		static public string ToSqlString(object value)
		{
			string result = "null";
			if (value != null)
			{
				string typename = value.GetType().ToString();
				// Matched by full type name. Types not listed, such as Single, Int16 or Guid, fall
				// to the default case and give SQL null.
				switch (typename)
				{
					case "System.Boolean":
						// Booleans are written as 1 and 0, matching the bit column type from
						// ToSqlType.
						result = (((bool) value) ? "1" : "0");
						break;

					case "System.Int32":
					case "System.Int64":
					case "System.Decimal":
					case "System.Double":
						result = Convert.ToString(value, CultureInfo.InvariantCulture);
						break;

					case "System.DateTime":
					{
						DateTime dvalue = (DateTime) value;
						// Written as 'yyyy-MM-dd HH:mm:ss.fff' with invariant digits, so the
						// literal does not depend on the current culture.
						result = "'"
							+ LeadingZeroNumber(dvalue.Year, 1000) + "-"
							+ LeadingZeroNumber(dvalue.Month, 10) + "-"
							+ LeadingZeroNumber(dvalue.Day, 10) + " "
							+ LeadingZeroNumber(dvalue.Hour, 10) + ":"
							+ LeadingZeroNumber(dvalue.Minute, 10) + ":"
							+ LeadingZeroNumber(dvalue.Second, 10) + "."
							+ LeadingZeroNumber(dvalue.Millisecond, 100)
							+ "'";
					}
					break;

					case "System.String":
						// Doubling keeps embedded quotes inside the literal: it's becomes 'it''s'.
						result = "'" + ((string) value).Replace("'", "''") + "'";
						break;

					default:

						// Anything else is an error.
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Converts string values from the login database to SQL compatible values.
		/// </summary>
		/// <param name="value">The value in string format.</param>
		/// <param name="dotNetType">The data type as .NET type.</param>
		/// <returns>A correct SQL value.</returns>
		static public string ToSqlString(string value, string dotNetType)
		{
			string result = "null";
			if (value != null)
			{
				switch (dotNetType)
				{
					case "System.Boolean":
						// Any value other than "true", in any case, becomes 0.
						result = (string.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0) ? "1" : "0";
						break;

					case "System.Int32":
					case "System.Int64":
					case "System.Decimal":
					case "System.Double":
					{
						double number;
						// The text is only checked as an invariant number and is then emitted
						// verbatim, so "1.5" stays "1.5". Text that fails the check becomes null.
						if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
							result = value;
					}
					break;

					case "System.DateTime":
						// Date text is quoted as given, with single quotes doubled, and is not
						// parsed.
						result = "'" + value.Replace("'", "''") + "'";
						break;

					case "System.String":
						result = "'" + value.Replace("'", "''") + "'";
						break;

					default:

						// Anything else is an error.
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Converts databound values to <see cref="string"/> values.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <returns>The converted internal value.</returns>
		static public string ToInternalString(object value)
		{
			string result = null;
			if (value != null)
			{
				string typename = value.GetType().ToString();
				switch (typename)
				{
					case "System.Boolean":
						result = (((bool) value) ? "true" : "false");
						break;

					case "System.Int32":
						result = ((int) value).ToString(CultureInfo.InvariantCulture);
						break;

					case "System.Int64":
						result = ((long) value).ToString(CultureInfo.InvariantCulture);
						break;

					case "System.Decimal":
						result = ((decimal) value).ToString(CultureInfo.InvariantCulture);
						break;

					case "System.Double":
						result = ((double) value).ToString(CultureInfo.InvariantCulture);
						break;

					case "System.DateTime":
					{
						DateTime dvalue = (DateTime) value;
						// The internal form separates date and time with 'T'. The string overload
						// of ToInternalString uses a space instead.
						result = LeadingZeroNumber(dvalue.Year, 1000) + "-" +
							LeadingZeroNumber(dvalue.Month, 10) + "-" +
							LeadingZeroNumber(dvalue.Day, 10) + "T" +
							LeadingZeroNumber(dvalue.Hour, 10) + ":" +
							LeadingZeroNumber(dvalue.Minute, 10) + ":" +
							LeadingZeroNumber(dvalue.Second, 10) + "." +
							LeadingZeroNumber(dvalue.Millisecond, 100);
					}
					break;

					case "System.String":
						result = (string) value;
						break;

					default:

						// Anything else is an error.
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Converts string values from extrenal data to internal values.
		/// </summary>
		/// <param name="value">The external value to convert.</param>
		/// <param name="type">The associated type for conversion.</param>
		/// <returns>A valid internal value, or <see langword="null"/>.</returns>
		static public string ToInternalString(string value, Type type)
		{
			return (type != null) ? ToInternalString(value, type.ToString()) : null;
		}

		/// <summary>
		/// Converts string values from extrenal data to internal values.
		/// </summary>
		/// <param name="value">The external value to convert.</param>
		/// <param name="dotNetType">The associated type for conversion.</param>
		/// <returns>A valid internal value, or <see langword="null"/>.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Large switch statement")]
		static public string ToInternalString(string value, string dotNetType)
		{
			string result = null;
			// Null and empty input give null. The exception is System.String, which passes the
			// input through as it is.
			if (!string.IsNullOrEmpty(value))
			{
				switch (dotNetType)
				{
					case "System.Boolean":
					{
						bool boolean;
						if (bool.TryParse(value, out boolean))
							result = boolean ? "true" : "false";
					}
					break;

					case "System.Int32":
					{
						int integer;
						// Input is parsed with the current culture but always written invariantly.
						if (int.TryParse(value, out integer))
							result = integer.ToString(CultureInfo.InvariantCulture);
					}
					break;

					case "System.Int64":
					{
						long lng;
						if (long.TryParse(value, out lng))
							result = lng.ToString(CultureInfo.InvariantCulture);
					}
					break;

					case "System.Decimal":
					{
						decimal dec;
						if (decimal.TryParse(value, out dec))
							result = dec.ToString(CultureInfo.InvariantCulture);
					}
					break;

					case "System.Double":
					{
						double dbl;
						if (double.TryParse(value, out dbl))
							result = dbl.ToString(CultureInfo.InvariantCulture);
					}
					break;

					case "System.DateTime":
					{
						DateTime datetime;
						// Uses a space between date and time, unlike the 'T' in the object
						// overload.
						if (DateTime.TryParse(value, out datetime))
							result = LeadingZeroNumber(datetime.Year, 1000) + "-" +
							LeadingZeroNumber(datetime.Month, 10) + "-" +
							LeadingZeroNumber(datetime.Day, 10) + " " +
							LeadingZeroNumber(datetime.Hour, 10) + ":" +
							LeadingZeroNumber(datetime.Minute, 10) + ":" +
							LeadingZeroNumber(datetime.Second, 10) + "." +
							LeadingZeroNumber(datetime.Millisecond, 100);
					}
					break;

					case "System.String":
						result = value;
						break;

					default:

						// Anything else is an error.
						break;
				}
			}
			else if (string.Compare(dotNetType, "System.String", StringComparison.Ordinal) == 0)
				result = value;

			return result;
		}

		/// <summary>
		/// Converts string values from extrenal data to internal values.
		/// </summary>
		/// <param name="value">The external value to convert.</param>
		/// <param name="type">The associated type for conversion.</param>
		/// <returns>A valid internal value, or <see langword="null"/>.</returns>
		static public object ToObject(string value, Type type)
		{
			return (type != null) ? ToObject(value, type.ToString()) : null;
		}

		/// <summary>
		/// Converts string values from extrenal data to internal values.
		/// </summary>
		/// <param name="value">The external value to convert.</param>
		/// <param name="dotNetType">The associated type for conversion.</param>
		/// <returns>A valid internal value, or <see langword="null"/>.</returns>
		static public object ToObject(string value, string dotNetType)
		{
			object result = null;
			// Same empty-input rule as ToInternalString: null unless the type is System.String.
			if (!string.IsNullOrEmpty(value))
			{
				switch (dotNetType)
				{
					case "System.Boolean":
					{
						bool boolean;
						if (bool.TryParse(value, out boolean))
							result = boolean;
					}
					break;

					case "System.Int32":
					{
						int integer;
						if (int.TryParse(value, out integer))
							result = integer;
					}
					break;

					case "System.Int64":
					{
						long lng;
						if (long.TryParse(value, out lng))
							result = lng;
					}
					break;

					case "System.Decimal":
					{
						decimal dec;
						if (decimal.TryParse(value, out dec))
							result = dec;
					}
					break;

					case "System.Double":
					{
						double dbl;
						if (double.TryParse(value, out dbl))
							result = dbl;
					}
					break;

					case "System.DateTime":
					{
						DateTime datetime;
						if (DateTime.TryParse(value, out datetime))
							result = datetime;
					}
					break;

					case "System.String":
						result = value;
						break;

					default:

						// Anything else is an error.
						break;
				}
			}
			else if (string.Compare(dotNetType, "System.String", StringComparison.Ordinal) == 0)
				result = value;

			return result;
		}

		/// <summary>
		/// Converts string values from extrenal data to internal string or object values.
		/// </summary>
		/// <param name="value">The external value to convert.</param>
		/// <param name="type">The associated type for conversion.</param>
		/// <param name="isInternal">If converting internal value, or not.</param>
		/// <returns>A valid internal value, or <see langword="null"/>.</returns>
		static public object ToObject(string value, object type, bool isInternal)
		{
			return (type != null) ? ToObject(value, type.ToString(), isInternal) : null;
		}

		/// <summary>
		/// Converts string values from extrenal data to internal string or object values.
		/// </summary>
		/// <param name="value">The external value to convert.</param>
		/// <param name="type">The associated type for conversion.</param>
		/// <param name="isInternal">If converting internal value, or not.</param>
		/// <returns>A valid internal value, or <see langword="null"/>.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Large switch statement")]
		static public object ToObject(string value, string type, bool isInternal)
		{
			if (isInternal)
			{
				object internalValue = null;
				// Only null gives null. An empty string still goes through the switch and yields
				// "" for String.
				if (value != null)
				{
					switch (type)
					{
						case "System.Boolean":
							// A Boolean never fails here. Any text other than "true", in any case,
							// gives false, and so does the empty string.
							internalValue = string.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0;
							break;

						case "System.Int32":
						{
							int integer;
							// Parsed with the current culture and with no change to the text.
							if (int.TryParse(value, out integer))
								internalValue = integer;
						}
						break;

						case "System.Int64":
						{
							long lng;
							if (long.TryParse(value, out lng))
								internalValue = lng;
						}
						break;

						case "System.Decimal":
						{
							decimal dec;
							// Internal text uses '.' for decimals, so it is changed to the current
							// culture's mark before the culture-dependent parse.
							if (decimal.TryParse(ToLocalizedDoubleString(value), out dec))
								internalValue = dec;
						}
						break;

						case "System.Double":
						{
							double dbl;
							if (double.TryParse(ToLocalizedDoubleString(value), out dbl))
								internalValue = dbl;
						}
						break;

						case "System.DateTime":
						{
							DateTime dt;
							if (DateTime.TryParse(value, out dt))
								internalValue = dt;
						}
						break;

						case "System.String":
							internalValue = value;
							break;

						default:

							// Anything else is an error.
							break;
					}
				}

				return internalValue;
			}
			else
				return ToObject(value, type);
		}

		/// <summary>
		/// Convert a EVTARIX object name to its encapsulated form form.
		/// </summary>
		/// <param name="name">The name to convert.</param>
		/// <returns>The formatted name.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "En")]
		static public string EnBlock(string name)
		{
			// A null or empty name gives an empty string, never "[]".
			if (string.IsNullOrEmpty(name)) return string.Empty;

			// Block all identifiers that are separated by the '.' character.
			string[] names = name.Split(new char[] { '.' });
			// The index starts at -1 so that the pre-increment writes each bracketed item back
			// into its own slot. "dbo.Customer" gives "[dbo].[Customer]" and "a..b" gives
			// "[a].[].[b]".
			int i = -1;
			foreach (string item in names)
				names[++i] = '[' + item + ']';
			return string.Join(".", names);
		}

		/// <summary>
		/// Converts internal XML names to namespace-compliant versions.
		/// </summary>
		/// <param name="name">The internal string value to convert.</param>
		/// <returns>A namespace-compliant string.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "NameSpace")]
		static public string ToNameSpace(string name)
		{
			// Casing is normalized before encoding: "order line" becomes "Order line" and then
			// "Order_wline".
			return NameSpaceEncode(FirstUpperCase(name));
		}

		/// <summary>
		/// Converts a string value to uppercase format beginning with a lowercase format.
		/// </summary>
		/// <param name="name">The string value to convert.</param>
		/// <returns>The reformatted lowercase and uppercase string.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "UpperCase")]
		static public string FirstUpperCase(string name)
		{
			if (!string.IsNullOrEmpty(name))
				name = name.Substring(0, 1).ToUpperInvariant() + name.Substring(1).ToLowerInvariant();

			return name;
		}

		/// <summary>
		/// Encodes identifier using our standard notation.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The modified name.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "NameSpace")]
		static public string NameSpaceEncode(string name)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			// Check for numeric first
			if (string.IsNullOrEmpty(name) || ('0' <= name[0] && name[0] <= '9'))
			{
				result.Append("__");
				if (name == null)
					name = string.Empty;
			}

			foreach (char ch in name)
			{
				// Only ASCII letters and digits pass through unchanged. The underscore is escaped
				// too, so every "_" in the output starts an escape.
				if (('a' <= ch && ch <= 'z') || ('A' <= ch && ch <= 'Z') || ('0' <= ch && ch <= '9'))
					result.Append(ch);
				else
				{
					switch (ch)
					{
						case '.':
							result.Append("_p");
							break;

						case '_':
							result.Append("_u");
							break;

						case ' ':
							result.Append("_w");
							break;

						case '\\':
							result.Append("_b");
							break;

						case '/':
							result.Append("_s");
							break;

						default:
							// Any other character becomes "_" plus four uppercase hex digits, so
							// '-' gives "_002D". NameSpaceDecode depends on the uppercase.
							result.Append("_" + string.Format(CultureInfo.InvariantCulture, "{0:X4}", (int) ch));
							break;
					}
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Decodes identifiers encoded using our standard notation.
		/// </summary>
		/// <param name="name">The encoded identifier.</param>
		/// <returns>The decoded name.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "NameSpace")]
		static public string NameSpaceDecode(string name)
		{
			// Null and empty input come back unchanged instead of as an empty string.
			if (string.IsNullOrEmpty(name))
				return name;

			System.Text.StringBuilder result = new System.Text.StringBuilder();
			bool inEncoding = false;
			string hexUniCode = string.Empty;

			foreach (char ch in name)
			{
				if (inEncoding)
				{
					inEncoding = false;
					switch (ch)
					{
						// A second underscore is the prefix NameSpaceEncode puts before empty or
						// digit-led names. It adds nothing, so "__1a_pb" decodes to "1a.b".
						case '_':
							break;

						case 'b':
							result.Append('\\');
							break;

						case 'p':
							result.Append('.');
							break;

						case 's':
							result.Append('/');
							break;

						case 'u':
							result.Append('_');
							break;

						case 'w':
							result.Append(' ');
							break;

						default:
							// Lowercase hex is accepted only after the first digit. A first digit
							// 'b' is read above as the backslash escape, so encoding must keep
							// writing uppercase hex.
							if (('0' <= ch && ch <= '9') || ('a' <= ch && ch <= 'f') || ('A' <= ch && ch <= 'F'))

								// Only hex digits allowed.
								hexUniCode += ch.ToString();
							else
								// Just write a 0 in case of encoding error
								hexUniCode += "0";

							// The buffer starts as "0" when the underscore is seen, so four hex
							// digits make five characters: "_002D" builds "0002D" and yields '-'.
							// A non-hex character counts as 0, so the escape still ends after four
							// characters.
							if (hexUniCode.Length == 5)

								// We have enough characters now to create a work character
								result.Append((char) (int.Parse(hexUniCode, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture)));
							else
								// Stay in the binary encoded string
								inEncoding = true;

							break;
					}
				}
				else if (ch == '_')
				{
					// Entering encoding
					inEncoding = true;
					// Reset on every escape so that digits from an earlier escape never carry
					// over.
					hexUniCode = "0";
				}
				else
				{
					// At base level, append ASCII character
					result.Append(ch);
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Converts internal type representations.
		/// </summary>
		/// <param name="internalType">The string value to convert.</param>
		/// <returns>The converted type representation, or <see langword="null"/> if invalid.</returns>
		static public Type ToType(string internalType)
		{
			// Matched case-sensitively on internal names, where "Integer" means Int32. Any other
			// name, including null, gives null.
			switch (internalType)
			{
				case "String":
					return sobjStringType;

				case "Boolean":
					return sobjBooleanType;

				case "DateTime":
					return sobjDateTimeType;

				case "Integer":
					return sobjIntegerType;

				case "Double":
					return sobjDoubleType;

				case "Object":
					return sobjObjectType;
			}

			// It sure isn't the right type if we got through those statements...
			return null;
		}

		/// <summary>
		/// Converts a data type to its .NET XML compatible equivalent type.
		/// </summary>
		/// <param name="type">The value to convert.</param>
		/// <returns>An appropriate .NET XML type, for instance "string".</returns>
		static public string ToXmlType(Type type)
		{
			// Type.ToString gives the full name, such as "System.Int32". A nullable type gives a
			// generic name and so maps to "undefined".
			return (type != null) ? ToXmlType(type.ToString()) : null;
		}

		/// <summary>
		/// Converts a data type to its .NET XML compatible equivalent type.
		/// </summary>
		/// <param name="dotNetType">The value to convert.</param>
		/// <returns>An appropriate .NET XML type, for instance "string".</returns>
		static public string ToXmlType(string dotNetType)
		{
			switch (dotNetType)
			{
				case "System.Boolean":
					return "boolean";

				case "System.Int32":
					return "int";

				case "System.Int64":
					return "long";

				case "System.Decimal":
					return "decimal";

				case "System.Double":
					return "double";

				case "System.DateTime":
					return "dateTime";

				case "System.String":
					return "string";
			}

			// Unknown names give "undefined", while a null Type in the other overload gives null.
			return "undefined";
		}

		/// <summary>
		/// Converts a data type to its .NET SQL compatible equivalent type.
		/// </summary>
		/// <param name="type">The value to convert.</param>
		/// <returns>An appropriate .NET SQL type, for instance "nvarchar".</returns>
		static public string ToSqlType(Type type)
		{
			return (type != null) ? ToSqlType(type.ToString()) : null;
		}

		/// <summary>
		/// Converts a data type to its .NET SQL compatible equivalent type.
		/// </summary>
		/// <param name="dotNetType">The value to convert.</param>
		/// <returns>An appropriate .NET SQL type, for instance "nvarchar".</returns>
		static public string ToSqlType(string dotNetType)
		{
			switch (dotNetType)
			{
				case "System.Boolean":
					return "bit";

				case "System.Int32":
					return "int";

				case "System.Int64":
					return "bigint";

				case "System.Decimal":
					return "decimal";

				case "System.Double":
					return "float";

				case "System.DateTime":
					return "datetime";

				case "System.String":
					return "nvarchar(max)";
			}

			return "undefined";
		}

		/// <summary>
		/// Converts text of for example XML format in order to avoid persing errors.
		/// </summary>
		/// <param name="value">Value to convert.</param>
		/// <returns>A converted value.</returns>
		static public string ToXmlString(string value)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			if (value != null)
			{
				// All five predefined XML entities are replaced, so the result fits in element
				// text and in attribute values with either quote. Null input gives "".
				foreach (char c in value)
				{
					switch (c)
					{
						case '&':
							result.Append("&amp;");
							break;

						case '<':
							result.Append("&lt;");
							break;

						case '>':
							result.Append("&gt;");
							break;

						case '"':
							result.Append("&quot;");
							break;

						case '\'':
							result.Append("&apos;");
							break;

						default:
							result.Append(c);
							break;
					}
				}
			}

			return result.ToString();
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Converts value to localized culture InfoDouble in order to be compatible with the string format.
		/// </summary>
		/// <param name="internalValue">Value to convert.</param>
		/// <returns>Converted value.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Double.ToString")]
		static private string ToLocalizedDoubleString(string internalValue)
		{
			string temp = internalValue;
			// The current culture's decimal mark is read from how it formats 1.2: it is the
			// character between the 1 and the 2.
			char decimalMark = (1.2).ToString()[1];
			// Only a comma mark is handled, so "3.5" becomes "3,5" for the culture-dependent
			// TryParse in ToObject. Any other mark leaves the text as it is.
			if (decimalMark == ',')
			{
				temp = internalValue.Replace('.', decimalMark);
			}
			return temp;
		}

		/// <summary>
		/// Helps formatting integers with leading zero
		/// </summary>
		/// <param name="value">value to format</param>
		/// <param name="bound">bound for how many leading zeros</param>
		/// <returns>string value with leading zeros</returns>
		static private string LeadingZeroNumber(int value, int bound)
		{
			// Adds one zero for each power of ten the value stays below. (5, 1000) gives "0005"
			// and (7, 100) gives "007". Values at or above the bound come back unpadded.
			if (value < bound && bound >= 10)
				return "0" + LeadingZeroNumber(value, bound / 10);
			return value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion Private Methods
	}
}
