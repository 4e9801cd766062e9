// The Player's typed commands: each line of standard input is a command name and its words, run
// between frames. Add a command by putting its name and handler in Table.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Commands
{
    /// <summary>The command table: a command's name, and its handler, which gets the words after the name.</summary>
    public static readonly Dictionary<string, Action<string[]>> Table = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase)
    {
        { "quit", words => Quitting = true },
        { "frames", words => WaitFrames = int.Parse(words[0]) },
        { "press", ScreenCommands.Press },
        { "screen", ScreenCommands.Screen },
        { "pause", words => EngineLoop.Pause(true) },
        { "resume", words => EngineLoop.Pause(false) },
        { "quality", DeviceCommands.Quality },
        { "objects", DeviceCommands.Objects },
        { "screenshot", DeviceCommands.Screenshot },
        { "buy", DeviceCommands.Buy },
        { "restore", DeviceCommands.Restore },
        { "promo", DeviceCommands.Promo },
        { "key", words => Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), words[0], true), words.Length > 1 ? int.Parse(words[1]) : 1) },
        { "axis", words => Input.SetAxis(words[0], float.Parse(words[1], CultureInfo.InvariantCulture), words.Length > 2 ? int.Parse(words[2]) : 1) },
        { "tap", GestureCommands.Tap },
        { "drag", GestureCommands.Drag },
        { "twist", GestureCommands.Twist },
        { "pinch", GestureCommands.Pinch },
        { "hold", GestureCommands.Hold },
    };

    /// <summary>Set by `quit` (and by the end of input): the Player ends.</summary>
    public static bool Quitting;

    /// <summary>Set by `frames N`: the next commands wait until N frames have run.</summary>
    public static int WaitFrames;

    /// <summary>Runs one command line; an unknown command or a failing one is reported on the console.</summary>
    public static void Run(string line)
    {
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        Action<string[]> handler;
        if (!Table.TryGetValue(words[0], out handler))
        {
            Console.WriteLine("Unknown command: " + words[0] + " (commands: " + string.Join(", ", Table.Keys) + ")");
            return;
        }
        try
        {
            handler(words[1..]);
        }
        catch (Exception e)
        {
            Console.WriteLine(words[0] + " failed: " + e.Message);
        }
    }

    /// <summary>Called between frames: counts down a `frames` wait, else runs the queued lines until one waits or quits. True when the Player should end.</summary>
    public static bool RunPending(ConcurrentQueue<string> lines)
    {
        if (WaitFrames > 0)
        {
            WaitFrames--;
            return false;
        }
        string line;
        while (!Quitting && WaitFrames == 0 && lines.TryDequeue(out line))
        {
            Run(line);
        }
        return Quitting;
    }
}
