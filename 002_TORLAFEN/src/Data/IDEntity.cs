namespace TORLAFEN.Data
{
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// Base of every record the server keys by an integer ID. It derives from ObjectBase, so the
	/// records of the older protocol (BaseID) share this one ID field.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class IDEntity : ObjectBase
	{
		[Tag(1)]
		public int ID;
	}

	/// <summary>
	/// A record with an ID and a display name.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class NamedEntity : IDEntity, INameKey
	{
		[Tag(2)]
		public string Name;

		string INameKey.Key { get { return Name; } }
	}

	/// <summary>
	/// A record with an ID that is looked up by a string key of its own choosing (the subclass
	/// declares the name field and overrides Key).
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class NamedEntityEx : IDEntity, INameKey
	{
		public abstract string Key { get; }
	}

	/// <summary>
	/// A record with an ID that belongs to a parent record with an integer key.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class IDChildEntity : IDEntity, IParentIDKey
	{
		public abstract int ParentKey { get; }

		int IParentIDKey.Key { get { return ParentKey; } }
	}

	/// <summary>
	/// A record with an ID that belongs to a parent record with a string key.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class NameChildEntity : IDEntity
	{
		public abstract string ParentKey { get; }
	}
}
