// Stands in for EZGUI's UIScrollList and UIListItemContainer: a list that makes its items from a prefab,
// as children of itself, and lines them up one under another (nothing scrolls or is drawn).
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
    /// <summary>The distance between two items' positions.</summary>
    public float itemSpacing;

    private readonly List<UIListItemContainer> _items = new List<UIListItemContainer>();

    /// <summary>Makes an item from the prefab (which holds a UIListItemContainer) at the end of the list.</summary>
    public UIListItemContainer CreateItem(GameObject prefab)
    {
        var go = (GameObject)Instantiate(prefab);
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        var item = go.GetComponent<UIListItemContainer>();
        _items.Add(item);
        return item;
    }

    public void RepositionItems()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].transform.localPosition = new Vector3(0f, -i * itemSpacing, 0f);
        }
    }
}

public class UIListItemContainer : MonoBehaviour
{
}
