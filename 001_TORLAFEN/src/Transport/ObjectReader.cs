/*
 * Turns a byte buffer back into an object graph, decrypting it first once an RC2 algorithm has
 * been set. Read builds a BinaryReader over the plain bytes, and ReadObject then takes a short
 * type tag, looks the type up in ObjectTypes and fills an uninitialized instance, either through
 * IObjectSerializable or field by field in the order GetFields gives. ReadField picks the encoding
 * from the declared field type and recurses into arrays, nested structs and classes, mirroring
 * ObjectWriter.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using TORLAFEN.Data;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace TORLAFEN.Transport {
  internal class ObjectReader {
	private BinaryReader m_Reader;
	private ObjectTypes m_Types;
	private RC2 m_alg;
	private ICryptoTransform m_decryptor;
	internal bool Encryption = false;
	public ObjectReader(ObjectTypes types) {
	  m_Types = types;
	}
	public void SetCryptoProvider(RC2 alg) {
	  // The lock keeps the decryptor from being replaced while a Read is using it.
	  lock (this) {
		m_alg = alg;
		Encryption = true;
		m_decryptor = m_alg.CreateDecryptor();
	  }
	}
	public object Read(byte[] buf) {
	  // m_Reader is shared by all the private read methods, so the lock keeps two Read calls from
	  // swapping it under each other.
	  lock (this) {
		MemoryStream inputStream = new MemoryStream(buf);
		if (Encryption) {
		  CryptoStream cs = new CryptoStream(inputStream, m_decryptor, CryptoStreamMode.Read);
		  // With block padding the ciphertext is at least as long as the plain bytes, so a buffer
		  // of buf.Length can hold them; reading stops once the object is complete, and any unused
		  // trailing bytes are left alone.
		  byte[] byteArrayResult = new byte[buf.Length];
		  cs.Read(byteArrayResult, 0, buf.Length);
		  MemoryStream ms = new MemoryStream(byteArrayResult);
		  m_Reader = new BinaryReader(ms);
		}
		else {
		  m_Reader = new BinaryReader(inputStream);
		}
		return ReadObject();
	  }
	}

	private object ReadObject() {
	  SerialType st = (SerialType)m_Reader.ReadInt16();
	  object o;
	  if (st == SerialType.ArrayList) o = ReadArrayList();
	  else {
		Type t = m_Types.GetTypeByID(st);
		// GetUninitializedObject skips constructors, so any field that is not filled below keeps
		// its zero or null default.
		o = FormatterServices.GetUninitializedObject(t);
		if (o is IObjectSerializable) (o as IObjectSerializable).Read(m_Reader);
		else ReadFields(o, st);
	  }
	  return o;
	}

	/// <summary>
	/// Used for struct fields, which the writer stores without a type tag, so the tag comes from
	/// the declared type and not from the stream.
	/// </summary>
	private object ReadValue(Type t) {
	  SerialType st = m_Types.GetTypeId(t);
	  object o;
	  if (st == SerialType.ArrayList) o = ReadArrayList();
	  else {
		o = FormatterServices.GetUninitializedObject(t);
		if (o is IObjectSerializable) (o as IObjectSerializable).Read(m_Reader);
		else ReadFields(o, st);
	  }
	  return o;
	}

	private void ReadFields(object o, SerialType st) {
	  foreach (Field f in m_Types.GetFields(st)) {
		f.SetValue(o, ReadField(f.FieldType));
	  }
	}

	private ArrayList ReadArrayList() {
	  int count = m_Reader.ReadInt32();
	  ArrayList al = new ArrayList(count);
	  for (int i = 0; i < count; i++) al.Add(ReadObject());
	  return al;
	}

	private Array ReadArray(Type t) {
	  Type ot = t.GetElementType();
	  int count = m_Reader.ReadInt32();
	  Array a = Array.CreateInstance(ot, count);
	  for (int i = 0; i < count; i++) a.SetValue(ReadField(ot), i);
	  return a;
	}

	private byte[] ReadBytes() {
	  int len = m_Reader.ReadInt32();
	  return m_Reader.ReadBytes(len);
	}

	private object ReadField(Type t) {
	  if (t == typeof(ArrayList)) return ReadArrayList();
	  if (t == typeof(byte[])) return ReadBytes();
	  if (t.IsArray) return ReadArray(t);
	  if (t.IsEnum) return Enum.ToObject(t, m_Reader.ReadInt32());
	  if (t == typeof(bool)) return m_Reader.ReadBoolean();
	  if (t == typeof(char)) return m_Reader.ReadChar();
	  if (t == typeof(sbyte)) return m_Reader.ReadSByte();
	  if (t == typeof(byte)) return m_Reader.ReadByte();
	  if (t == typeof(short)) return m_Reader.ReadInt16();
	  if (t == typeof(ushort)) return m_Reader.ReadUInt16();
	  if (t == typeof(int)) return m_Reader.ReadInt32();
	  if (t == typeof(uint)) return m_Reader.ReadUInt32();
	  if (t == typeof(long)) return m_Reader.ReadInt64();
	  if (t == typeof(ulong)) return m_Reader.ReadUInt64();
	  if (t == typeof(float)) return m_Reader.ReadSingle();
	  if (t == typeof(double)) return m_Reader.ReadDouble();
	  if (t == typeof(decimal)) return m_Reader.ReadDecimal();
	  if (t == typeof(DateTime)) return new DateTime(m_Reader.ReadInt64());
	  if (t == typeof(TimeSpan)) return new TimeSpan(m_Reader.ReadInt64());
	  if (t == typeof(String)) return m_Reader.ReadString();
	  if (t.IsValueType) return ReadValue(t);
	  if (t.IsClass) return ReadObject();
	  throw new Exception("Unknown data type to read");
	}
  }
}
