using System;

namespace TORLAFEN.Data
{
	/// <summary>
    /// Identifies parameter data type passed to/from algorithms.
	/// </summary>
	public enum OsmParamDataType
	{
		/// <summary>
		/// Names are stored in XML, so renaming a member breaks saved data.
		/// </summary>
		Integer,

		Long,

		Double,

		Bool,

		String,

		DateTime,

		Enum,

		Int = Integer,
	}
}
