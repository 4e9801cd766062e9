// Builds the intro slideshow scene (a test scene here: the Launch scene shows its own logo screen, the
// IntroSequence): the IntroController with its six images, which ends in MainMenu.
using UnityEngine;

public static class IntroScene
{
    public const string Name = "Intro";

    public static void Build()
    {
        var intro = new GameObject("Intro").AddComponent<IntroController>();
        var images = new SimpleSprite[6];
        for (int i = 0; i < images.Length; i++)
        {
            images[i] = new GameObject("Image_" + (i + 1)).AddComponent<SimpleSprite>();
            images[i].transform.parent = intro.transform;
            images[i].gameObject.AddComponent<SpriteText>().Text = "Intro image " + (i + 1);
        }
        intro.Image_1 = images[0];
        intro.Image_2 = images[1];
        intro.Image_3 = images[2];
        intro.Image_4 = images[3];
        intro.Image_5 = images[4];
        intro.Image_6 = images[5];
    }
}
