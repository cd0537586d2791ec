/*
 * Runs the pause menu: Escape toggles pause, which freezes time and shows the menu, and the menu
 * switches between a pause screen and a settings screen. The volume sliders are loaded from and
 * saved to PlayerPrefs under "mus_volume" and "sfx_volume", and their values are pushed to the
 * MusicSoundSync found in the scene. Scene changes go through a coroutine that clears the current
 * scene before loading the next one asynchronously.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PauseMenuUI : MonoBehaviour
{

    public GameObject menu;
    public bool pause;
    public PlayerMovement player;

    public GameObject PauseScreen;
    public GameObject SettingsScreen;

    public Slider SoundVolumeSlider;
    public Slider MusicVolumeSlider;

    private void Start()
    {
        if(MusicVolumeSlider != null)
        {
            // With no saved value the sliders show full volume, as the sound plays on a first run.
            MusicVolumeSlider.value = PlayerPrefs.GetFloat("mus_volume", 1f);
        }
        if (SoundVolumeSlider != null)
        {
            SoundVolumeSlider.value = PlayerPrefs.GetFloat("sfx_volume", 1f);
        }

    }
    public void ToMenu()
    {
        TransitionToScene("TitleMenu");
    }

    public void ChangeSceneWithOffset(int offset = 0)
    {
        // Offset 1 loads the next scene in build order; an out-of-range index yields no path, and
        // then the current scene stays.
        string scenePath = SceneUtility.GetScenePathByBuildIndex(SceneManager.GetActiveScene().buildIndex + offset);
        if (string.IsNullOrEmpty(scenePath)) return;

        TransitionToScene(scenePath);

    }
    
    public void Settings()
    {
        SettingsToggled(true);
    }
    public void BetterCallPause()
    {
        pause = !pause;
        // A time scale of 0 halts time-scaled movement and WaitForSeconds coroutines until the
        // next toggle.
        Time.timeScale = pause ? 0 : 1;
        menu.SetActive(pause);
    }
    public void SettingsToggled(bool amISettings)
    {
        if (amISettings)
        {
            PauseScreen.SetActive(false);
            SettingsScreen.SetActive(true);
        }
        else
        {
            PauseScreen.SetActive(true);
            SettingsScreen.SetActive(false);
        }
        // Both volumes are saved on every switch, in either direction.
        PlayerPrefs.SetFloat("sfx_volume", SoundVolumeSlider.value);
        PlayerPrefs.SetFloat("mus_volume", MusicVolumeSlider.value);

        PlayerPrefs.Save();
    }
    public void ChangeVolume(bool music)
    {
        if (music)
        {
            PlayerPrefs.SetFloat("mus_volume", MusicVolumeSlider.value);
            // SetVolume takes a sound flag, so music passes false; with no MusicSoundSync in the
            // scene only the saved value changes.
            FindAnyObjectByType<MusicSoundSync>()?.SetVolume(false, MusicVolumeSlider.value);
        }
        else
        {
            PlayerPrefs.SetFloat("sfx_volume", SoundVolumeSlider.value);
            FindAnyObjectByType<MusicSoundSync>()?.SetVolume(true, SoundVolumeSlider.value);
        }
        PlayerPrefs.Save();
    }
    void Update()
    {
        // Escape is ignored without a player, and while the player is in that one status.
        if (player != null && Input.GetKeyDown(KeyCode.Escape) && player.status != PlayerMovement.PlayerStatus.FUCKOFF)
        {
            BetterCallPause();
        }
    }
    
    public void TransitionToScene(string sceneName)
    {
        StartCoroutine(CleanupAndLoadScene(sceneName));
    }

    IEnumerator CleanupAndLoadScene(string sceneName)
    {
        CleanupCurrentScene();

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);

        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    void CleanupCurrentScene()
    {
        StopAllCoroutines();

        // Pausing the listener and stopping every source keeps sound from playing on through the
        // load.
        AudioListener.pause = true;
        AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in audioSources)
        {
            audioSource.Stop();
        }

        // Every object except this menu's own is destroyed; Destroy takes effect at the end of the
        // frame.
        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        foreach (GameObject obj in allObjects)
        {
            if (obj != gameObject)
            {
                Destroy(obj);
            }
        }

        // Resets time in case the game was paused, so the next scene does not start frozen.
        Time.timeScale = 1f;

        System.GC.Collect();

        AudioListener.pause = false;
    }
}
