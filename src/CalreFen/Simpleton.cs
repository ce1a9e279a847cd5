/*
 * Gives any MonoBehaviour type T a static Instance that, on first read, finds the scene object of
 * that type and caches it in a static field. Statics are per constructed generic type, so each T
 * has its own cache and lock. It logs an error when none or several exist, and yields null while
 * applicationIsQuitting is true.
 */
using UnityEngine;

namespace CalreFen
{
    public  class Simpleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static bool applicationIsQuitting = false;
        static object _lock = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (applicationIsQuitting)
                {
                    return null;
                }


                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = (T)FindObjectOfType(typeof(T));

                        // With several present, the one FindObjectOfType returned is still cached
                        // and handed back after the error.
                        if (FindObjectsOfType(typeof(T)).Length > 1)
                        {
                            Debug.LogError("More that one Simpleton in scene!");
                            return _instance;
                        }

                        if (_instance == null)
                        {
                            Debug.LogError("No Simpleton in the scene!");
                        }
                    }

                    return _instance;
                }
            }
        }

        public void OnDestroy()
        {
        }
    }
}
