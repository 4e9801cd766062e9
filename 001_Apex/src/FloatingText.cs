using UnityEngine;

/// <summary>
/// Short texts that float over the world for a moment: damage and healing numbers, crafting notices,
/// a hero's remarks. The category (hero_damage, zombien_damage, health, resource) names the look.
/// </summary>
public class FloatingText : MonoSingleton<FloatingText>
{
    /// <summary>
    /// Seconds a text stays.
    /// </summary>
    public float Lifetime = 1.5f;

    public Color CriticalColor = new Color(1f, 0.8f, 0f);

    public void Display(string category, string text, Vector3 position, bool critical = false)
    {
        GameObject go = new GameObject(category);
        go.transform.parent = transform;
        go.transform.position = position;

        SpriteText label = go.AddComponent<SpriteText>();
        label.Text = text;
        if (critical)
        {
            label.SetColor(CriticalColor);
        }

        Destroy(go, Lifetime);
    }
}
