/*
 * Stores a strategy parameter's value as a string and converts typed values to and from that
 * string by ServerStrategyParamType. Create derives the kind from T through GetParamType, then
 * formats with FormatValue; UnformatValue reverses it, and GetValueType gives the runtime type a
 * kind parses to. Children and Parent link entries into a tree that FullName walks upward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Запись значения конфигурационного параметра стратегии на сервере.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ServerStrategyParam
	{
		/// <summary>
		/// Название конфигурационного параметра.
		/// </summary>
		[Tag(11)]
		public string Name;

		/// <summary>
		/// Тип конфигурационного параметра.
		/// </summary>
		[Tag(12)]
		public ServerStrategyParamType Type;

		/// <summary>
		/// Строка, содержащая значение параметра.
		/// </summary>
		[Tag(13)]
		public string Value;

		/// <summary>
		/// Подпараметры (если тип параметра ServerStrategyParamType.Container).
		/// </summary>
		[Tag(14)]
		public List<ServerStrategyParam> Children;

		/// <summary>
		/// Несериализуемые поля.
		/// </summary>
		public int ID;
		/// <summary>
		/// Has no Tag, so it is not written with the record; FullName depends on it being set.
		/// </summary>
		public ServerStrategyParam Parent;
		/// <summary>
		/// Tests only Children, not Type, so an empty list still counts as a container.
		/// </summary>
		public bool IsContainer => Children != null;

		/// <summary>
		/// Recurses through each Parent, e.g. Qty under Order under Risk gives "Risk.Order.Qty";
		/// with no parent it is just Name.
		/// </summary>
		public string FullName
		{
			get
			{
				if (Parent != null)
					return $"{Parent.FullName}.{Name}";
				else
					return Name;
			}
		}

		public static ServerStrategyParam Create<T>(string name, T value)
		{
			// A struct type outside the listed kinds, such as decimal, throws ArgumentException
			// here.
			ServerStrategyParamType type = GetParamType(typeof(T));
			return new ServerStrategyParam() { Name = name, Type = type, Value = FormatValue(type, value) };
		}

		public override string ToString()
		{
			// Passes no enum type, so Enum values print as their stored name string.
			return $"{Type}: {FullName ?? "NULL"}={UnformatValue(null)?.ToString() ?? "NULL"}";
		}

		public object UnformatValue(Type enumType)
		{
			return UnformatValue(Type, Value, enumType);
		}

		/// <summary>
		/// Enum values stay as their name string, since no enum type is given.
		/// </summary>
		public object UnformatValue()
		{
			return UnformatValue(Type, Value, null);
		}

		public static object UnformatValue(ServerStrategyParamType type, string value)
		{
			return UnformatValue(type, value, null);
		}

		/// <summary>
		/// Container kinds and null values give null, which UnformatValue turns back into null.
		/// </summary>
		public static string FormatValue(ServerStrategyParamType type, object value)
		{
			if (type == ServerStrategyParamType.Container || value == null)
				return null;

			switch (type)
			{
				case ServerStrategyParamType.Integer:
				case ServerStrategyParamType.Long:
				case ServerStrategyParamType.Double:
				case ServerStrategyParamType.Bool:
				case ServerStrategyParamType.String:
				case ServerStrategyParamType.Enum:
					// Numbers and bools use ToString and are read back with Parse, both under the
					// current culture of each process.
					return value.ToString();
				case ServerStrategyParamType.DateTime:
					// Stored as the tick count, e.g. one second after DateTime.MinValue becomes
					// "10000000"; Kind is not kept, so the value reads back as Unspecified.
					var time = (DateTime)value;
					return time.Ticks.ToString();
				default:
					throw new ArgumentOutOfRangeException(nameof(type), "Invalid param type.");
			}
		}

		/// <summary>
		/// A string that does not parse for its kind makes the Parse call throw.
		/// </summary>
		public static object UnformatValue(ServerStrategyParamType type, string value, Type enumType)
		{
			if (type == ServerStrategyParamType.Container || value == null)
				return null;

			switch (type)
			{
				case ServerStrategyParamType.Integer:
					return int.Parse(value);
				case ServerStrategyParamType.Long:
					return long.Parse(value);
				case ServerStrategyParamType.Double:
					return double.Parse(value);
				case ServerStrategyParamType.Bool:
					return bool.Parse(value);
				case ServerStrategyParamType.String:
					return value;
				case ServerStrategyParamType.Enum:
					// With a type, Enum.Parse turns the name into that enum's value; without one
					// the raw string comes back.
					if (enumType != null)
						return Enum.Parse(enumType, value);
					else
						return value;
				case ServerStrategyParamType.DateTime:
					return new DateTime(long.Parse(value));
				default:
					throw new ArgumentOutOfRangeException(nameof(type), "Invalid param type.");
			}
		}

		/// <summary>
		/// Enum maps to string because stored values are names; Container has no value type and
		/// throws.
		/// </summary>
		public static Type GetValueType(ServerStrategyParamType type)
		{
			switch (type)
			{
				case ServerStrategyParamType.Integer:
					return typeof(int);
				case ServerStrategyParamType.Long:
					return typeof(long);
				case ServerStrategyParamType.Double:
					return typeof(double);
				case ServerStrategyParamType.Bool:
					return typeof(bool);
				case ServerStrategyParamType.String:
				case ServerStrategyParamType.Enum:
					return typeof(string);
				case ServerStrategyParamType.DateTime:
					return typeof(DateTime);
				default:
					throw new ArgumentOutOfRangeException(nameof(type), "Invalid param type.");
			}
		}

		/// <summary>
		/// Enums are tested first, and string before the IsClass test, since string is a class and
		/// would otherwise map to Container.
		/// </summary>
		public static ServerStrategyParamType GetParamType(Type type)
		{
			if (type.IsEnum)
				return ServerStrategyParamType.Enum;

			if (type == typeof(int))
				return ServerStrategyParamType.Integer;

			if (type == typeof(long))
				return ServerStrategyParamType.Long;

			if (type == typeof(double))
				return ServerStrategyParamType.Double;

			if (type == typeof(bool))
				return ServerStrategyParamType.Bool;

			if (type == typeof(string))
				return ServerStrategyParamType.String;

			if (type == typeof(DateTime))
				return ServerStrategyParamType.DateTime;

			if (type.IsClass || type.IsInterface)
				return ServerStrategyParamType.Container;

			throw new ArgumentException("Invalid type.");
		}
	}
}
