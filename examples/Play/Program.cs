// The start: does the engine's part on the stand-in. It loads the title, starts the chosen mode as its button
// does, and plays the arena as a player would, steering with the movement axes, putting the mouse on the
// nearest enemy and clicking every half second.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

string mode = args.Length > 0 ? args[0] : "Normal";
float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 60f;

Scenes.Register();
SceneManager.LoadScene(0);
Engine.Frame();
Console.WriteLine("Title screen");
// The title animation's intro events run as it plays.
Engine.Run(1f);

var title = Object.FindObjectOfType<TitleScreenUI>();
if (mode == "Endless" && !title.endlessButton.activeSelf)
{
    Console.WriteLine("Endless opens once the game is beaten.");
    return;
}
Console.WriteLine($"Pressed {mode}");
title.StartGame(mode);

int frames = (int)Math.Round(seconds * 60);
for (int f = 1; f <= frames; f++)
{
    float t = f / 60f;
    Input.SetAxis("Horizontal", Math.Sign(Math.Sin(t * 0.9)));
    Input.SetAxis("Vertical", Math.Sign(Math.Cos(t * 0.6)));
    var player = Object.FindObjectOfType<PlayerMovement>();
    var nearest = Object.FindObjectsOfType<HealthBarController>().Where(e => e is ICanBeDamaged && !(e is PlayerMovement))
        .OrderBy(e => player == null ? 0 : Vector3.Distance(e.transform.position, player.transform.position)).FirstOrDefault();
    if (nearest != null && Camera.main != null)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(nearest.transform.position);
    }
    if (f % 30 == 0)
    {
        Input.PressMouseButton(0);
    }
    Engine.Frame();

    if (f % 60 == 0)
    {
        var waves = Object.FindObjectOfType<WaveManager>();
        string scene = SceneManager.GetActiveScene().name;
        if (waves == null || player == null)
        {
            Console.WriteLine($"{t,4:F0}s  {scene}");
            continue;
        }
        var enemies = Object.FindObjectsOfType<HealthBarController>().OfType<ICanBeDamaged>().Where(e => !(e is PlayerMovement));
        Console.WriteLine($"{t,4:F0}s  {(waves.IsEndlessMode() ? "Endless" : "Normal")}  wave {waves.GetCurrentWave()}  " +
            $"enemies remaining {waves.GetEnemiesRemaining()} (hp {string.Join(", ", enemies.Select(e => e.hp))})  player hp {player.hp}");
    }
}

// As the engine does on quit.
PlayerPrefs.Save();
