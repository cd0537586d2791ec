using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The title menu. Its buttons start the game in a mode; the endless button shows only once the
/// game has been beaten.
/// </summary>
public class TitleScreenUI : MonoBehaviour
{
    public GameObject endlessButton;
    public string gameScene = "Arena";

    void Start()
    {
        endlessButton.SetActive(PlayerPrefs.HasKey("BeatGame"));
    }

    public void SetCanvasToCamera()
    {
        Canvas canvas = GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = Camera.main;
    }

    /// <summary>
    /// Mode is "Normal" or "Endless"; WaveManager reads it when the game scene starts.
    /// </summary>
    public void StartGame(string mode)
    {
        PlayerPrefs.SetString("GameMode", mode);
        SceneManager.LoadScene(gameScene);
    }
}
