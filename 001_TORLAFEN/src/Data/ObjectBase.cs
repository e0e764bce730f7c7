/*
 * Shared base for wire data types: a reflection-based ToString for logging, string helpers, and
 * delegate-based helpers that read and write DateTime values and counted arrays on BinaryReader
 * and BinaryWriter streams. ReadArray and WriteArray take the count and element codecs as
 * delegates, so a type's Read and Write can pair them field by field, as TickResponse does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;

namespace TORLAFEN.Data
{
	public abstract class ObjectBase
	{
		/// <summary>
		///  Tracks backward compatibility between different protocol versions
		/// </summary>
		/// <remarks>
		/// Change this value whenever any feature of protocol changes.
		/// </remarks>
		public const string ProtocolVersion = "1.0.0.21";

		/// <summary>
		/// Maps null to an empty string, since BinaryWriter.Write(string) throws on null.
		/// </summary>
		protected static string NullStr(string val)
		{
			return val==null ? string.Empty : val;
		}

		/// <summary>
		/// Lists every public instance field as name="value", skipping a field named password in
		/// any letter case; arrays print as element type and length, e.g.
		/// BidSizes="System.UInt32[3]", other collections as List[count], and a null array as an
		/// empty value.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat( "{0}: ", GetType().Name );
			FieldInfo[] fields = GetType().GetFields(BindingFlags.Public|BindingFlags.Instance);
			foreach( FieldInfo field in fields )
			{
				if( field.Name.ToLower()=="password" )
					continue;
				object val = field.GetValue(this);
				if( field.FieldType.IsArray && val != null )
					sb.AppendFormat( "{0}=\"{1}[{2}]\" ", field.Name, field.FieldType.GetElementType(), (val as Array).Length );
				else if( val is ICollection )
					sb.AppendFormat( "{0}=\"List[{1}]\" ", field.Name, (val as ICollection).Count );
				else
					sb.AppendFormat( "{0}=\"{1}\" ", field.Name, val );
			}
			return sb.ToString();
		}

		public static string StrLimit(string value, int maxlen)
		{
			// Null or empty gives empty, otherwise the first maxlen characters: ("ABCDEF", 4)
			// gives "ABCD", and a shorter string comes back whole.
			return value == null || value == string.Empty ? string.Empty : value.Substring(0, Math.Min(value.Length, maxlen));
		}

		public static Reader<DateTime> ReadDateTime(BinaryReader r)
		{
			// The returned reader turns an Int64 tick count into a DateTime, matching
			// WriteDateTime; DateTimeKind is not carried, so values come back as Unspecified.
			return delegate { return new DateTime( r.ReadInt64() ); };
		}
		
		public static T[] ReadArray<T>(Reader<int> cntReader, Reader<T> reader)
		{
			int cnt = cntReader();
			// A negative count is rejected before any element is read; zero gives an empty array.
			if (cnt < 0)
				throw new InvalidDataException("Invalid array length: " + cnt);
			List<T> list = new List<T>();
      for (int i = 0; i < cnt; i++ )
        list.Add(reader());

			return list.ToArray();
		}

    public static void WriteArray<T>(T[] array, Action<int> cntWriter, Action<T> writer)
    {
      // The count goes first so ReadArray knows how many elements follow; a null array throws
      // here.
      cntWriter(array.Length);
      foreach (T t in array)
        writer(t);
    }

		public static Action<DateTime> WriteDateTime(BinaryWriter w)
		{
			return delegate(DateTime t) { w.Write(t.Ticks); };
		}

		public delegate T Reader<T>();		
	}
}
