/*
 * Inserts layer types found in an assembly into a singly linked chain of ExecutionLayer objects,
 * ordered by priority, and returns the chain's front. LoadAssembly yields the candidate types only
 * when the assembly's public key matches the executing assembly's. For each candidate, Load skips
 * types already in the chain, finds the insertion point, constructs the layer with its successor
 * and links it from its predecessor. The caller must keep the returned front, since it can change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace TORLAFEN.API.Layers
{
    internal static class Loader
    {
        public static ExecutionLayer Load(ExecutionLayer currentFrontLayer, Assembly assembly, TORLAFENClient client)
        {
            foreach (Type type in LoadAssembly(assembly))
            {
                // Types without LayerPriorityAttribute rank as priority 0, and only the first
                // attribute found is read.
                int priority = 0;
                object[] attributes = type.GetCustomAttributes(typeof(LayerPriorityAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    priority = ((LayerPriorityAttribute)attributes[0]).Priority;
                }
                bool loadInAssembly = false;
                // Stops at the first layer whose assembly-qualified type name matches, so loading
                // the same assembly twice adds no duplicate layers.
                for (ExecutionLayer nextLayer = currentFrontLayer; nextLayer != null && !loadInAssembly; nextLayer = nextLayer.NextLayer)
                {
                    loadInAssembly = nextLayer.GetType().AssemblyQualifiedName == type.AssemblyQualifiedName;
                }
                if (!loadInAssembly)
                {
                    ExecutionLayer target = null;
                    ExecutionLayer previous = null;
                    for (ExecutionLayer nextLayer = currentFrontLayer; nextLayer != null; nextLayer = nextLayer.NextLayer)
                    {
                        int nextPriority = 0;
                        attributes = nextLayer.GetType().GetCustomAttributes(typeof(LayerPriorityAttribute), false);
                        if (attributes != null && attributes.Length > 0)
                        {
                            nextPriority = ((LayerPriorityAttribute)attributes[0]).Priority;
                        }
                        // The first layer with equal or higher priority becomes the successor,
                        // which keeps the chain in ascending order and puts the new layer ahead of
                        // equal ones. Example: for priorities 1, 5, 9 and a new 5, previous is 1
                        // and target is 5.
                        if (priority <= nextPriority)
                        {
                            target = nextLayer;
                            break;
                        }
                        previous = nextLayer;
                    }
                    // Target is null when every existing priority is lower, so the new layer is
                    // appended at the end.
                    ExecutionLayer newLayer = Activator.CreateInstance(type, new object[] { target }) as ExecutionLayer;
                    newLayer.TORLAFENClient = client;
                    if (previous != null)
                    {
                        previous.NextLayer = newLayer;
                    }
                    else
                    {
                        // With no predecessor the new layer becomes the front.
                        currentFrontLayer = newLayer;
                    }
                }
            }
            return currentFrontLayer;
        }

        private static IEnumerable<Type> LoadAssembly(Assembly assembly)
        {
            if (!IsAssemblySigned(assembly))
            {
                yield break;
            }
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (!type.IsAbstract && type.IsSubclassOf(typeof(ExecutionLayer)))
                {
                    ConstructorInfo[] constructors = type.GetConstructors();
                    foreach (ConstructorInfo constructor in constructors)
                    {
                        ParameterInfo[] parameters = constructor.GetParameters();
                        // Requiring a public constructor taking exactly one ExecutionLayer matches
                        // the Activator call in Load.
                        if (parameters.Length == 1 && parameters[0].ParameterType == typeof(ExecutionLayer))
                        {
                            yield return type;
                            break;
                        }
                    }
                }
            }
        }

        internal static bool IsAssemblySigned(Assembly asm)
        {
            // Accepts only a non-empty key that is byte-for-byte equal to the executing assembly's
            // own key.
            byte[] asmKey = asm.GetName().GetPublicKey();
            if(asmKey.Length == 0)
                return false;
            Assembly executeAssembly = Assembly.GetExecutingAssembly();
            byte[] currentKey = executeAssembly.GetName().GetPublicKey();
            if(currentKey == null || asmKey.Length != currentKey.Length)
                return false;
            for(int keyIndex = 0; keyIndex < asmKey.Length; ++keyIndex)
                if(asmKey[keyIndex] != currentKey[keyIndex])
                    return false;
            return true;
        }
    }
}
