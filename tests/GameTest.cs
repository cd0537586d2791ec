using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a reset stand-in with the start's scenes registered, and reads what was printed.
public abstract class GameTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();
    protected WaveManager wm;
    protected PlayerMovement player;

    protected GameTest()
    {
        Engine.Reset();
        UnityEngine.Random.InitState(3);
        Scenes.Register();
        Console.SetOut(log);
    }

    public void Dispose() => Console.SetOut(console);

    protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    protected static T[] FindAll<T>() where T : Object => Object.FindObjectsOfType<T>();
    protected static void Run(float seconds) => Engine.Run(seconds);

    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Engine.Run(3 / 60f);
    }

    // Runs frames until the condition holds, failing after the given seconds.
    protected static void RunUntil(Func<bool> done, float seconds = 10f)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++)
        {
            Engine.Frame();
        }
        Assert.True(done(), "timed out");
    }

    // Loads the arena; setup may change the wave manager before it starts.
    protected void Arena(Action<WaveManager> setup = null, bool waves = true)
    {
        SceneManager.LoadScene("Arena");
        Engine.Frame();
        wm = Find<WaveManager>();
        player = Find<PlayerMovement>();
        wm.minTimeBetweenBuffs = wm.maxTimeBetweenBuffs = 1000f;
        wm.enabled = waves;
        setup?.Invoke(wm);
        Engine.Run(2 / 60f);
    }

    // Cuts the first wave down to count enemies of the named prefab, spawned at the given point.
    protected static void Only(WaveManager wm, string prefab, int count, Vector3 at)
    {
        WaveManager.Wave wave = wm.normalModeWaves[0];
        wave.enemies = wave.enemies.Where(e => e.enemyPrefab.name == prefab).ToList();
        wave.enemies.ForEach(e => e.maxCount = count);
        foreach (Transform point in wm.spawnPoints)
        {
            point.position = at;
        }
    }

    protected static GameObject Prefab(WaveManager wm, string name) =>
        wm.normalModeWaves.SelectMany(w => w.enemies.Select(e => e.enemyPrefab).Append(w.bossPrefab)).First(p => p.name == name);

    protected static void AssertNear(Vector3 expected, Vector3 actual, float within) =>
        Assert.True(Vector3.Distance(expected, actual) <= within, $"expected {expected}, got {actual}");
}
