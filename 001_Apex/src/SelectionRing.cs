using UnityEngine;

/// <summary>
/// The ring shown under a party hero (selected or not), a targeted enemy or a barrier. Its type says
/// which ring shows; NONE hides it.
/// </summary>
public class SelectionRing : MonoBehaviour
{
    public enum Type
    {
        NONE,
        HERO_UNSELECTED,
        HERO_SELECTED,
        ENEMY_SELECTED
    }

    public Type RingType { get; private set; }

    /// <summary>
    /// Makes a ring on its own object; the caller parents it to what it marks.
    /// </summary>
    public static SelectionRing Create(Type type)
    {
        SelectionRing ring = new GameObject("Selection Ring").AddComponent<SelectionRing>();
        ring.SetType(type);
        return ring;
    }

    public void SetType(Type type)
    {
        RingType = type;
        gameObject.SetActive(type != Type.NONE);
    }
}
