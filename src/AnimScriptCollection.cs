/*
 * Public methods that drive audio, scene loading, self-destruction and animators in the scene.
 * Each call looks up the scene's MusicSoundSync or TitleScreenUI again and drives its sound and
 * music sources. Clips and animator objects are fetched by string key from the serialized
 * dumbShitHere pairs, which are rebuilt into a fresh Dictionary on every lookup.
 */
using UnityEngine;
using Unity.VisualScripting;

public class AnimScriptCollection : MonoBehaviour
{
    /// <summary>
    /// String-keyed Object entries. A key that isn't present makes the indexer throw
    /// KeyNotFoundException, and a value that isn't an AudioClip reaches the audio calls as a null
    /// clip.
    /// </summary>
    public SerializableDictionary<Object> dumbShitHere;

    public void BlowUpLikeSigma() {
        Destroy(gameObject);
    }

    public void LoadScene(int sceneId) {
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneId);
    }

    public void PlaySound(string soundName) {
        FindAnyObjectByType<MusicSoundSync>().PlaySound(dumbShitHere.ToDictionary()[soundName] as AudioClip);
    }

    /// <summary>
    /// Sets the clip and loop flag directly on the soundobject source and then plays it, so the
    /// looped clip replaces whatever that source was playing.
    /// </summary>
    public void LoopSound(string soundName) {
        FindAnyObjectByType<MusicSoundSync>().soundobject.loop = true;
        FindAnyObjectByType<MusicSoundSync>().soundobject.clip = dumbShitHere.ToDictionary()[soundName] as AudioClip;
        FindAnyObjectByType<MusicSoundSync>().soundobject.Play();
    }

    public void StopLoopSound() {
        FindAnyObjectByType<MusicSoundSync>().soundobject.loop = false;
        FindAnyObjectByType<MusicSoundSync>().soundobject.clip = null;
        FindAnyObjectByType<MusicSoundSync>().soundobject.Stop();
    }

    public void StopSound() {
        FindAnyObjectByType<MusicSoundSync>().StopSound();
    }
    
    public void MuteSound() {
        FindAnyObjectByType<MusicSoundSync>().MuteSound(true);
    }

    public void UnMuteSound() {
        FindAnyObjectByType<MusicSoundSync>().MuteSound(false);
    }

    public void SetCanvasToCamera() {
        FindAnyObjectByType<TitleScreenUI>().SetCanvasToCamera();
    }

    public void PlayMusic() {
        FindAnyObjectByType<MusicSoundSync>().PlayMusic();
    }
    
    /// <summary>
    /// This only assigns the clip; nothing here starts playback.
    /// </summary>
    public void SetMusic(string musicName) {
        FindAnyObjectByType<MusicSoundSync>().musicobject.clip = dumbShitHere.ToDictionary()[musicName] as AudioClip;
    }

    public void LoopMusic(string musicName) {
        FindAnyObjectByType<MusicSoundSync>().musicobject.loop = true;
        FindAnyObjectByType<MusicSoundSync>().musicobject.clip = dumbShitHere.ToDictionary()[musicName] as AudioClip;
        FindAnyObjectByType<MusicSoundSync>().musicobject.Play();
    }

    public void StopLoopMusic() {
        FindAnyObjectByType<MusicSoundSync>().musicobject.loop = false;
        FindAnyObjectByType<MusicSoundSync>().musicobject.clip = null;
        FindAnyObjectByType<MusicSoundSync>().musicobject.Stop();
    }

    public void MuteMusic() {
        FindAnyObjectByType<MusicSoundSync>().MuteMusic(true);
    }

    public void UnMuteMusic() {
        FindAnyObjectByType<MusicSoundSync>().MuteMusic(false);
    }

    public void StopMusic() {
        FindAnyObjectByType<MusicSoundSync>().StopMusic();
    }

    /// <summary>
    /// The entry is resolved through GetComponent, so it must be a GameObject or a component on an
    /// object that carries an Animator.
    /// </summary>
    public void StartAnimation(string animatorName) {
        dumbShitHere.ToDictionary()[animatorName].GetComponent<Animator>().enabled = true;
    }
}
