// Stands in for EZGUI's sprite base (SpriteRoot) and its plain sprites, SimpleSprite and PackedSprite:
// a sprite's size and colour, as plain values (nothing is drawn).
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
    public float width;
    public float height;
    public Color color = Color.white;

    public Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    public void SetColor(Color c)
    {
        color = c;
    }
}

public class SimpleSprite : SpriteRoot
{
}

public class PackedSprite : SpriteRoot
{
}
