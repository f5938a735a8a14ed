/*
 * Plays a win's start clip and looping clip on AudioSource components added to this object, and
 * stops, pauses or resumes them together. One cached source is reused while it is idle. While it
 * is still busy, a temporary source is added for the clip, and a coroutine destroys it later.
 * Every source started by Play is remembered until Stop, so Pause and UnPause reach each sound of
 * the current win, temporary ones included.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.WinCombo
{
    public class WinComboSounds : MonoBehaviour
    {
        #region Cached Object
        private AudioSource _cachedAudioSource;
        /// <summary>
        /// Sources started since the last Stop. The cached source can appear here more than once,
        /// and entries for temporary sources that were already destroyed stay in the list and
        /// compare equal to null.
        /// </summary>
        private List<AudioSource> _playedSounds;
        #endregion

        public void Play(AudioClip winStartClip, AudioClip winLoopClip)
        {
            // With sound disabled, nothing is started or recorded for this win.
            if (!SharedData.MusicAndSoundEnable)
                return;

            if (_playedSounds == null)
                _playedSounds = new List<AudioSource>(10);

            if (_cachedAudioSource == null)
            {
                _cachedAudioSource = AddNewAudioSource();
            }

            if (winStartClip != null)
            {
                if (_cachedAudioSource.isPlaying)
                {
                    // The busy cached source is left alone and the clip gets its own temporary
                    // source, which the coroutine removes once the clip has run its length.
                    var newAudioSource = AddNewAudioSource();
                    newAudioSource.loop = false;
                    newAudioSource.clip = winStartClip;
                    newAudioSource.name = winStartClip.name;
                    StartCoroutine(DestoryTempAudioSource(newAudioSource));
                    newAudioSource.Play();
                    _playedSounds.Add(newAudioSource);
                }
                else
                {
                    _cachedAudioSource.loop = false;
                    _cachedAudioSource.clip = winStartClip;
                    _cachedAudioSource.Play();
                    _playedSounds.Add(_cachedAudioSource);
                }
            }

            if (winLoopClip != null)
            {
                // Checked after the start clip has begun, so a combo with both clips normally
                // plays its loop clip on a temporary source, at the same time as the start clip.
                // The loop clip loops until Stop.
                if (_cachedAudioSource.isPlaying)
                {
                    var newAudioSource = AddNewAudioSource();
                    newAudioSource.loop = true;
                    newAudioSource.clip = winLoopClip;
                    newAudioSource.name = winLoopClip.name;
                    StartCoroutine(DestoryTempAudioSource(newAudioSource));
                    newAudioSource.Play();
                    _playedSounds.Add(newAudioSource);
                }
                else
                {
                    _cachedAudioSource.loop = true;
                    _cachedAudioSource.clip = winLoopClip;
                    _cachedAudioSource.Play();
                    _playedSounds.Add(_cachedAudioSource);
                }
            }
        }

        private AudioSource AddNewAudioSource()
        {
            // Each call adds a further component to this same GameObject, and clearing playOnAwake
            // keeps it silent until Play is called.
            var newAudioSource = gameObject.AddComponent<AudioSource>();
            newAudioSource.playOnAwake = false;
            return newAudioSource;
        }

        public void Stop()
        {
            if (_playedSounds == null)
                return;

            foreach (var winSound in _playedSounds)
            {
                if (winSound == null)
                    continue;
                winSound.Stop();
                // Clearing loop also lets the destroy coroutine of a temporary looping source
                // leave its wait and remove that component.
                winSound.loop = false;
            }

            _playedSounds.Clear();
        }

        public void Pause()
        {
            if (_playedSounds == null)
                return;

            foreach (var winSound in _playedSounds)
            {
                if (winSound == null)
                    continue;

                winSound.Pause();
            }
        }

        public void UnPause()
        {
            if (_playedSounds == null)
                return;

            foreach (var winSound in _playedSounds)
            {
                if (winSound == null)
                    continue;

                winSound.UnPause();
            }
        }

        /// <summary>
        /// Waits one clip length, then keeps waiting frame by frame for as long as the source
        /// loops. A looping temporary source therefore survives until Stop clears its loop flag.
        /// Only the AudioSource component is destroyed, not the GameObject.
        /// </summary>
        private IEnumerator DestoryTempAudioSource(AudioSource temp)
        {
            yield return new WaitForSeconds(temp.clip.length);
            while (temp.loop)
            {
                yield return new WaitForEndOfFrame();
            }
            Destroy(temp);
        }
    }
}
