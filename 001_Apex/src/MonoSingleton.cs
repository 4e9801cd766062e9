/*
 * Base for scene components that should exist once: Instance finds an existing T in the scene on
 * first use, or creates a GameObject named after T that carries one, and caches the result until
 * that object is destroyed.
 */
using UnityEngine;

public abstract class MonoSingleton<T> : BaseScript
	where T : MonoSingleton<T>
{
    protected MonoSingleton() { }

    private static T s_instance;

    /// <summary>
    /// Returns Accessor for the Instance of this Singleton.
    /// </summary>
    public static T Instance
    {
        get
        {
            if ( s_instance == null )
            {
                var objs = FindObjectsOfType<T>();
                if ( objs.Length > 1 )
                {
                    Debug.LogError( "More than one instance of " + typeof( T ).Name + " was found!!" );
                }

                if ( objs.Length > 0 )
                {
                    s_instance = objs[ 0 ];
                }
                else
                {
                    var obj = new GameObject( typeof( T ).Name, typeof( T ) );
                    s_instance = obj.GetComponent<T>();
                }
            }

            return s_instance;
        }
    }

    public static bool HasInstance
    {
        // Reads the cache without searching or creating, so it stays false until Instance has been
        // used.
        get { return s_instance != null; }
    }

    /// <summary>
    /// Sets the Static Instance to NULL when this instance is destroyed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Only the cached instance clears the cache, so destroying a duplicate leaves the real
        // singleton in place.
        if ( this == s_instance )
        {
            s_instance = null;
        }
    }
}
