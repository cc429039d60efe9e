/*
 * Gives a MonoBehaviour type a single instance that is found or created on first use and survives
 * scene loads. The first Instance access searches active objects and keeps the first match. It
 * destroys any extra components of that type. It creates a new GameObject only when none exists.
 */
using UnityEngine;
using System.Diagnostics;

namespace CoreFramework
{
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                    Spawn();

                return s_instance;
            }
        }

        private static void Spawn()
        {
            var objs = FindObjectsOfType(typeof(T)) as T[];

            if (objs.Length == 0)
            {
                // The new object is named after the type without its namespace, e.g.
                // "CoreFramework.AudioManager" gives "AudioManager".
                string[] names = typeof(T).ToString().Split('.');
                string name = names[names.Length - 1];

                GameObject go = new GameObject(name);
                s_instance = go.AddComponent<T>();

                UnityEngine.Debug.LogWarning("New MonoSingleton created: " + name);
            }
            else
            {
                s_instance = objs[0];

                if (objs.Length > 1)
                {
                    for (int i = 1; i < objs.Length; i++)
                        DestroyImmediate(objs[i]);
                }
            }

            DontDestroyOnLoad(s_instance.gameObject);
        }
    }
}
