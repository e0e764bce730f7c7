namespace TORLAFEN.Data 
{
using System.IO;
using ProtoSharp.Core;

	// Have to implement serialization explicitly for the member
	// otherwise win9x doesn't get serialized
	public class OsmChildOrder : ExtendedData, IObjectSerializable
	{
		[Tag(1)]
		public int OsmRootID = 0;
		
		public OsmChildOrder( int osmRootID )
		{
			OsmRootID = osmRootID;
		}
		public OsmChildOrder()
		{
		}

		/// <summary>
		/// Must read exactly what Write writes: a single 32-bit int.
		/// </summary>
		void IObjectSerializable.Read(BinaryReader r)
		{
			OsmRootID = r.ReadInt32();
		}

		void IObjectSerializable.Write(BinaryWriter w)
		{
			w.Write(OsmRootID);
		}
	}
}
