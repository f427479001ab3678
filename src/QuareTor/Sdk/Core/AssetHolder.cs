using UnityEngine;

namespace QuareTor.Sdk.Core
{
    /// <summary>
    /// A settings asset with one instance, loaded from Resources under the name of its type. When
    /// no asset is found, an empty instance is created, so Instance is never null.
    /// </summary>
    public abstract class AssetHolder<T> : ScriptableObject where T : AssetHolder<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Resources.Load<T>(typeof(T).Name);

                    if (s_instance == null)
                    {
                        s_instance = CreateInstance<T>();
                    }
                }

                return s_instance;
            }
        }
    }
}
