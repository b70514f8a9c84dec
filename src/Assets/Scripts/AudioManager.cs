/*
 * Registers the first instance as a static singleton, turns two inspector lists into a
 * name-to-clip lookup, and plays sounds through three AudioSources on the same object. Effects are
 * throttled by a shared 0.1 second cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager audioManager;
    public AudioMixer masterMixer;

    AudioSource sfxPlayer;

    public AudioSource musicPlayer;
    public AudioSource ssPlayer;
    Dictionary<string, AudioClip> soundDict = new Dictionary<string, AudioClip>();

    public List<string> soundNameList = new List<string>();
    public List<AudioClip> soundList = new List<AudioClip>();
    public bool soundcooldown = true;

    void Awake()
    {
        if (audioManager == null)
        {
            audioManager = this;
            for(int i = 0; i < soundNameList.Count; i++)
            {
                // The lists are paired by index, so a repeated name or a shorter clip list throws
                // here.
                soundDict.Add(soundNameList[i], soundList[i]);
            }
            soundNameList.Clear();
            soundList.Clear();
            // Needs at least three AudioSources, with roles assigned by component order.
            AudioSource[] audioSources = GetComponents<AudioSource>();
            sfxPlayer = audioSources[0];
            musicPlayer = audioSources[1];
            ssPlayer = audioSources[2];
        }
    }
    public void PlaySound(string sound, float volumeS = 1.0f, bool ignoreCooldown = false)
    {
        if (soundcooldown || ignoreCooldown)
        {
            // An unknown name throws KeyNotFoundException.
            sfxPlayer.PlayOneShot(soundDict[sound], volumeS);
            soundcooldown = false;
            // Bypassing calls still reset the cooldown for everyone else.
            StartCoroutine(SoundCooldown());
        }
    }
    IEnumerator SoundCooldown()
    {
        yield return new WaitForSeconds(0.1f);
        soundcooldown = true;
    }
    public void SwapMusic(AudioClip newSong = null)
    {
        musicPlayer.Stop();
        // Passing null just silences the music.
        if (newSong != null)
        {
            musicPlayer.clip = newSong;
            musicPlayer.Play();
        }
    }
}
