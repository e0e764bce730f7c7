/*
 * Describes a root order by algorithm name plus an ordered list of name/value parameters; Tag
 * attributes number the fields for ProtoSharp serialization, and Clone rebuilds the list through
 * AddParam.
 */
namespace TORLAFEN.Data {
using System.Collections.Generic;
using ProtoSharp.Core;

	public class OsmRootOrder : ExtendedData
	{
		public class AlgoParam
		{
			[Tag(1)]
			public string Name = string.Empty;
			[Tag(2)]
			public string Value = string.Empty;

			public AlgoParam( string name, string value )
			{
				Name = name;
				Value = value;
			}

			public AlgoParam()
			{
			}
		};

		[Tag(1)]
		public string AlgoName = string.Empty;
		[Tag(2)]
		public List<AlgoParam> AlgoParams = new List<AlgoParam>();
		
		public OsmRootOrder( string algoName )
		{
			AlgoName = algoName;
		}
		
		public OsmRootOrder()
		{
		}

		/// <summary>
		/// Appends without checking for an existing name, so duplicate names are kept in insertion
		/// order.
		/// </summary>
		public void AddParam( string name, string value )
		{
			AlgoParams.Add( new AlgoParam( name, value ) );
		}
		
		 /// <summary>
		 /// Each parameter is copied into a new AlgoParam, so the clone shares none with the
		 /// original.
		 /// </summary>
		 public override ExtendedData Clone()
		{
			OsmRootOrder cln = new OsmRootOrder( AlgoName );
			foreach( AlgoParam x in AlgoParams )
			{
				cln.AddParam( x.Name, x.Value );
			}
			return cln;
		}
	}
}
