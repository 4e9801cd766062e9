// Stands in for UnityEngine.Resources: assets loaded by path from <app folder>/Resources/<path>.<any
// extension> (the build copies the game's Resources folders there); null when missing, as in Unity.
// A TextAsset is the file's contents; a GameObject is a prefab (Prefabs.cs); stand-ins for other
// asset types add a loader to Loaders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Loaders for asset types other than TextAsset, by the type they make: each takes the path and returns the asset or null.</summary>
        internal static readonly Dictionary<Type, Func<string, Object>> Loaders = new Dictionary<Type, Func<string, Object>>
        {
            { typeof(GameObject), Prefabs.Load },
        };

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var loader in Loaders)
            {
                if (systemTypeInstance.IsAssignableFrom(loader.Key))
                {
                    var asset = loader.Value(path);
                    if (asset != null)
                    {
                        return asset;
                    }
                }
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                var file = FindFile(path);
                return file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            return null;
        }

        /// <summary>The file under the Resources folder for an asset path (any extension), or null.</summary>
        internal static string FindFile(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (var file in Directory.GetFiles(folder, Path.GetFileName(full) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full) && !file.EndsWith(".meta"))
                {
                    return file;
                }
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }
}
