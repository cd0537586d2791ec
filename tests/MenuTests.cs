/*
 * Drives the pause menu, title screen, music and sound sync, animation-event helpers, bubble
 * spawner and post-effect settings through scene loads and direct calls. Each test checks the
 * scene, time scale, PlayerPrefs keys and log lines they leave. Scenes load by name or build
 * index, with the arena at index 1 and You Win at index 2. Load runs three frames so the new
 * scene's objects have started. Sound is checked through "[Sound] play once" lines in log, and
 * music through the audio sources' flags. Several tests rely on the music sync object and
 * PlayerPrefs keys lasting from one scene into the next.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void EscapePausesAndResumesButNotOnceThePlayerIsDead()
    {
        // Each Escape press toggles pause: time scale goes to 0 with the menu shown, then back to
        // 1 with it hidden.
        Arena(waves: false);
        var menu = Find<PauseMenuUI>();
        Input.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(menu.menu.activeSelf);
        Input.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(menu.menu.activeSelf);

        // 100 damage kills the player from 10 hp. After that, Escape changes neither the time
        // scale nor the menu.
        player.Damage(100);
        Input.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(menu.menu.activeSelf);
    }

    [Fact]
    public void SettingsSwapScreensAndSlidersSetAndSaveTheVolumes()
    {
        Arena(waves: false);
        var menu = Find<PauseMenuUI>();
        var music = Find<MusicSoundSync>();
        Assert.Equal(1f, menu.MusicVolumeSlider.value);
        Assert.Equal(1f, menu.SoundVolumeSlider.value);

        // Settings swaps the pause screen for the settings screen. The saved music volume already
        // reads 1 at this point.
        menu.Settings();
        Assert.False(menu.PauseScreen.activeSelf);
        Assert.True(menu.SettingsScreen.activeSelf);
        Assert.Equal(1f, PlayerPrefs.GetFloat("mus_volume"));
        // ChangeVolume reads the matching slider, true for music and false for sound. It sets that
        // audio source and saves mus_volume or sfx_volume.
        menu.MusicVolumeSlider.value = 0.3f;
        menu.ChangeVolume(true);
        menu.SoundVolumeSlider.value = 0.6f;
        menu.ChangeVolume(false);
        Assert.Equal(0.3f, music.musicobject.volume);
        Assert.Equal(0.6f, music.soundobject.volume);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("mus_volume"));
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("sfx_volume"));
        // SettingsToggled(false) swaps back to the pause screen.
        menu.SettingsToggled(false);
        Assert.True(menu.PauseScreen.activeSelf);
        Assert.False(menu.SettingsScreen.activeSelf);

        // After the reload the sliders read back the saved 0.3 and 0.6, so the volumes carry over
        // through PlayerPrefs.
        Load("Arena");
        Assert.Equal(0.3f, Find<PauseMenuUI>().MusicVolumeSlider.value);
        Assert.Equal(0.6f, Find<PauseMenuUI>().SoundVolumeSlider.value);
    }

    [Fact]
    public void MenuButtonsLoadTheTitleWithTimeRunningOrTheNextSceneInBuildOrder()
    {
        Arena(waves: false);
        // Pausing first sets the time scale to 0, and ToMenu must put it back to 1 as it loads
        // TitleMenu.
        Find<PauseMenuUI>().BetterCallPause();
        Find<PauseMenuUI>().ToMenu();
        Engine.Frame();
        Assert.Equal("TitleMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);

        Arena(waves: false);
        // From the arena at build index 1, an offset of 1 loads index 2.
        Find<PauseMenuUI>().ChangeSceneWithOffset(1);
        Engine.Frame();
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);

        // Past the last scene the current one stays as it is.
        Load("Arena");
        // An offset of 5 points past the last build index. No load happens, the player is still
        // there and no exception is logged.
        Find<PauseMenuUI>().ChangeSceneWithOffset(5);
        Engine.Frame();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Find<PlayerMovement>());
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void FollowingMusicSyncLivesThroughLoadsAndActsOnTheRightSource()
    {
        // The sync object made in TitleMenu is carried into the arena, and the arena then holds
        // only that one instance.
        Load("TitleMenu");
        var sync = Find<MusicSoundSync>();
        Load("Arena");
        Assert.Same(sync, FindAll<MusicSoundSync>().Single());

        var clip = new AudioClip("tune");
        // SetVolume's flag is the other way round from ChangeVolume's: true sets the sound source
        // and false sets the music source.
        sync.SetVolume(true, 0.5f);
        sync.SetVolume(false, 0.2f);
        Assert.Equal(0.5f, sync.soundobject.volume);
        Assert.Equal(0.2f, sync.musicobject.volume);
        sync.PlayMusic(clip);
        Assert.True(sync.musicobject.isPlaying);
        Assert.Same(clip, sync.musicobject.clip);
        sync.PauseMusic();
        Assert.False(sync.musicobject.isPlaying);
        // ChangeMusic(null) leaves no clip, and PlayMusic still marks the source as playing.
        sync.ChangeMusic(null);
        sync.PlayMusic();
        Assert.True(sync.musicobject.isPlaying);
        Assert.Null(sync.musicobject.clip);
        sync.StopMusic();
        Assert.False(sync.musicobject.isPlaying);
        sync.MuteMusic(true);
        sync.MuteSound(true);
        Assert.True(sync.musicobject.mute && sync.soundobject.mute);
        // Muting does not stop PlaySound from logging. With a clip it logs that clip's name, and
        // without one it plays a clip named test. Neither call leaves the sound source playing.
        sync.PlaySound(clip);
        sync.PlaySound();
        Assert.Contains("[Sound] play once tune", log.ToString());
        Assert.Contains("[Sound] play once test", log.ToString());
        Assert.False(sync.soundobject.isPlaying);
    }

    [Fact]
    public void AnimationEventsPlayByKeyStartAnimatorsRemoveAndLoad()
    {
        // TitleMenu starts its looping title track on load.
        Load("TitleMenu");
        var events = Find<AnimScriptCollection>();
        var sync = Find<MusicSoundSync>();
        Assert.Equal("title", sync.musicobject.clip.name);
        Assert.True(sync.musicobject.isPlaying && sync.musicobject.loop);

        // StopLoopMusic stops playback, clears looping and drops the clip. SetMusic then sets a
        // clip by key without playing it.
        events.StopLoopMusic();
        Assert.False(sync.musicobject.isPlaying || sync.musicobject.loop);
        Assert.Null(sync.musicobject.clip);
        events.SetMusic("title");
        Assert.False(sync.musicobject.isPlaying);
        events.PlayMusic();
        Assert.True(sync.musicobject.isPlaying);
        events.StopMusic();
        Assert.False(sync.musicobject.isPlaying);
        events.MuteMusic();
        events.MuteSound();
        Assert.True(sync.musicobject.mute && sync.soundobject.mute);
        events.UnMuteMusic();
        events.UnMuteSound();
        Assert.False(sync.musicobject.mute || sync.soundobject.mute);
        // PlaySound plays once, seen through the log. LoopSound sets the sound source playing and
        // looping, StopSound only stops it, and StopLoopSound also clears the loop and the clip.
        events.PlaySound("title");
        Assert.Contains("[Sound] play once title", log.ToString());
        events.LoopSound("title");
        Assert.True(sync.soundobject.isPlaying && sync.soundobject.loop);
        events.StopSound();
        Assert.False(sync.soundobject.isPlaying);
        events.LoopSound("title");
        events.StopLoopSound();
        Assert.False(sync.soundobject.isPlaying || sync.soundobject.loop);
        Assert.Null(sync.soundobject.clip);
        // Clip keys are looked up in a dictionary, so an unknown key throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => events.PlaySound("missing"));

        // A disabled animator is placed in the events' map under the key dance, and StartAnimation
        // enables it by that key.
        var dancer = new GameObject("Dancer");
        dancer.AddComponent<Animator>().enabled = false;
        events.dumbShitHere = Scenes.Dictionary(("dance", dancer.GetComponent<Animator>()));
        events.StartAnimation("dance");
        Assert.True(dancer.GetComponent<Animator>().enabled);

        // Build index 2 is the You Win scene.
        events.LoadScene(2);
        Engine.Frame();
        Assert.Equal("You Win", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SplashEffectRemovesItselfAtItsEndEvent()
    {
        Arena(waves: false);
        // Spawning the bullet's hitbox prefab brings an AnimScriptCollection that exists after 0.1
        // seconds and has removed itself by 0.55.
        Object.Instantiate(player.bulletPrefab.GetComponent<Bullet>().hitboxPrefab, Vector3.zero, Quaternion.identity);
        Run(0.1f);
        AnimScriptCollection effect = Find<AnimScriptCollection>();
        Assert.NotNull(effect);
        Run(0.45f);
        Assert.True(effect == null);
    }

    [Fact]
    public void TitleSetsItsCanvasStartsTheChosenModeAndShowsEndlessOnceBeaten()
    {
        Load("TitleMenu");
        var title = Find<TitleScreenUI>();
        // The title canvas renders in camera space through the main camera. The endless button
        // stays hidden until the game has been beaten.
        var canvas = title.GetComponent<Canvas>();
        Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.renderMode);
        Assert.Same(Camera.main, canvas.worldCamera);
        Assert.False(title.endlessButton.activeSelf);

        // StartGame with Endless loads the arena in endless mode within three frames.
        title.StartGame("Endless");
        Engine.Run(3 / 60f);
        Assert.Equal("Arena", SceneManager.GetActiveScene().name);
        Assert.True(Find<WaveManager>().IsEndlessMode());

        // Loading You Win writes the BeatGame key and returns to TitleMenu within 3 seconds. There
        // the endless button is shown, and StartGame with Normal starts normal mode.
        Load("You Win");
        Assert.True(PlayerPrefs.HasKey("BeatGame"));
        Run(3f);
        Assert.Equal("TitleMenu", SceneManager.GetActiveScene().name);
        Run(0.1f);
        Assert.True(Find<TitleScreenUI>().endlessButton.activeSelf);
        Find<TitleScreenUI>().StartGame("Normal");
        Engine.Run(3 / 60f);
        Assert.False(Find<WaveManager>().IsEndlessMode());
    }

    [Fact]
    public void WinAnimationSetsARandomValueBelowOne()
    {
        Load("You Win");
        var random = Find<ShittyfuckingScriptjusttogetaRandomvalueONCEandsetitasanimationvalueSMH>();
        var animator = random.GetComponent<Animator>();
        // Shit sets the animator's random float anew. The first value plus five more, six in all,
        // must each lie from 0 to just under 1, and at least five must differ.
        var values = new HashSet<float> { animator.GetFloat("random") };
        for (int i = 0; i < 5; i++)
        {
            random.Shit();
            values.Add(animator.GetFloat("random"));
        }
        Assert.All(values, v => Assert.InRange(v, 0f, 0.99999f));
        Assert.True(values.Count > 4);
    }

    [Fact]
    public void BubblesSpawnInTheirBoxThenCircleBobDriftLeftAndGo()
    {
        Load("TitleMenu");
        var spawner = Find<RandomBubbleFucker>();
        BubbleShit[] bubbles = FindAll<BubbleShit>();
        // The spawner starts with three bubbles per numberOfInstances and adds three more each
        // spawnInterval. Each bubble uses the spawner's sorting order, and each start position
        // lies within 2.1 of the placement box.
        Assert.Equal(spawner.numberOfInstances * 3, bubbles.Length);
        Assert.All(bubbles, b => Assert.Equal(spawner.spriteOrderInLayer, b.GetComponent<SpriteRenderer>().sortingOrder));
        Bounds box = spawner.placementArea.bounds;
        Assert.All(bubbles, b => Assert.True(Vector3.Distance(box.ClosestPoint(b.startPosition), b.startPosition) < 2.1f));
        Run(spawner.spawnInterval);
        Assert.Equal(spawner.numberOfInstances * 3 + 3, FindAll<BubbleShit>().Length);

        BubbleShit bubble = bubbles[0];
        Vector3 before = bubble.transform.position;
        // Over one second a bubble moves left by leftwardSpeed, give or take twice circleRadius
        // for its circling. Its y stays within verticalRange and its z within circleRadius of the
        // start.
        Run(1f);
        Vector3 offset = bubble.transform.position - bubble.startPosition;
        Assert.InRange(bubble.transform.position.x - before.x, -bubble.leftwardSpeed - 2 * bubble.circleRadius, -bubble.leftwardSpeed + 2 * bubble.circleRadius);
        Assert.InRange(offset.y, -bubble.verticalRange, bubble.verticalRange);
        Assert.InRange(offset.z, -bubble.circleRadius, bubble.circleRadius);
        // With despawnX just left of the bubble, it crosses that line and destroys itself within
        // 0.5 seconds.
        bubble.despawnX = bubble.transform.position.x - 0.1f;
        Run(0.5f);
        Assert.True(bubble == null);
    }

    [Fact]
    public void EffectSettingsSetReadRemoveAndAddEffectsAndWarnOnBadNames()
    {
        Arena(waves: false);
        var settings = Find<ProfileSettingsManager>();
        // The profile holds one Bloom. Its intensity override is cleared first so the test can see
        // ModifyEffectSetting turn it on as it writes 2.
        VolumeProfile profile = settings.volume.sharedProfile;
        var bloom = (Bloom)profile.components.Single();
        bloom.intensity.overrideState = false;
        settings.ModifyEffectSetting("Bloom", "intensity", 2f);
        Assert.Equal(2f, settings.GetEffectSetting<float>("Bloom", "intensity"));
        Assert.True(bloom.intensity.overrideState);

        // Reading a float parameter as int returns 0 and logs a warning. A missing parameter or a
        // missing effect also only logs a warning.
        Assert.Equal(0, settings.GetEffectSetting<int>("Bloom", "intensity"));
        settings.ModifyEffectSetting("Bloom", "threshold", 1f);
        settings.ModifyEffectSetting("Vignette", "intensity", 1f);
        string warnings = log.ToString();
        Assert.Contains("Property intensity is not a VolumeParameter<Int32>", warnings);
        Assert.Contains("Property threshold not found on Bloom", warnings);
        Assert.Contains("Effect Vignette not found in the profile", warnings);

        // RemoveEffect empties the profile. AddEffect puts back a new Bloom with overrides off,
        // and a second AddEffect only warns instead of adding another.
        settings.RemoveEffect("Bloom");
        Assert.Empty(profile.components);
        settings.AddEffect<Bloom>();
        Assert.False(((Bloom)profile.components.Single()).intensity.overrideState);
        settings.AddEffect<Bloom>();
        Assert.Contains("Effect Bloom already exists in the profile", log.ToString());
    }
}
