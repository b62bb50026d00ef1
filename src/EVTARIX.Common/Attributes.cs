/*
 * Declares the attribute types that mark classes and properties for serialization, each carrying
 * the identifier string handed to its constructor. The base class holds that identifier; the
 * document and block variants mark classes, and the field and relation variants mark properties.
 * The field variant also stores an optional typed default value, and the relation variant stores a
 * mode that decides whether an empty block is written.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EVTARIX.Common {
	/// <summary>
	/// Base attribute for the serialization markers; it is not sealed, and the four subclasses
	/// below derive from it.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes")]
	[SuppressMessage("Microsoft.Design", "CA1018:MarkAttributesWithAttributeUsage")]
	public class TISerializeAttribute : Attribute {
		/// <summary>
		/// Set once in the constructor and exposed read-only through Id.
		/// </summary>
		private string mstrId;

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeAttribute(string Id) {
			mstrId=Id;
		}

		public string Id {
			get { return(mstrId); }
		}
	}

	/// <summary>
	/// Marks a class and passes its ContentNameSpace argument through as the base Id, so Id returns
	/// the namespace string.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments")]
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TISerializeDocumentAttribute : TISerializeAttribute {
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "NameSpace")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Content")]
		public TISerializeDocumentAttribute(string ContentNameSpace) : base(ContentNameSpace) {
		}
	}

	/// <summary>
	/// Marks a class as a block; Plural is an optional second name that can be set in the attribute
	/// usage.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TISerializeBlockAttribute : TISerializeAttribute {
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeBlockAttribute(string Id) : base(Id) {
		}

		public string Plural {
			get;
			set;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class TISerializeFieldAttribute : TISerializeAttribute {
		/// <summary>
		/// Holds whichever default the constructor or DateTimeDefault supplied: an int, string,
		/// bool or double, or a DateTime-typed result, and stays null when none was given.
		/// </summary>
		private IComparable mobjDefault;

		public string ContentType {
			get;
			set;
		}

		/// <summary>
		/// Lets a DateTime default be given as a string in attribute syntax, where DateTime
		/// constants cannot be written directly.
		/// </summary>
		public string DateTimeDefault {
			get {
				// The getter returns null whenever the stored default is not a DateTime, so a
				// field built with an int default reads null here.
				if (mobjDefault is DateTime)
					return(TIConvert.ToInternalString(mobjDefault));
				else
					return(null);
			}
			set {
				// The converted value is kept only if it implements IComparable; otherwise the
				// 'as' cast leaves the default null.
				mobjDefault=TIConvert.ToObject(value, typeof(DateTime), true) as IComparable;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeFieldAttribute(string Id) : base(Id) {
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Default")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeFieldAttribute(string Id, int Default) : base(Id) {
			mobjDefault=Default;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Default")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeFieldAttribute(string Id, string Default) : base(Id) {
			mobjDefault=Default;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Default")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeFieldAttribute(string Id, bool Default) : base(Id) {
			mobjDefault=Default;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Default")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeFieldAttribute(string Id, double Default) : base(Id) {
			mobjDefault=Default;
		}

		/// <summary>
		/// Exposes the stored default as IComparable.
		/// </summary>
		public IComparable Default {
			get { return(mobjDefault); }
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class TISerializeRelationAttribute : TISerializeAttribute {
		/// <summary>
		/// Starts as Default, which WriteEmptyBlock treats as deferring to the caller's value.
		/// </summary>
		private WriteEmptyBlockMode menuWriteEmptyBlockMode=WriteEmptyBlockMode.Default;

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeRelationAttribute(string Id) : base(Id) {
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Write")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Id")]
		public TISerializeRelationAttribute(string Id, WriteEmptyBlockMode WriteEmptyBlockMode) : base(Id) {
			menuWriteEmptyBlockMode=WriteEmptyBlockMode;
		}

		public WriteEmptyBlockMode WriteEmptyBlockMode {
			get { return(menuWriteEmptyBlockMode); }
		}

		/// <summary>
		/// Resolves the mode against a caller-supplied fallback, so a Skip or Write mode overrides
		/// whatever the caller would otherwise do.
		/// </summary>
		public bool WriteEmptyBlock(bool defaultValue) {
			switch (menuWriteEmptyBlockMode) {
				case WriteEmptyBlockMode.Skip:
					return(false);
				case WriteEmptyBlockMode.Write:
					return(true);
			}
			// Reached for any mode other than Skip or Write, including the initial Default.
			return(defaultValue);
		}
	}
}
