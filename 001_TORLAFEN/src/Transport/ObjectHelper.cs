/*
 * Emits small dynamic methods that create an object or read or write one given field through
 * object-typed delegates, which Field supplies to the transport serializers. Each method is
 * attached to ObjectHelper with visibility checks skipped, so private fields and constructors can
 * be reached.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Security.Cryptography;
namespace TORLAFEN.Transport {
  internal static class ObjectHelper {
	public delegate object CreatorDelegate();
	public delegate object GetterDelegate(object obj);
	public delegate void SetterDelegate(object obj, object val);
	public static CreatorDelegate MakeCreator(Type type) {
	  DynamicMethod dm = new DynamicMethod("Create", type, null, typeof(ObjectHelper), true);
	  ConstructorInfo con = type.GetConstructor(Type.EmptyTypes);
	  // GetConstructor with EmptyTypes finds only a public parameterless constructor; without one
	  // the creator returns an uninitialized object, so no constructor or field initializer runs.
	  if (con == null) return delegate { return FormatterServices.GetUninitializedObject(type); };
	  ILGenerator ilgen = dm.GetILGenerator();
	  ilgen.Emit(OpCodes.Newobj, con);
	  ilgen.Emit(OpCodes.Ret);
	  return (CreatorDelegate)dm.CreateDelegate(typeof(CreatorDelegate));
	}
	public static SetterDelegate MakeSetter(Type type, FieldInfo fi) {
	  DynamicMethod dm = new DynamicMethod("Set", null, 
		new Type[] { typeof(object), typeof(object) }, typeof(ObjectHelper), true);
	  ILGenerator ilgen = dm.GetILGenerator();
	  ilgen.Emit(OpCodes.Ldarg_0);
	  ilgen.Emit(OpCodes.Ldarg_1);
	  // Value types are unboxed from the object argument and references are cast, so a value of
	  // the wrong type throws InvalidCastException instead of being stored.
	  if (fi.FieldType.IsValueType) ilgen.Emit(OpCodes.Unbox_Any, fi.FieldType);
	  else ilgen.Emit(OpCodes.Castclass, fi.FieldType);
	  ilgen.Emit(OpCodes.Stfld, fi);
	  ilgen.Emit(OpCodes.Ret);
	  return (SetterDelegate)dm.CreateDelegate(typeof(SetterDelegate));
	}
	public static GetterDelegate MakeGetter(Type type, FieldInfo fi) {
	  DynamicMethod dm = new DynamicMethod("Get", typeof(object),
		new Type[] { typeof(object) }, typeof(ObjectHelper), true);
	  ILGenerator ilgen = dm.GetILGenerator();
	  ilgen.Emit(OpCodes.Ldarg_0);
	  ilgen.Emit(OpCodes.Ldfld, fi);
	  // Value-type fields are boxed so the delegate can return them as object; reference fields
	  // are returned as they are.
	  if (fi.FieldType.IsValueType)
		ilgen.Emit(OpCodes.Box, fi.FieldType);
	  ilgen.Emit(OpCodes.Ret);
	  return (GetterDelegate)dm.CreateDelegate(typeof(GetterDelegate));
	}
  }
}
