using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one global world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a scene from nothing, as the example does, with a fresh save.
/// </summary>
public static class Play {
    public static void Start(string scene, bool freshSave = true) {
        Engine.Reset();
        if (freshSave)
            FreshSave();
        Program.Load(scene);
    }

    /// <summary>
    /// Starts stage w1s1 (or the one named) with the player in the given form, standing on the ground.
    /// </summary>
    public static PlayerController Stage(PlayerCharacterState form, string scene = "w1s1") {
        FreshSave();
        Program.StartStage(form, scene);
        return PlayerController.instance;
    }

    static void FreshSave() {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests");
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);
    }

    public static string Scene { get { return SceneManager.GetActiveScene().name; } }
}

/// <summary>
/// Every test ends with no exception thrown by the game's code.
/// </summary>
public abstract class GameTest : IDisposable {
    public void Dispose() {
        Assert.Empty(Engine.Exceptions);
    }
}
