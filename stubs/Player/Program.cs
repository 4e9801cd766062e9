// The Unity player stand-in: the start program. It registers the scene builders, loads the scene named
// on the command line (default Launch) through Application.LoadLevel, runs frames at 60 a second with
// the log on the console, and runs the commands typed on standard input between frames until `quit` or
// the end of input.
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        SceneBuilders.Register();
        Application.LoadLevel(args.Length > 0 ? args[0] : Scenes.Launch.ToString());

        var lines = new ConcurrentQueue<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = System.Console.In.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            lines.Enqueue("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        EngineLoop.RunUntil(() => Time.frameCount > 0 && Commands.RunPending(lines), float.PositiveInfinity, true);
        EngineLoop.Quit();
        System.Console.WriteLine("Player ended after " + Time.frameCount + " frames.");
        return 0;
    }
}
