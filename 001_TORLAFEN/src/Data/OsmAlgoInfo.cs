/*
 * Describes an algorithm as a name, a list of parameters and lists of order types and flags, laid
 * out for XmlSerializer with public fields, defaults and parameterless constructors. Clone
 * rebuilds the parameter list through each Param's own Clone, so a copy's parameter objects can be
 * edited without touching the source's.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Tool algorithm description to pass information back to the clients and for storage.
	/// </summary>
	public class OsmAlgoInfo
	{
		public class Param
		{
			/// <summary>
			/// Default init for xml serialization.
			/// </summary>
			public Param()
			{
			}

			/// <summary>
			/// DomainValues is copied into a new array when it is non-null, so later changes to the
			/// caller's array do not show here, though the elements themselves are shared.
			/// </summary>
			public Param(string name, bool modifiable, string units, OsmParamDataType dataType, string defaultValue, object[] domainValues, bool enabled, string description, XmlElement[] Others)
			{
				Name = name;
				Modifiable = modifiable;
				Units = units;
				DataType = dataType;
				DefaultValue = defaultValue;
				DomainValues = domainValues == null ? null : (object[])domainValues.Clone();
				Enabled = enabled;
				Description = description;
				this.Others = Others;
			}


			[XmlAttribute]
			public string Name = string.Empty;

			[XmlAttribute]
			public bool Modifiable = false;

			[XmlAttribute]
#pragma warning disable 169
			public OsmParamDataType DataType;
#pragma warning restore 169
			[XmlAttribute]
			public bool Enabled = true;

			[XmlAttribute]
			public string Description = string.Empty;

			[XmlAttribute]
			public string Units = string.Empty;

			[XmlAttribute]
			public string DefaultValue = string.Empty;

			/// <summary>
			/// On deserialization, XmlSerializer places child elements that match no other member
			/// here.
			/// </summary>
			[XmlAnyElement]
			public XmlElement[] Others = new XmlElement[0];

            public object[] DomainValues = null;

			public Param Clone()
			{
				// This goes through the full constructor, so the copy gets its own DomainValues
				// array.
				return new Param(Name, Modifiable, Units, DataType, DefaultValue, DomainValues, Enabled, Description, Others);
			}
		}

		/// <summary>
		/// Default init for xml serialization.
		/// </summary>
		public OsmAlgoInfo()
		{
		}

		public OsmAlgoInfo(string name)
		{
			Name = name;
		}

		[XmlAttribute]
		public string Name = string.Empty;

		public List<Param> Params = new List<Param>();

		public List<OrderType> OrderTypes = new List<OrderType>();
		public List<OrderFlags> OrderFlags = new List<OrderFlags>();

		[XmlAnyElement]
		public XmlElement[] OtherDetails = new XmlElement[0];

		public void AddParam(Param param)
		{
			// Rejecting null here lets Clone call Clone on every parameter added through this
			// method.
			if (param == null) throw new ArgumentNullException("param");

			Params.Add(param);
		}

		public OsmAlgoInfo Clone()
		{
			OsmAlgoInfo algo = new OsmAlgoInfo(Name);
			foreach (Param param in Params)
			{
				algo.AddParam(param.Clone());
			}

			// The copy gets new lists that hold the same items as the source's lists.
			algo.OrderTypes.AddRange(OrderTypes);
			algo.OrderFlags.AddRange(OrderFlags);

			return algo;
		}
	}
}
