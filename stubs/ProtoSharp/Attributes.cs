// Stand-in for the ProtoSharp.Core protobuf library, which no package registry serves: only the
// members TORLAFEN.Data calls. The encoding itself is done by the protobuf-net package (Model.cs).
using System;

namespace ProtoSharp.Core
{
	/// <summary>Field number of a serialized field or property.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class TagAttribute : Attribute
	{
		public TagAttribute(int tag) { Tag = tag; }
		public int Tag { get; private set; }
	}

	/// <summary>A tagged field that is always written, even when it holds its default value.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class MandatoryTagAttribute : TagAttribute
	{
		public MandatoryTagAttribute(int tag) : base(tag) { }
	}

	/// <summary>Number that tells a subclass apart from the other subclasses of its base on the wire.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class SubtypeTagAttribute : Attribute
	{
		public SubtypeTagAttribute(int tag) { Tag = tag; }
		public int Tag { get; private set; }
	}
}
