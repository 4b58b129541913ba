/*
 * Plays the background music and one-shot sound effects. Both are gated by the saved "music" flag,
 * and a missing key counts as on (1). Instance is only set in Awake.
 */
using UnityEngine;

/// <summary>
/// 声音管理 AudioManager
/// </summary>
public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;
    public static AudioManager Instance { get { return instance; } }

    public AudioSource bgm;
    public AudioSource sound;
    public AudioClip[] clips;

    private void Awake()
    {
        instance = this;
    }

    public void UpdateBgm()
    {
        if (PlayerPrefs.GetInt("music", 1) != 1)
        {
            bgm.Pause();
        }
        else if (!bgm.isPlaying)
        {
            bgm.Play();
        }
    }

    public void HideBgm()
    {
        bgm.Pause();
    }

    public void PlayAudio(string name)
    {
        if (PlayerPrefs.GetInt("music", 1) != 1)
        {
            return;
        }
        // Every clip with a matching name plays, so duplicate names play together, and an unknown
        // name plays nothing.
        foreach (AudioClip clip in clips)
        {
            if (clip.name == name)
            {
                sound.PlayOneShot(clip);
            }
        }
    }
}
