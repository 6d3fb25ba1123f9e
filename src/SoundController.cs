/*
 * Keeps one persistent audio controller. Start stores default music and sound settings in
 * PlayerPrefsExt under M and S, then starts a chain of random tracks. Each Play method checks S
 * before playing, while the music source's mute follows M. The toggles write the settings back
 * through SwitchSound and SwitchMusic.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundController : MonoBehaviour
{
    public static SoundController Instance;

    public AudioSource track;
    public AudioSource tap;
    public AudioSource levelPerfect;
    public AudioSource levelComplete;
    public AudioSource crownLoss;
    public AudioSource chapterUnlock;
    public AudioClip[] clips;

    public Toggle toggleSound;
    public Toggle toggleMusic;

    private int _currentTrack = -1;

    private void Awake()
    {
        // Any later copy destroys itself before it registers, so Instance keeps the first one.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Only M is checked. On first run both keys are set to 1, so music and sounds start
        // enabled.
        if (!PlayerPrefsExt.HasKey("M"))
        {
            PlayerPrefsExt.SetInt("M", 1);
            PlayerPrefsExt.SetInt("S", 1);
        }

        track.mute = PlayerPrefsExt.GetInt("M") == 1 ? false : true;

        StartTrack();

        toggleMusic.isOn = MusicActive();
        toggleSound.isOn = SoundsActive();
    }

    private void StartTrack()
    {
        int rndTrack = Random.Range(0, clips.Length);
        // Stepping to the next index, wrapping to 0, avoids the same clip twice in a row. For
        // example, with 3 clips and current 2, a roll of 2 becomes 0. With one clip it repeats
        // anyway.
        if (rndTrack == _currentTrack)
        {
            rndTrack++;
            if (rndTrack >= clips.Length)
                rndTrack = 0;
        }

        _currentTrack = rndTrack;

        track.clip = clips[_currentTrack];
        track.Play();

        // Schedules the next pick once this clip's length has passed, so tracks follow one another
        // without end.
        Invoke("StartTrack", track.clip.length);
    }

    public void SwitchSound()
    {
        PlayerPrefsExt.SetInt("S", toggleSound.isOn ? 1 : 0);
        PlayerPrefsExt.Save();
    }

    public void SwitchMusic()
    {
        // Music is muted directly on its source, while sounds are gated each time one plays.
        track.mute = !toggleMusic.isOn;
        PlayerPrefsExt.SetInt("M", toggleMusic.isOn ? 1 : 0);
        PlayerPrefsExt.Save();
    }

    public void PlayTap()
    {
        // Tap plays after a 0.1 second delay at a random pitch of 0.8 to 1. UITap plays at once at
        // a fixed 1.2.
        if (SoundsActive())
            Invoke("Tap", 0.1f);
    }

    public void PlayUITap()
    {
        if (SoundsActive())
            UITap();
    }

    private void Tap()
    {
        tap.pitch = UnityEngine.Random.Range(0.8f, 1f);
        tap.Play();
    }

    private void UITap()
    {
        tap.pitch = 1.2f;
        tap.Play();
    }

    public void PlayLevelComplete()
    {
        if (SoundsActive())
            levelComplete.Play();
    }

    public void PlayLevelPerfect()
    {
        if (SoundsActive())
            levelPerfect.Play();
    }

    public void PlayCrownLoss()
    {
        if (SoundsActive())
            crownLoss.Play();
    }

    public void PlayChapterUnlock()
    {
        if (SoundsActive())
            chapterUnlock.Play();
    }

    bool SoundsActive()
    {
        return PlayerPrefsExt.GetInt("S") == 1 ? true : false;
    }

    bool MusicActive()
    {
        return PlayerPrefsExt.GetInt("M") == 1 ? true : false;
    }
}
