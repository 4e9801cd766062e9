// The Player's commands for what the device does around the game: `pause` and `resume` send
// OnApplicationPause as when the app goes to the background and back, `quality [LOW|MEDIUM|HIGH|AUTO]`
// prints or sets the game's quality level (Quality, kept in PlayerPrefs), `objects` prints the scene's
// active objects with their components, `screenshot [message]` takes the main camera's picture and
// posts it to the player's Facebook photos (JalvoZaUtil.Screenshot); `buy <product id>` and `restore` go
// to the app store through the ProductPurchaser, and `promo <id> <code>` grants the account a promo whose
// code is right.
using System;
using System.Collections;
using System.Linq;
using ClientSDK.Renrevel;
using UnityEngine;

public static class DeviceCommands
{
    public static void Quality(string[] words)
    {
        if (words.Length > 0)
        {
            global::Quality.Level = (Quality.GameQuality)Enum.Parse(typeof(Quality.GameQuality), words[0], true);
        }
        Console.WriteLine("quality: " + global::Quality.Level + (global::Quality.IsAutomatic ? " (automatic)" : ""));
    }

    public static void Objects(string[] words)
    {
        Console.WriteLine("--- objects (frame " + Time.frameCount + ") ---");
        foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeInHierarchy))
        {
            Print(root, "");
        }
    }

    public static void Screenshot(string[] words)
    {
        var host = UnityEngine.Object.FindObjectOfType<MonoBehaviour>();
        host.StartCoroutine(SnapAndPost(host, new JalvoZaUtil.Screenshot(), string.Join(" ", words)));
    }

    private static IEnumerator SnapAndPost(MonoBehaviour host, JalvoZaUtil.Screenshot screenshot, string message)
    {
        yield return host.StartCoroutine(screenshot.Snap(message));
        screenshot.PostPhoto();
    }

    public static void Buy(string[] words)
    {
        var purchaser = UnityEngine.Object.FindObjectOfType<ProductPurchaser>();
        purchaser.StartCoroutine(WaitAndPrint(purchaser, ProductPurchaser.Purchase(Product.GetProduct(words[0]))));
    }

    private static IEnumerator WaitAndPrint(MonoBehaviour host, AsyncRoutine<ProductPurchase> purchase)
    {
        yield return host.StartCoroutine(purchase);
        Console.WriteLine("purchase of " + purchase.Value.ProductId + ": " + purchase.Value.Result
            + "; bought: " + Account.Instance.PrivateData.PurchaseLog.HasPurchasedProduct(purchase.Value.ProductId));
    }

    public static void Restore(string[] words)
    {
        UnityEngine.Object.FindObjectOfType<ProductPurchaser>().RestorePurchases();
    }

    public static void Promo(string[] words)
    {
        if (PromoCodes.IsCodeForId(words[0], words[1]))
        {
            Account.Instance.PrivateData.GrantPromo(words[0]);
        }
        Console.WriteLine("promo " + words[0] + ": " + (Account.Instance.PrivateData.HasPromo(words[0]) ? "granted" : "not granted"));
    }

    private static void Print(Transform transform, string indent)
    {
        var components = transform.gameObject.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name);
        var scale = transform.localScale == Vector3.one ? "" : " scale " + transform.localScale;
        Console.WriteLine(indent + transform.name + " [" + string.Join(", ", components) + "]" + scale);
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                Print(child, indent + "  ");
            }
        }
    }
}
