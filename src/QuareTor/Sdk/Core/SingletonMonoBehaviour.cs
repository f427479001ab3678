using UnityEngine;

namespace QuareTor.Sdk.Core
{
    /// <summary>
    /// A MonoBehaviour with one instance. Instance finds the component in the loaded objects, or
    /// creates it on a new persistent GameObject named after the type on first use.
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                // A destroyed instance compares equal to null, so it is looked up or created again.
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();
                }

                if (s_instance == null)
                {
                    // The object starts inactive so that Awake runs only once Instance already
                    // returns the new component.
                    var go = new GameObject(typeof(T).Name);
                    go.SetActive(false);
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<T>();
                    go.SetActive(true);
                }

                return s_instance;
            }
        }
    }
}
