// The Player's commands for what is on screen: `press <button name>` touches an EZGUI button as a finger
// would (its input delegates get PRESS then TAP, and the tap calls the method wired to it), and `screen`
// prints the dialog shown, the texts of every active SpriteText grouped by their top object, the
// buttons that can be pressed, and in a session its world (WorldScreen).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class ScreenCommands
{
    /// <summary>Presses the active button whose name (or the end of whose path, such as "Dialog/Ok") is given; the newest one when several match.</summary>
    public static void Press(string[] words)
    {
        var name = string.Join(" ", words);
        var buttons = UnityEngine.Object.FindObjectsOfType<AutoSpriteControlBase>();
        var button = buttons.LastOrDefault(b => b.name == name || PathOf(b.transform).EndsWith("/" + name));
        if (button == null)
        {
            Console.WriteLine("No active button named '" + name + "' (buttons: " + string.Join(", ", buttons.Select(b => b.name)) + ")");
            return;
        }
        Console.WriteLine("press " + PathOf(button.transform));
        var ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
        button.OnInput(ref ptr);
        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        button.OnInput(ref ptr);
    }

    /// <summary>Prints what is on screen.</summary>
    public static void Screen(string[] words)
    {
        Console.WriteLine("--- screen (frame " + Time.frameCount + ") ---");
        var manager = UnityEngine.Object.FindObjectOfType<DialogManager>();
        var view = manager == null ? null : manager.CurrentView;
        Console.WriteLine("dialog: " + (view == null ? "none" : view.GetType().Name + " (" + PathOf(view.transform) + ")"));
        // A label scaled to nothing (a closed menu) is not seen.
        foreach (var group in UnityEngine.Object.FindObjectsOfType<SpriteText>().Where(t => t.transform.lossyScale.x != 0f).GroupBy(t => t.transform.root))
        {
            Console.WriteLine("[" + group.Key.name + "]");
            foreach (var label in group)
            {
                var path = PathOf(label.transform);
                path = path.Length > group.Key.name.Length ? path.Substring(group.Key.name.Length + 1) : path;
                Console.WriteLine("  " + path + ": " + Plain(label.Text).Replace("\n", "\n    "));
            }
        }
        var buttons = UnityEngine.Object.FindObjectsOfType<AutoSpriteControlBase>().Where(b => b.transform.lossyScale.x != 0f).Select(b =>
        {
            var toggle = b as UIStateToggleBtn;
            return b.name + (toggle != null ? "=" + toggle.StateName : "") + (b.controlIsEnabled ? "" : " (off)");
        });
        Console.WriteLine("buttons: " + string.Join(", ", buttons));
        WorldScreen.Print();
    }

    private static string PathOf(Transform transform)
    {
        var names = new List<string>();
        for (var t = transform; t != null; t = t.parent)
        {
            names.Insert(0, t.name);
        }
        return string.Join("/", names);
    }

    /// <summary>The text without the colour codes (as Color.ToString writes them) that SpriteText shows as colour.</summary>
    private static string Plain(string text)
    {
        return Regex.Replace(text ?? "", @"RGBA\([^)]*\)", "");
    }
}
