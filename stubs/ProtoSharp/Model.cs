// Stand-in for the ProtoSharp.Core protobuf library: builds a protobuf-net type model from the
// Tag, MandatoryTag and SubtypeTag attributes and hands the encoding to protobuf-net.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtoBuf.Meta;

namespace ProtoSharp.Core
{
	internal static class Model
	{
		private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		/// <summary>
		/// protobuf-net writes a subtype as a field of its base, so subtype numbers are moved past
		/// the base's own field numbers.
		/// </summary>
		private const int SubtypeFieldBase = 10000;
		private static readonly RuntimeTypeModel model = RuntimeTypeModel.Create();
		private static readonly HashSet<Type> known = new HashSet<Type>();

		/// <summary>The model, with every type reachable from type in it.</summary>
		internal static RuntimeTypeModel For(Type type)
		{
			lock (known)
				Ensure(type);
			return model;
		}

		private static void Ensure(Type type)
		{
			if (type == null || type == typeof(object) || known.Contains(type))
				return;
			Type item = Nullable.GetUnderlyingType(type)
				?? (type.IsArray ? type.GetElementType() : null)
				?? (type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type) ? type : null);
			if (item == type)
			{
				foreach (Type argument in type.GetGenericArguments())
					Ensure(argument);
				return;
			}
			if (item != null)
			{
				Ensure(item);
				return;
			}
			if (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(TimeSpan)
				|| type == typeof(decimal) || type == typeof(Guid))
				return;
			if (type.IsEnum)
			{
				known.Add(type);
				model.Add(type, true).EnumPassthru = true;
				return;
			}
			bool isSubtype = type.GetCustomAttribute<SubtypeTagAttribute>() != null;
			if (isSubtype)
			{
				// The base adds its subtypes, this one among them.
				Ensure(type.BaseType);
				if (known.Contains(type))
					return;
			}
			known.Add(type);
			MetaType meta = model.Add(type, false);
			if (type.IsClass && type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) == null)
				meta.UseConstructor = false;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MemberInfo member in t.GetFields(Declared).Cast<MemberInfo>().Concat(t.GetProperties(Declared)))
				{
					var tag = member.GetCustomAttribute<TagAttribute>();
					if (tag == null)
						continue;
					Ensure(member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType);
					ValueMember field = meta.AddField(tag.Tag, member.Name);
					field.IsRequired = tag is MandatoryTagAttribute;
				}
				// Members of a base that has its own wire identity are written by that base.
				if (isSubtype)
					break;
			}
			foreach (Type sub in SubtypesOf(type))
			{
				meta.AddSubType(SubtypeFieldBase + sub.GetCustomAttribute<SubtypeTagAttribute>().Tag, sub);
				Ensure(sub);
			}
		}

		private static IEnumerable<Type> SubtypesOf(Type type)
		{
			Type[] types;
			try { types = type.Assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
			return types.Where(t => t.BaseType == type && t.GetCustomAttribute<SubtypeTagAttribute>() != null)
				.OrderBy(t => t.GetCustomAttribute<SubtypeTagAttribute>().Tag);
		}
	}
}
