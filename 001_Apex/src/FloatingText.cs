using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Short texts that float over the world for a moment: damage and healing numbers, crafting notices,
/// a hero's remarks. The category names the look (hero_damage, zombien_damage, health, resource).
/// </summary>
public class FloatingText : MonoSingleton<FloatingText>
{
    public class Entry
    {
        public string Category;
        public string Text;
        public Vector3 Position;
        public bool Critical;
        public float Expires;
    }

    /// <summary>
    /// Seconds a text stays.
    /// </summary>
    public float Lifetime = 1.5f;

    private List<Entry> _showing = new List<Entry>();

    /// <summary>
    /// The texts showing now, oldest first.
    /// </summary>
    public Entry[] Showing
    {
        get { return _showing.ToArray(); }
    }

    public void Display(string category, string text, Vector3 position, bool critical = false)
    {
        _showing.Add(new Entry {Category = category, Text = text, Position = position, Critical = critical, Expires = Time.time + Lifetime});
    }

    void Update()
    {
        _showing.RemoveAll(x => x.Expires <= Time.time);
    }
}
