using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts each test on a fresh scene, clock and input, with saved data in a folder of its own.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "magicski-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        FrameLoop.Reset();
        Directory.CreateDirectory(DataFolder);
        Application.persistentDataPath = DataFolder;
    }

    public virtual void Dispose()
    {
        FrameLoop.Reset();
        Directory.Delete(DataFolder, true);
    }
}
