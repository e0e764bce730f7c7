/*
 * Serializes an object graph to bytes in the format ObjectReader reads, optionally encrypting the
 * result with RC2. Write points the shared BinaryWriter at a buffer, and WriteObject writes a
 * short type tag from ObjectTypes followed by the entries of an ArrayList, the object's own
 * IObjectSerializable output, or each field from GetFields in order. WriteField picks the encoding
 * from the declared field type, so only class-typed values and ArrayList entries carry a tag of
 * their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

using TORLAFEN.Data;
namespace TORLAFEN.Transport {
  internal class ObjectWriter {
	private BinaryWriter m_Writer;
	private ObjectTypes m_Types;
	private ICryptoTransform m_encryptor;
	internal bool Encryption = false;
	private RC2 m_Provider = null;
	public ObjectWriter(ObjectTypes types) {
	  m_Types = types;
	}
	public void SetCryptoProvider(RC2 alg) {
	  lock (this) {
		m_Provider = alg;
		Encryption = true;
		m_encryptor = m_Provider.CreateEncryptor();
	  }
	}
	public byte[] Write(object data) {
	  lock (this) {
		MemoryStream os = new MemoryStream();
		// The plain bytes are written to a separate stream first and then encrypted in one pass;
		// FlushFinalBlock writes the padded last block, without which os would lack its end.
		if (Encryption) {
		  CryptoStream cs = new CryptoStream(os, m_encryptor, CryptoStreamMode.Write);
		  MemoryStream mstream = new MemoryStream();
		  m_Writer = new BinaryWriter(mstream);
		  WriteObject(data);
		  m_Writer.Flush();
		  byte[] byteArrayInput = mstream.ToArray();
		  cs.Write(byteArrayInput, 0, byteArrayInput.Length);
		  cs.FlushFinalBlock();
		}
		else {
		  m_Writer = new BinaryWriter(os);
		  WriteObject(data);
		  m_Writer.Flush();
		}
		return os.ToArray();
	  }
	}

	private static Dictionary<SerialType, WriterMethod> m_Methods =
	  new Dictionary<SerialType, WriterMethod>();

	private delegate void WriterMethod(BinaryWriter writer, object obj);

	private void WriteObject(object data) {
	  SerialType st = m_Types.GetTypeId(data.GetType());
	  // The tag is written for an ArrayList too, so the reader can tell a list from any other
	  // object before it reads the count.
	  m_Writer.Write((short)st);
	  if (data is ArrayList) WriteArrayList(data as ArrayList);
	  else if (data is IObjectSerializable) (data as IObjectSerializable).Write(m_Writer);
	  else WriteFields(data, st);
	}

	/// <summary>
	/// Struct values are written without a tag; the reader takes their type from the declared field
	/// type.
	/// </summary>
	private void WriteValue(Type t, object data) {
	  if (data is IObjectSerializable) (data as IObjectSerializable).Write(m_Writer);
	  else WriteFields(data, m_Types.GetTypeId(t));
	}

	private void WriteFields(object data, SerialType st) {
	  foreach (Field f in m_Types.GetFields(st)) {
		object val = f.GetValue(data);
		WriteField(f.FieldType, val);
	  }
	}

	private void WriteArrayList(ArrayList al) {
	  m_Writer.Write(al.Count);
	  foreach (object o in al) WriteObject(o);
	}

	private void WriteArray(Type t, Array a) {
	  m_Writer.Write(a.Length);
	  // Each element is written by the array's element type, so elements of a class type still get
	  // their own tag through WriteObject.
	  foreach (object o in a) WriteField(t, o);
	}

	private void WriteBytes(byte[] val) {
	  m_Writer.Write(val.Length);
	  m_Writer.Write(val);
	}

	/// <summary>
	/// A null string is written as an empty one and reads back as empty, not null; enums are
	/// written as a 32-bit int, and DateTime and TimeSpan as their tick counts.
	/// </summary>
	private void WriteField(Type t, object value) {
	  if (t == typeof(ArrayList)) WriteArrayList((ArrayList)value);
	  else if (t == typeof(byte[])) WriteBytes((byte[])value);
	  else if (t.IsArray) WriteArray(t.GetElementType(), (Array)value);
	  else if (t.IsEnum) m_Writer.Write((int)value);
	  else if (t == typeof(bool)) m_Writer.Write((bool)value);
	  else if (t == typeof(char)) m_Writer.Write((char)value);
	  else if (t == typeof(sbyte)) m_Writer.Write((sbyte)value);
	  else if (t == typeof(byte)) m_Writer.Write((byte)value);
	  else if (t == typeof(short)) m_Writer.Write((short)value);
	  else if (t == typeof(ushort)) m_Writer.Write((ushort)value);
	  else if (t == typeof(int)) m_Writer.Write((int)value);
	  else if (t == typeof(uint)) m_Writer.Write((uint)value);
	  else if (t == typeof(long)) m_Writer.Write((long)value);
	  else if (t == typeof(ulong)) m_Writer.Write((ulong)value);
	  else if (t == typeof(float)) m_Writer.Write((float)value);
	  else if (t == typeof(double)) m_Writer.Write((double)value);
	  else if (t == typeof(decimal)) m_Writer.Write((decimal)value);
	  else if (t == typeof(DateTime)) m_Writer.Write(((DateTime)value).Ticks);
	  else if (t == typeof(TimeSpan)) m_Writer.Write(((TimeSpan)value).Ticks);
	  else if (t == typeof(string)) m_Writer.Write(value == null ? "" : (string)value);
	  else if (t.IsValueType) WriteValue(t, value);
	  else if (t.IsClass) WriteObject(value);
	}
  }
}
