/*
 * Gives one shared DialogManager: Instance caches the first one found in the scene, or
 * instantiates the "Prefabs/Dialog Manager" resource when none exists, and the animation hooks end
 * at once.
 */
using System.Collections;

using ClientSDK.Renrevel;

using UnityEngine;

public class DialogManager : ViewManager {

    private static DialogManager s_instance;

    public static DialogManager Instance {
        get {
            if (s_instance==null) {
                DialogManager[] instances = FindObjectsOfType<DialogManager>();

                // Several instances only log an error; the first one returned is kept.
                if (instances.Length>1) {
                    Debug.LogError("More than one instance of DialogManager was found!!");
                }

                if (instances.Length>0) {
                    s_instance = instances[0];
                }
                else {
                    GameObject prefab = Resources.Load<GameObject>("Prefabs/Dialog Manager");
                    GameObject go     = (GameObject)Instantiate(prefab);
                    s_instance = go.GetComponent<DialogManager>();
                }
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Both hooks yield break, so views show and hide with no transition.
    /// </summary>
    public override IEnumerator AnimateIn(BaseViewAbstract view) {
        yield break;
    }

    public override IEnumerator AnimateOut(BaseViewAbstract view) {
        yield break;
    }
}
