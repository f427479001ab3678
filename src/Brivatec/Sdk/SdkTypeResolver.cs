using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Scans assemblies once, in the static constructor. Assemblies loaded after first use are
    /// never seen by any lookup.
    /// </summary>
    public static class SdkTypeResolver
    {
        private static readonly TypeDictionary<string, Type> typeCache = new TypeDictionary<string, Type>();
        private static readonly TypeDictionary<Type, Type[]> inheritsCache = new TypeDictionary<Type, Type[]>();

        public static Assembly[] Assemblies { get; private set; } 
        public static Type[] Types { get; private set; }

        static SdkTypeResolver()
        {
            var typeList = new List<Type>();
            Dictionary<string, Assembly> assembliesMap = new Dictionary<string, Assembly>();
            Assembly sdkClientAssembly = typeof(SdkTypeResolver).Assembly;
            Assembly sdkServerAssembly = typeof(IGameEntryPoint).Assembly;

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies().Distinct().ToArray();
            // Only the SDK client and server assemblies, plus any whose full name contains "Brivatec"
            // in any case, are scanned.
            foreach (var assembly in assemblies.Where(a => a.Equals(sdkClientAssembly) || a.Equals(sdkServerAssembly) || a.FullName.IndexOf ("Brivatec", StringComparison.InvariantCultureIgnoreCase) >= 0))
            {
                if (assembliesMap.ContainsKey(assembly.FullName))
                {
                    // Throwing here fails the type initializer, so every later use of this class
                    // throws TypeInitializationException.
                    throw new SdkException("We have found two versions of game assemblies, this scenario is not supported");
                }
                // Recorded before GetTypes, so an assembly whose types fail to load still appears
                // in Assemblies but adds no types.
                assembliesMap.Add(assembly.FullName, assembly);
                try
                {
                    var types = assembly.GetTypes();
                    foreach (var t in types.Where(t => !String.IsNullOrEmpty(t.FullName)))
                    {
                        // The first type with a given full name wins the name lookup; later
                        // duplicates still go into Types.
                        typeCache.TryAdd(t.FullName, t);
                        typeList.Add(t);
                    }
                }
                catch (System.Reflection.ReflectionTypeLoadException)
                {
                    continue;
                }
                catch (Exception)
                {
                    continue;
                }
            }

            Types = typeList.ToArray();
            Assemblies = assembliesMap.Values.ToArray();
        }

        public static Type[] ResolveInherited<T>()
        {
            Type t = typeof(T);
            // Computed once per T and cached. Types is fixed after startup, so the cached array
            // does not go stale.
            return inheritsCache.GetOrAdd(t, Types.Where(a => a != t && t.IsAssignableFrom(a)).ToArray());
        }

        public static bool TryResolve(string typeName, out Type type)
        {
            return typeCache.TryGetValue(typeName, out type);
        }

        public static Type Resolve(string typeName)
        {
            Type t;
            if (typeCache.TryGetValue(typeName, out t)) {
                return t;
            }

            return null;
        }

        public static Type Resolve<T>(string typeName, bool ignoreAbstracts = true)
        {
            Type t = Resolve(typeName);
            // An unknown name gives null here, because IsAssignableFrom(null) is false.
            if (typeof(T).IsAssignableFrom(t) && (!ignoreAbstracts || !t.IsAbstract)) {
                return t;
            }
                
            return null;
        }

        public static bool ContainsType(string fullName)
        {
            return typeCache.ContainsKey(fullName);
        }

        // A small dictionary than does nothing if we add a key that already exists
        private sealed class TypeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
        {
            public TypeDictionary() {}

            /// <summary>
            /// Returns false instead of throwing when the key already exists.
            /// </summary>
            internal bool TryAdd(TKey key, TValue value)
            {
                if (ContainsKey(key)) {
                    return false;
                }
                try {
                    Add(key, value);
                    return true;
                } catch {
                    return false;
                }
            }

            public TValue GetOrAdd(TKey key, TValue value)
            {
                if (!ContainsKey(key)) {
                    Add(key, value);
                }

                return this[key];
            }
        }
    }
}
