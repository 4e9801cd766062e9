// Stands in for UnityEngine.LayerMask: layer names and masks. Unity keeps the names in the project's
// settings; here they are the table below: Unity's built-in layers, then the game's (Constants.Layers
// and the tutorial's) from layer 8 on.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Collision_Level", "Collision_Level_Structure", "Collision_Level_Detail", "Collision_Defense",
            "Collision_Hero", "Collision_Zombien", "Collision_Item", "Collision_ProjectileHero",
            "Collision_ProjectileZombien", "Dialogs", "Input_Targetable", "Tutorial",
        };

        /// <summary>The layer's index, or -1 for a name that is no layer.</summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(s_names, layerName);
        }

        /// <summary>The mask with the named layers' bits set; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
