// Stands in for EZGUI's SpriteText: a text label. It holds its text and colour (nothing is drawn); the
// Player's `screen` command prints the texts of the active ones.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;

    public string Text
    {
        get { return text; }
        set { text = value; }
    }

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
