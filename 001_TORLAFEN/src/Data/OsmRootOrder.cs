namespace TORLAFEN.Data {
using System.Collections;

	internal class OsmRootOrder : ExtendedData
	{
		public class AlgoParam
		{
			public string Name = string.Empty;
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

		public string AlgoName = string.Empty;
		public ArrayList AlgoParams = new ArrayList();
		
		public OsmRootOrder( string algoName )
		{
			AlgoName = algoName;
		}
		
		public OsmRootOrder()
		{
		}

		public void AddParam( string name, string value )
		{
			AlgoParams.Add( new AlgoParam( name, value ) );
		}
		
		 /// <summary>
		 /// Each parameter is copied into a new AlgoParam, so the clone shares none with the
		 /// original. The foreach cast throws if AlgoParams holds any other type.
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
