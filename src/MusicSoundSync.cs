/*
 * Wraps two AudioSources, one for music and one for sound effects, behind small play, pause, stop,
 * mute and volume calls. With follow set, it keeps a single instance alive across scene loads.
 */
using UnityEngine;


public class MusicSoundSync : MonoBehaviour
{
     public AudioSource musicobject;
     public AudioSource soundobject;
     public bool follow;
     public AudioClip sfx_test;

     void Start()
     {
         if (  follow)
         {
             // Only the instance this lookup returns survives loads; any other instance with
             // follow set destroys its whole game object.
             if (FindObjectOfType<MusicSoundSync>() == this)
             {
                 DontDestroyOnLoad(gameObject);
             }
             else
             {
                 Destroy(gameObject);
             }
         }
     }
     public void SetVolume(bool sound, float volume)
     {
         AudioSource source;
         // True selects the effects source and false the music source.
         if (sound)
         {
             source = soundobject;
         }
         else
         {
            source = musicobject;
         }
         source.volume = volume;
     }
    public void PlaySound(AudioClip clip)
    {
        soundobject.PlayOneShot(clip);
    }
    public void PlaySound()
    {
        // Stopping first cuts off what the effects source is still playing, so repeated test plays
        // don't overlap.
        soundobject.Stop();
        soundobject.PlayOneShot(sfx_test);
    }
    public void MuteSound(bool mute)
    {
        soundobject.mute = mute;
    }
    public void StopSound()
    {
        soundobject.Stop();
    }
    public void ChangeMusic(AudioClip music)
    {
        // Only assigns the clip; playing it needs PlayMusic.
        musicobject.clip = music;
    }
    public void PauseMusic()
    {
        musicobject.Pause();
    }
    public void PlayMusic()
    {
        musicobject.Play();
    }
    public void PlayMusic(AudioClip music)
    {
        musicobject.clip = music;
        musicobject.Play();
    }
    public void MuteMusic(bool mute)
    {
        musicobject.mute = mute;
    }
    public void StopMusic()
    {
        musicobject.Stop();
    }

}
