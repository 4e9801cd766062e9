using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine's state is static: each test starts from a reset engine, with PlayerPrefs in a folder of its own.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string PrefsFolder = Path.Combine(Path.GetTempPath(), "zombiens-test-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("ZOMBIENS_PREFS_DIR", PrefsFolder);
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(PrefsFolder))
        {
            Directory.Delete(PrefsFolder, true);
        }
    }
}
