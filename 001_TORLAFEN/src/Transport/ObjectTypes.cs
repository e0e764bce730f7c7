/*
 * A process-wide registry mapping SerialType values to CLR types and back, built once by
 * reflection when the static Instance is created. It scans the data and transport assemblies for
 * concrete TORLAFEN.Data classes whose simple name matches a SerialType member. For each such type
 * it caches the public instance fields as Field entries. Lookups by id, by type or for fields
 * throw when the key was never registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TORLAFEN.Data;

namespace TORLAFEN.Transport
{
	class ObjectTypes
	{
		internal static ObjectTypes Instance = new ObjectTypes();

        private Dictionary<SerialType, Type> m_Types = new Dictionary<SerialType, Type>();
        private Dictionary<string,SerialType> m_TypeIds = new Dictionary<string,SerialType>();
        private Dictionary<SerialType, List<Field>> m_Fields = new Dictionary<SerialType, List<Field>>();
        
        public ObjectTypes()
        {
            InitTypeTable();
        }

        private void InitTypeTable()
        {
            Assembly a = Assembly.GetAssembly(typeof(Order));
            // ArrayList is added by hand because the scan below takes only classes in the
            // TORLAFEN.Data namespace.
            Add(SerialType.ArrayList,typeof(System.Collections.ArrayList));
            // The model classes (Order, ...) live in TORLAFEN.Data, the requests and responses here.
            foreach (Type t in a.GetTypes().Concat(typeof(ObjectTypes).Assembly.GetTypes()))
            {
                // Only concrete, non-generic classes of the TORLAFEN.Data namespace are registered.
                if (!t.IsClass || t.IsAbstract || t.IsGenericTypeDefinition || t.Namespace != "TORLAFEN.Data" || t.IsNestedPrivate)
                    continue;
                // Dictionary.Add throws on a repeated name or id, and the exception is swallowed
                // here. A type seen twice, for example when both scanned assemblies are the same,
                // keeps its first registration.
                try
                {
                    // A class whose name is not a SerialType member is skipped with a console
                    // warning.
                    if (Enum.IsDefined(typeof(SerialType), t.Name))
                    {
                        SerialType st = (SerialType)Enum.Parse(typeof(SerialType), t.Name);
                        Add(st, t);
                    }
                    else
                        Console.WriteLine("Warning: typeid {0} is not defined",t.Name);
                }
                catch (Exception) { }
            }
        }

        internal void Add(SerialType st, Type t)
        {
            // Keys are type names without namespace, one entry per name and per id.
            m_TypeIds.Add(t.Name, st);
            m_Types.Add(st, t);
            // Only public instance fields are cached. Properties, such as the typed Data
            // properties of OrderExtendedData, are not included.
            FieldInfo[] fis = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
            List<Field> fl = new List<Field>(fis.Length);
            foreach (FieldInfo fi in fis)
                fl.Add(new Field(t, fi));
            m_Fields.Add(st, fl);
        
        }
        

        internal Type GetTypeByID(SerialType st)
        {
            Type ret;
            if (!m_Types.TryGetValue(st, out ret))
                throw new Exception(String.Format("Typeid {0} is not registered", st));
            return ret;
        }

        internal SerialType GetTypeId(Type t)
        {
            SerialType ret;
            // Lookup is by simple name, so a class from another namespace with the same name
            // resolves to the registered id.
            if (!m_TypeIds.TryGetValue(t.Name, out ret))
                throw new Exception(String.Format("Type {0} is not registered", t.Name));
            return ret;
        }


        internal List<Field> GetFields(SerialType st)
        {
            List<Field> ret;
            if (!m_Fields.TryGetValue(st, out ret))
                throw new Exception(String.Format("Typeid {0} is not registered", st));
            return ret;
        }



    }
}
