// Stands in for EZGUI's sprite base (SpriteRoot) and its plain sprites, SimpleSprite and PackedSprite:
// a sprite's size, colour and texture area, as plain values (nothing is drawn).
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
    public Texture2D texture;
    public Vector2 pixelDimensions;
    public Vector2 lowerLeftPixel;

    public void SetTexture(Texture2D tex)
    {
        texture = tex;
    }

    public void SetPixelDimensions(int x, int y)
    {
        pixelDimensions = new Vector2(x, y);
    }

    public void SetLowerLeftPixel(int x, int y)
    {
        lowerLeftPixel = new Vector2(x, y);
    }
}

public class PackedSprite : SpriteRoot
{
}
