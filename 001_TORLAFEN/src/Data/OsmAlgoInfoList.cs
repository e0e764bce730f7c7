/*
 * Holds algorithm descriptions and moves the whole list to and from an XML string with
 * XmlSerializer, while Clone copies each entry through OsmAlgoInfo.Clone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace TORLAFEN.Data
{
	public class OsmAlgoInfoList
	{
		public OsmAlgoInfoList()
		{
		}

		public void AddAlgo(OsmAlgoInfo algo)
		{
			if (algo == null) throw new ArgumentNullException("algo");
			List.Add(algo);
		}

		public List<OsmAlgoInfo> List = new List<OsmAlgoInfo>();

		public string SerializeToXml()
		{
			using (StringWriter writer = new StringWriter())
			{
				XmlSerializer ser = new XmlSerializer(typeof(OsmAlgoInfoList));
				ser.Serialize(writer, this);
				return writer.ToString();
			}
		}

		public void DeserializeFromXml(string xmlString)
		{
			// Clearing first means a null or empty string leaves the list empty instead of keeping
			// the old entries.
			List.Clear();
			if (string.IsNullOrEmpty(xmlString)) return;

			using (StringReader reader = new StringReader(xmlString))
			{
				XmlSerializer ser = new XmlSerializer(typeof(OsmAlgoInfoList));
				// The serializer builds a separate instance, and its entries are then appended to
				// this list.
				OsmAlgoInfoList algos = (OsmAlgoInfoList)ser.Deserialize(reader);

				List.AddRange(algos.List);
			}
		}

		public OsmAlgoInfoList Clone()
		{
			OsmAlgoInfoList algos = new OsmAlgoInfoList();
			foreach (OsmAlgoInfo algo in List)
			{
				algos.AddAlgo(algo.Clone());
			}
			return algos;
		}
	}
}
