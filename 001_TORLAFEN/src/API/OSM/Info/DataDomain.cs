using System;
using TORLAFEN.Data;
using System.Text;

namespace TORLAFEN.API.OSM.Info
{
	/// <summary>
	/// An object that describes the set of possible values an IAlgoParam can have, by defining the data type, range, and units.
	/// </summary>
	public class DataDomain
	{

		internal OsmParamDataType m_DataType;
		/// <summary>
		/// Created under a placeholder name; AlgoParam in Info renames it to the param's own name.
		/// </summary>
		internal TORLAFEN.API.OSM.AlgoParam m_Default = new TORLAFEN.API.OSM.AlgoParam("DefaultValue");
		/// <summary>
		/// The layout depends on the type: for ranged types it is [min, max], for String it is
		/// [minLength, maxLength], and for Enum it holds the allowed strings. An empty array means
		/// no limits.
		/// </summary>
		internal object[] m_Values = null;
		internal string m_Units = string.Empty;

		/// <summary>
		/// Should be created via the factory functions <see cref="IntDomain(string, int)"/>, <see cref="LongDomain(string, long)"/>, <see cref="DoubleDomain(string, double)"/>, <see cref="BoolDomain(bool)"/>, <see cref="StringDomain(string)"/>, 
		/// <see cref="DateTimeDomain(DateTime)"/> or <see cref="EnumDomain"/>.
		/// </summary>
		internal DataDomain(string units, OsmParamDataType dataType, params object[] values)
		{
			// Null units are stored as empty, so the Units.Length checks elsewhere cannot fail on
			// null.
			m_Units = string.IsNullOrEmpty(units) ? string.Empty : units;
			m_DataType = dataType;
			// When no values are passed, the params array is empty and not null.
			m_Values = values;
		}

		

		internal static void CheckMinMaxRange<T>(T min, T max) where T : IComparable<T>
		{
			// min equal to max is allowed, giving a single allowed value.
			if (min.CompareTo(max) > 0)
				throw new ArgumentException(string.Format("Min value {0} is greater than max value {1}", min, max));

		}

		#region IntDomain
		/// <summary>
		/// Creates a domain for an integer value parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <param name="min">Minimum value (inclusive) for the param.</param>
		/// <param name="max">Maximum value (inclusive) for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain IntDomain(string units, int defaultValue, int min, int max)
        {
            CheckMinMaxRange(min, max);
            // min and max are boxed here as int; ValidateValueToMinMax later casts them back to
            // the same type, so they must keep that type.
            DataDomain dataDomain = new DataDomain(units, OsmParamDataType.Int, min, max)
            {
                m_Default = { IntValue = defaultValue }
            };
            return dataDomain;
		}
		/// <summary>
		/// Creates a domain for an integer value parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain IntDomain(string units, int defaultValue)
		{
			DataDomain dataDomain = new DataDomain(units, OsmParamDataType.Int)
			{
				m_Default = { IntValue = defaultValue }
			};
			return dataDomain;
		}
		#endregion

		#region LongDomain
		/// <summary>
		/// Creates a domain for long parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <param name="min">Minimum value (inclusive) for the param.</param>
		/// <param name="max">Maximum value (inclusive) for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain LongDomain(string units, long defaultValue, long min, long max)
		{
			CheckMinMaxRange(min, max);
			DataDomain dataDomain = new DataDomain(units, OsmParamDataType.Long, min, max)
			{
				m_Default = { LongValue = defaultValue }
			};
			return dataDomain;
		}
		/// <summary>
		/// Creates a domain for long parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain LongDomain(string units, long defaultValue)
		{
			DataDomain dataDomain = new DataDomain(units, OsmParamDataType.Long)
			{
				m_Default = { LongValue = defaultValue }
			};
			return dataDomain;
		}
		#endregion

		#region DoubleDomain
		/// <summary>
		/// Creates a domain for double parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <param name="min">Minimum value (inclusive) for the param.</param>
		/// <param name="max">Maximum value (inclusive) for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain DoubleDomain(string units, double defaultValue, double min, double max)
		{
			CheckMinMaxRange(min, max);
			DataDomain dataDomain = new DataDomain(units, OsmParamDataType.Double, min, max)
			{
				m_Default = { DoubleValue = defaultValue }
			};
			return dataDomain;
		}
		/// <summary>
		/// Creates a domain for double parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain DoubleDomain(string units, double defaultValue)
		{
			DataDomain dataDomain = new DataDomain(units, OsmParamDataType.Double)
			{
				m_Default = { DoubleValue = defaultValue }
			};
			return dataDomain;
		}
		#endregion

		#region BoolDomain
		/// <summary>
		/// Creates a domain for boolean parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain BoolDomain(bool defaultValue)
		{
			return BoolDomain(string.Empty, defaultValue);
		}

		/// <summary>
		/// Creates a domain for boolean parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain BoolDomain(string units, bool defaultValue)
		{
			// A bool range of [false, true] accepts both values, because false compares as less
			// than true.
			DataDomain dataDomain = new DataDomain(units, OsmParamDataType.Bool, false, true)
			{
				m_Default = { BoolValue = defaultValue }
			};
			return dataDomain;
		}
		#endregion

		#region StringDomain
		/// <summary>
		/// Creates a domain for string parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <param name="minLength">Minimum length (inclusive) for the param.</param>
		/// <param name="maxLength">Maximum length (inclusive) for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain StringDomain(string defaultValue, int minLength, int maxLength)
		{
			CheckMinMaxRange(minLength, maxLength);
			// The bounds are lengths and are boxed as int, which the String branch of
			// ValidateParam unboxes.
			DataDomain dataDomain = new DataDomain(string.Empty, OsmParamDataType.String, minLength, maxLength)
			{
				m_Default = { StringValue = defaultValue }
			};
			return dataDomain;
		}
		/// <summary>
		/// Creates a domain for string parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain StringDomain(string defaultValue)
		{
			DataDomain dataDomain = new DataDomain(string.Empty, OsmParamDataType.String)
			{
				m_Default = { StringValue = defaultValue }
			};
			return dataDomain;
		}
		#endregion

		#region DateTimeDomain
		/// <summary>
		/// Creates a domain for datetime parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <param name="min">Minimum value (inclusive) for the param.</param>
		/// <param name="max">Maximum value (inclusive) for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain DateTimeDomain(DateTime defaultValue, DateTime min, DateTime max)
		{
			CheckMinMaxRange(min, max);
			DataDomain dataDomain = new DataDomain(string.Empty, OsmParamDataType.DateTime, min, max)
			{
				m_Default = { DateTimeValue = defaultValue }
			};
			return dataDomain;
		}
		/// <summary>
		/// Creates a domain for datetime parameter.
		/// </summary>
		/// <param name="defaultValue">Default value for the param.</param>
		/// <returns>The newly intialized <see cref="DataDomain"/> instance.</returns>
		public static DataDomain DateTimeDomain(DateTime defaultValue)
		{
			DataDomain dataDomain = new DataDomain(string.Empty, OsmParamDataType.DateTime)
			{
				m_Default = { DateTimeValue = defaultValue }
			};
			return dataDomain;
		}
		#endregion


		#region EnumDomain
		/// <summary>
		/// Creates a domain for enum parameter datatype
		/// </summary>
		public static DataDomain EnumDomain(string defaultValue, params string[] values)
		{
			// The allowed strings become m_Values one by one. Passing no strings gives an empty
			// array, which turns validation off.
			DataDomain dataDomain = new DataDomain(string.Empty, OsmParamDataType.Enum, values)
			{
				m_Default = { StringValue = defaultValue }
			};

			return dataDomain;
		}
		#endregion

		/// <summary>
		/// Returns the data type this domain describes.
		/// </summary>
		public OsmParamDataType DataType
		{
			get { return m_DataType; }
		}

		/// <summary>
		/// Returns the default algo param value for this domain.
		/// </summary>
		public IAlgoParam Default
		{
			get { return m_Default; }
		}

		/// <summary>
		/// Returns the units this domain uses for its values.
		/// </summary>
		public string Units
		{
			get { return m_Units; }
		}

		/// <summary>
		/// Create a clone of this data domain.
		/// </summary>
		public DataDomain Clone()
		{
			// The default param is cloned so that renaming it in one clone does not rename it in
			// another.
			DataDomain clone = new DataDomain(Units, DataType, m_Values) {m_Default = m_Default.Clone()};
		    return clone;
		}

		/// <summary>
		/// See <see cref="DataDomain"/>
		/// </summary>
		public override string ToString()
		{
			StringBuilder buf = new StringBuilder();
			StringBuilder valueStr = new StringBuilder();

			// Domains with no values print only their type and units.
			if (m_Values.Length != 0)
			{
				switch (DataType)
				{
					case OsmParamDataType.Int:
					case OsmParamDataType.Long:
					case OsmParamDataType.Double:
					case OsmParamDataType.Bool:
					case OsmParamDataType.DateTime:
						// Ranged domains show their bounds; for DateTime these are the DateTime
						// values themselves and not ticks.
						valueStr.AppendFormat("Min={0}, Max={1}", m_Values[0], m_Values[1]);
						break;
					case OsmParamDataType.String:
						valueStr.AppendFormat("Min length={0}, Max length={1}", m_Values[0],
							m_Values[1]);
						break;
					case OsmParamDataType.Enum:
						for (int i = 0; i < m_Values.Length; i++)
						{
							// Each allowed value is quoted, for example "'A', 'B'".
							valueStr.AppendFormat("'{0}'", m_Values[i]);
							if ((i + 1) < m_Values.Length)
								valueStr.Append(", ");
						}
						break;
					default:
						valueStr.Append("[Invalid data type]");
						break;
				}
			}

			buf.AppendFormat("Data type: {0}", DataType);
			if (Units.Length > 0)
			{
				buf.AppendFormat(", Units: {0}", Units);
			}
			if (valueStr.Length > 0)
				buf.AppendFormat(", Values: {0}", valueStr);

			return buf.ToString();
		}

		/// <summary>
		/// Validates that the given <see cref="IAlgoParam"/> conforms to this domain.
		/// </summary>
		/// <param name="param">The <see cref="IAlgoParam"/> to validate.</param>
		/// <exception cref="Exception">If the param does not conform to this domain.</exception>
		/// <exception cref="ArgumentNullException">If the given <paramref name="param"/> is null.</exception>
		public void ValidateParam(IAlgoParam param)
		{
			if (param == null)
				throw new ArgumentNullException("param");

			// No validation
			if (m_Values == null || m_Values.Length == 0)
				return;

			switch (DataType)
			{
				case OsmParamDataType.Int:
					ValidateValueToMinMax(param.IntValue);
					break;
				case OsmParamDataType.Long:
					ValidateValueToMinMax(param.LongValue);
					break;
				case OsmParamDataType.Double:
					ValidateValueToMinMax(param.DoubleValue);
					break;
				case OsmParamDataType.Bool:
					ValidateValueToMinMax(param.BoolValue);
					break;
				case OsmParamDataType.String:
					// The String bounds limit the length of the text, not its content; a null
					// StringValue throws here.
					int min = (int)m_Values[0];
					int max = (int)m_Values[1];
					ValidateValueToMinMax(param.StringValue.Length, min, max, string.Format("The length {0} of string param \"{1}\" is not valid. Valid length must be in range [{2}..{3}]",
						param.StringValue.Length, Default.Name, min, max));
					break;
				case OsmParamDataType.DateTime:
					ValidateValueToMinMax(param.DateTimeValue);
					break;
				case OsmParamDataType.Enum:
					// True here means the value has not been matched yet; it is cleared on the
					// first exact, case-sensitive match.
					bool found = true;
					for (int i = 0; i < m_Values.Length; i++)
					{
						string value = (string)m_Values[i];
						if (value == param.StringValue)
						{
							found = false;
							break;
						}
					}

					if (found)
						throw new Exception(string.Format("Value {0} of param \"{1}\" is not in enumeration", param.StringValue, Default.Name));
					break;
				default:
					throw new Exception(string.Format("Invalid data type {0}", DataType));
			}
		}

		internal void ValidateValueToMinMax<T>(T value) where T : IComparable<T>
		{
			// The stored bounds must have been boxed as exactly T, or the unbox cast throws
			// InvalidCastException.
			T min = (T)m_Values[0];
			T max = (T)m_Values[1];

			// Units are placed beside each number, for example "Value 5 ms of param "X" is not
			// valid. Valid value must be in range [1 ms..3 ms]".
			ValidateValueToMinMax<T>(value, min, max, string.Format("Value {0} {1} of param \"{2}\" is not valid. Valid value must be in range [{3} {1}..{4} {1}]",
					value, Units, Default.Name, min, max));
		}

		internal static void ValidateValueToMinMax<T>(T value, T min, T max, string errorMessage) where T : IComparable<T>
		{
			// The range is inclusive at both ends.
			if ((value.CompareTo(min) < 0) || (max.CompareTo(value) < 0))
				throw new Exception(errorMessage);
		}
	
		internal static string FormatIntValue(int value)
		{
			return value.ToString();
		}

		internal static int UnformatIntValue(string value)
		{
			// Parsing uses the current culture, as ToString does when formatting.
			return int.Parse(value);
		}

		internal static string FormatLongValue(long value)
		{
			return value.ToString();
		}

		internal static long UnformatLongValue(string value)
		{
			return Int64.Parse(value);
		}

		internal static string FormatDoubleValue(double value)
		{
			return value.ToString();
		}

		internal static double UnformatDoubleValue(string value)
		{
			return Double.Parse(value);
		}

		internal static string FormatBoolValue(bool value)
		{
			return value.ToString();
		}

		internal static bool UnformatBoolValue(string value)
		{
			return Boolean.Parse(value);
		}

		internal static string FormatStringValue(string value)
		{
			return value;
		}

		internal static string UnformatStringValue(string value)
		{
			return value;
		}

		internal static string FormatDateTimeValue(DateTime value)
		{
			// Ticks keep the full precision, and they parse back through Int64.Parse below.
			return value.Ticks.ToString();
		}

		internal static DateTime UnformatDateTimeValue(string value)
		{
			return new DateTime(Int64.Parse(value));
		}
	}
}
