/*
 * Wraps one field of a type with a getter and a setter compiled through ObjectHelper, so
 * ObjectReader and ObjectWriter can move field values without a reflection call for each object.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace TORLAFEN.Transport {
  internal class Field {
	public readonly Type Type;
	public readonly FieldInfo Info;
	private readonly ObjectHelper.SetterDelegate m_Setter;
	private readonly ObjectHelper.GetterDelegate m_Getter;
	public readonly Type FieldType;
	public Field(Type type, FieldInfo info) {
	  Type = type;
	  FieldType = info.FieldType;
	  Info = info;
	  // Both delegates are emitted once here and reused by every later SetValue and GetValue on
	  // this instance.
	  m_Setter = ObjectHelper.MakeSetter(type, info);
	  m_Getter = ObjectHelper.MakeGetter(type, info);
	}
	public void SetValue(object obj, object value) {
	  m_Setter(obj, value);
	}
	public object GetValue(object obj) {
	  return m_Getter(obj);
	}
	public string Name {
	  get { return Info.Name; }
	}
  }
}
