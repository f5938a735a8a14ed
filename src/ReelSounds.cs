/*
 * Plays reel audio in response to events from a BaseBarSpinner, subscribed in Awake. CreateSounds
 * must run before any per-reel event arrives: it builds one stop source and one looping
 * anticipation source per reel, placed by reel index, and destroys those of any earlier call. The
 * stop and anticipation handlers index these arrays by reel number and ignore indexes past the
 * end. Playback is skipped while SharedData.MusicAndSoundEnable is false, but OnSpinCompleted and
 * StopAllSounds stop sounds regardless.
 */
using UnityEngine;
using Assets.Scripts.Components.BarSpinning;

public class ReelSounds : MonoBehaviour
{
    [SerializeField]
    private AudioSource _spinStarted;
    [SerializeField]
    private AudioSource _reelStarted;
    private AudioSource[] _reelsStoped;
    private AudioSource[] _anticipationEffects;
    [SerializeField]
    private AudioClip _reelStopClip;
    [SerializeField]
    private AudioClip _ancClip;
    [SerializeField]
    private AudioClip _ancStopClipWin;
    [SerializeField]
    private AudioClip _ancStopClipFail;
    [SerializeField]
    private AudioSource _revealSound;
    [SerializeField]
    private AudioSource _specialHitSound;
    [SerializeField]
    private BaseBarSpinner _barsSystem;

    private void Awake()
    {
        _barsSystem.OnReelStop += OnReelStop;
        _barsSystem.OnSpinStarted += OnSpinStarted;
        _barsSystem.OnSpinCompleted += OnSpinCompleted;
        _barsSystem.OnSpinPaused += OnSpinPaused;
        _barsSystem.AnticipationStatred += OnAnticipationStatred;


    }

    public void CreateSounds(int reelsCount, float barSizeX, float barsOffsetByX)
    {
        // Earlier sources are destroyed so repeated calls do not pile up child objects.
        if (_reelsStoped != null)
        {
            for (int i = 0; i < _reelsStoped.Length; i++)
            {
                Destroy(_reelsStoped[i].gameObject);
            }
        }
        if (_anticipationEffects != null)
        {
            for (int i = 0; i < _anticipationEffects.Length; i++)
            {
                Destroy(_anticipationEffects[i].gameObject);
            }
        }
        _reelsStoped = new AudioSource[reelsCount];
        _anticipationEffects = new AudioSource[reelsCount];
        for (int i = 0; i < reelsCount; i++)
        {
            // reelsCount / 2 is integer division before CeilToInt, so both 4 and 5 reels give 2.
            int middleReel = Mathf.CeilToInt(reelsCount / 2);
            // With 5 reels, barSizeX 2 and barsOffsetByX 0, the reels sit at x = -4, -2, 0, 2, 4.
            Vector2 reelPosition = new Vector2(barSizeX * (i - middleReel) - barsOffsetByX, 0f);
            GameObject stopObject = new GameObject("reelStopSound " + i);
            stopObject.transform.SetParent(this.transform, false);
            // Position is set in world space after parenting, putting the stop sound 2.5 units
            // below its reel.
            stopObject.transform.position = reelPosition - new Vector2(0f, 2.5f);
            AudioSource stopSource = stopObject.AddComponent<AudioSource>();
            stopSource.playOnAwake = false;
            stopSource.loop = false;
            stopSource.clip = _reelStopClip;
            _reelsStoped[i] = stopSource;
            GameObject anticipationObject = new GameObject("reelAncSound " + i);
            anticipationObject.transform.SetParent(this.transform, false);
            anticipationObject.transform.position = reelPosition;
            AudioSource anticipationSource = anticipationObject.AddComponent<AudioSource>();
            anticipationSource.playOnAwake = false;
            // The anticipation sound loops until OnReelStop or StopAllSounds stops it.
            anticipationSource.loop = true;
            anticipationSource.clip = _ancClip;
            _anticipationEffects[i] = anticipationSource;
        }
    }

    private void OnSpinPaused(bool paused)
    {
        if (!SharedData.MusicAndSoundEnable) return;
        // Before CreateSounds has run there are no anticipation sources to pause.
        if (_anticipationEffects == null) return;
        if (paused)
        {
            _spinStarted.Pause();
            for (int i = 0; i < _anticipationEffects.Length; i++)
            {
                if (_anticipationEffects[i].isPlaying) _anticipationEffects[i].Pause();
            }
        }
        else
        {
            _spinStarted.UnPause();
            for (int i = 0; i < _anticipationEffects.Length; i++)
            {
                _anticipationEffects[i].UnPause();
            }
        }
    }

    private void OnSpinStarted()
    {
        if (!SharedData.MusicAndSoundEnable) return;
        _reelStarted.Play();
        _spinStarted.Play();
    }

    private void OnSpinCompleted()
    {
        // This stop ignores the sound setting, so a spin sound started earlier still ends.
        _spinStarted.Stop();
    }

    private void OnReelStop(int i, bool useAnc, bool ancIsWin)
    {
        if (!SharedData.MusicAndSoundEnable) return;
        if (i > _reelsStoped.Length - 1) return;
        // A reel's anticipation loop ends when that reel stops.
        if (_anticipationEffects[i].isPlaying) _anticipationEffects[i].Stop();
        if (useAnc)
        {
            // The outcome clip replaces the stop clip, and the else branch restores it, because
            // the clip stays set on the source between spins.
            _reelsStoped[i].clip = ancIsWin ? _ancStopClipWin : _ancStopClipFail;
        }
        else
        {
            _reelsStoped[i].clip = _reelStopClip;
        }
        _reelsStoped[i].Play();
    }

    private void OnAnticipationStatred(int i)
    {
        if (!SharedData.MusicAndSoundEnable) return;
        if (i > _anticipationEffects.Length - 1) return;

        _anticipationEffects[i].Play();
    }

    public void StopAllSounds()
    {
        _spinStarted.Stop();
        // If CreateSounds never ran, only the spin sound is stopped.
        if (_reelsStoped == null)
            return;
        for (int i = 0; i < _reelsStoped.Length; i++)
        {
            _reelsStoped[i].Stop();
        }
        for (int i = 0; i < _anticipationEffects.Length; i++)
        {
            _anticipationEffects[i].Stop();
        }
    }

    public void PlayRevealSound(AudioClip clip)
    {
        if (!SharedData.MusicAndSoundEnable) return;
        // PlayOneShot lets several reveal clips overlap on one source.
        _revealSound.PlayOneShot(clip);
    }

    public void PlaySpecialHitSound()
    {
        if (!SharedData.MusicAndSoundEnable) return;
        _specialHitSound.Play();
    }
}
