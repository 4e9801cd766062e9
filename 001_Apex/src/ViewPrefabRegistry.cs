/*
 * Indexes the view prefabs listed in Prefabs so ViewManager can fetch one by an enum-style label.
 * Awake fills _prefabMap keyed by prefab name and _enumMap keyed by that name turned into an
 * upper-case label, which GetDialogPrefab reads.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

[RequireComponent(typeof(ViewManager))]
public class ViewPrefabRegistry : MonoBehaviour {

    private Dictionary<string, GameObject> _enumMap;
    private Dictionary<string, GameObject> _prefabMap;
    private string _system;

    public List<GameObject> Prefabs = new List<GameObject>();

    public void AddPrefab(GameObject prefab) {
        BaseViewAbstract dialog = prefab.GetComponent<BaseViewAbstract>();
        if (dialog == null) { return; }
    }

    public void RemovePrefabAt(int index) {

    }

    private void RewriteDialogTypes() {

    }

    public void Awake() {
        _prefabMap = new Dictionary<string, GameObject>();
        // Dictionary.Add throws if two prefabs share a name, or if two names give the same label.
        foreach (GameObject prefab in Prefabs) {
            if (prefab != null) {
                _prefabMap.Add(prefab.name, prefab);
            }
        }

        _enumMap = new Dictionary<string, GameObject>();
        foreach(GameObject prefab in Prefabs) {
            if (prefab != null) {
                string key = GetDialogEnumLabel(prefab.name);
                _enumMap.Add(key, prefab);
            }
        }
    }

    public GameObject GetDialogPrefab(string dialog) {
        // An unknown label throws KeyNotFoundException.
        return _enumMap[dialog];
    }

    private string GetDialogEnumLabel(string val) {

        // Inserts "_" where lower case meets upper case and before the last capital of an acronym,
        // absorbing spaces there: "HUDPopup" gives "HUD_POPUP", "Confirm Purchase" gives
        // "CONFIRM_PURCHASE".
        string pattern =
             @"(?:(?<=[a-z])\s*(?=[A-Z]))|(?:(?<=[A-Z])\s*(?=[A-Z][a-z]))";

        // Create a Regex  
        Regex rg = new Regex(pattern);
        return rg.Replace(val, "_").ToUpper();
    }
}
