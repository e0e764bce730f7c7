using System;
using System.Xml.Serialization;

namespace TORLAFEN.API.OSM.Info
{
	/// <summary>
	/// Metadata that describes a parameter for an algorithm.
	/// </summary>
	public class AlgoParam
	{
		internal string m_Name;
		internal bool m_Modifiable = false;
		internal DataDomain m_DataDomain;
		internal string m_Description = string.Empty;
		internal bool m_Enabled = true;

		/// <summary>
		/// Creates a non-modifiable parameter definition without custom elements.
		/// </summary>
		public AlgoParam(string name, DataDomain dataDomain, bool enabled, string description)
		  : this(name, false, dataDomain, enabled, description, null)
		{
		}

		/// <summary>
		///  The <see cref="Others"/> is meantfor customizations. Peeps feel free to implement your own Params and Schema
		///  under the assumption that <see cref="System.String"/> parsing of <see cref="DataDomain"/>/<see cref="IAlgoParam"/>
		///  Is consistent.
		/// </summary>
		public AlgoParam(string name, DataDomain dataDomain, bool enabled, string description, params System.Xml.XmlElement[] Others)
			: this(name, false, dataDomain, enabled, description, Others)
		{
		}

		/// <summary>
		/// Creates a parameter definition without custom elements.
		/// </summary>
		public AlgoParam(string name, bool modifiable, DataDomain dataDomain, bool enabled, string description)
		  : this(name, modifiable, dataDomain, enabled, description, null)
		{
		}

		/// <summary>
		/// The default value of the domain is renamed to the name of this parameter.
		/// The <see cref="Others"/> is meantfor customizations. Peeps feel free to implement your own Params and Schema
		/// under the assumption that <see cref="System.String"/> parsing of <see cref="DataDomain"/>/<see cref="IAlgoParam"/>
		/// Is consistent.
		/// </summary>
		public AlgoParam(string name, bool modifiable, DataDomain dataDomain, bool enabled, string description, params System.Xml.XmlElement[] Others)
		{
			if (dataDomain == null)
				throw new ArgumentNullException("dataDomain");
			// The domain is checked before the name, so a call with both arguments invalid reports
			// dataDomain.
			Strings.CheckStringArgNotEmpty(name, "name");

			m_Name = name;
			m_Modifiable = modifiable;
			// The domain is cloned so that the rename below does not change the caller's domain or
			// its default.
			m_DataDomain = dataDomain.Clone();
			// This makes the validation messages, which use Default.Name, show this param's name.
			m_DataDomain.m_Default.Name = name;
			m_Enabled = enabled;
			m_Description = description;
			this.Others = Others;
		}

		/// <summary>
		/// The Name of this param.
		/// </summary>
		public virtual string Name { get { return m_Name; } }

		/// <summary>
		/// Whether or not this parameter can be modified after all Orders have been submitted using this parameter.
		/// </summary>
		public virtual bool Modifiable { get { return m_Modifiable; } }

		/// <summary>
		/// The specification of acceptable values for this parameter.
		/// </summary>
		public virtual DataDomain DataDomain { get { return m_DataDomain; } }

		/// <summary>
		/// The description of this parameter.
		/// </summary>
		public virtual string Description { get { return m_Description; } }

		/// <summary>
		/// Whether or not this parameter is enabled.
		/// </summary>
		public virtual bool Enabled { get { return m_Enabled; } }

		/// <summary>
		/// Receives any XML elements that have no mapped member during XML serialization.
		/// </summary>
		[XmlAnyElement]
		public readonly System.Xml.XmlElement[] Others;

		/// <summary>
		/// Makes a copy of this parameter.
		/// </summary>
		public virtual AlgoParam Clone()
		{
			// Passes through the constructor, which clones the domain again, so the copy shares no
			// domain with the original.
			AlgoParam param = new AlgoParam(Name, Modifiable, DataDomain, Enabled, Description, Others == null ? null : (System.Xml.XmlElement[])Others.Clone());
			return param;
		}
	}
}
