using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Record for server strategy configuration parameter declaration.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ServerStrategyParamInfo
	{
		/// <summary>
		/// Parameter name.
		/// </summary>
		[Tag(11)]
		public string Name;

		/// <summary>
		/// Parameter data type.
		/// </summary>
		[Tag(12)]
		public ServerStrategyParamType Type;

		/// <summary>
		/// Parameter default value.
		/// </summary>
		[Tag(13)]
		public string DefaultValue;

		/// <summary>
		/// Parameter description.
		/// </summary>
		[Tag(14)]
		public string Description;

		/// <summary>
		/// Parameter GUI category.
		/// </summary>
		[Tag(15)]
		public string Category;

		/// <summary>
		/// Parameter optional flag.
		/// </summary>
		[Tag(16)]
		public bool Optional;

		/// <summary>
		/// Sub-parameters (if parameter type is ServerStrategyParamType.Container).
		/// </summary>
		[Tag(17)]
		public List<ServerStrategyParamInfo> Children;

		/// <summary>
		/// Domain values of the parameter.
		/// </summary>
		[Tag(18)]
		public List<string> DomainValues;
		/// <summary>
		/// Produces a line such as "Mode? : Enum = Fast, { 'Fast' 'Slow' }, 'Main', 'NULL'"; the
		/// "?" marks an optional parameter.
		/// </summary>
		public override string ToString()
		{
			string values = "{ ";
			if (DomainValues != null)
				foreach (string v in DomainValues)
				{
					values += "'" + v + "' ";
				}
			values += "}";
			return $"{Name ?? "NULL"}{(Optional ? "?" : "")} : {Type} = {DefaultValue ?? "NULL"}, {values}, '{Category ?? "NULL"}', '{Description ?? "NULL"}'";
		}
	}
}
