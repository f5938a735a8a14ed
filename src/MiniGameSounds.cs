/*
 * Plays two mini-game sound effects, one for a cell opening and one for all cells opening, on
 * audio sources added to this GameObject. Init must supply the clips first; a null clip is
 * skipped, and nothing plays while SharedData.MusicAndSoundEnable is off. One source is created on
 * first use and reused. If it is still playing, a temporary extra source plays the clip so sounds
 * can overlap, and a coroutine removes that source once the clip's length has passed.
 */
using System.Collections;
using UnityEngine;

public class MiniGameSounds : MonoBehaviour
{
    private AudioClip _cellOpen;
    private AudioClip _allCellsOpen;

    private AudioSource _cachedAudioSource;

    public void Init(AudioClip cellOpen, AudioClip allCellsOpen)
    {
        _cellOpen = cellOpen;
        _allCellsOpen = allCellsOpen;
    }

    public void CellOpened()
    {
        if (!SharedData.MusicAndSoundEnable)
            return;

        if (_cellOpen != null)
        {
            if (_cachedAudioSource == null)
            {
                _cachedAudioSource = AddNewAudioSource();
            }

            if (_cachedAudioSource.isPlaying)
            {
                var extraSource = AddNewAudioSource();
                extraSource.clip = _cellOpen;

                StartCoroutine(this.DestoryTempAudioSource(extraSource));

                extraSource.Play();
            }
            else
            {
                _cachedAudioSource.clip = _cellOpen;
                _cachedAudioSource.Play();
            }
        }
    }

    public void AllCellsOpened()
    {
        if (!SharedData.MusicAndSoundEnable)
            return;

        if (_allCellsOpen != null)
        {
            if (_cachedAudioSource == null)
            {
                _cachedAudioSource = AddNewAudioSource();
            }

            if (_cachedAudioSource.isPlaying)
            {
                var extraSource = AddNewAudioSource();
                extraSource.clip = _allCellsOpen;

                StartCoroutine(this.DestoryTempAudioSource(extraSource));

                extraSource.Play();
            }
            else
            {
                _cachedAudioSource.clip = _allCellsOpen;
                _cachedAudioSource.Play();
            }
        }
    }

    /// <summary>
    /// Sources are made non-looping and not playing on awake, so they sound only when Play is
    /// called.
    /// </summary>
    private AudioSource AddNewAudioSource()
    {
        AudioSource source = this.gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;

        return source;
    }

    private IEnumerator DestoryTempAudioSource(AudioSource temp)
    {
        yield return new WaitForSeconds(temp.clip.length);
        Destroy(temp);
    }
}
