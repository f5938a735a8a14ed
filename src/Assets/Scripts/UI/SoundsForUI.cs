/*
 * Plays short UI sound effects and switches between lobby and theme music, all gated by
 * SharedData.MusicAndSoundEnable. PlaySound sends plain effects straight to their AudioSource and
 * hands popup sounds to PlayPopupsClips, which plays an intro, waits _pauseBeforeLoopSound
 * seconds, then pauses theme music and starts a loop. StopPlaySound sets the shared
 * _soundWasStoped flag and stops pending coroutines, then StopPopupsClips stops intro and loop and
 * resumes theme music. The theme clip is remembered in _lastThemeMusic, so a later call with null
 * replays it.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace Assets.Scripts.UI
{
    public class SoundsForUI : MonoBehaviour
    {
        /// <summary>
        /// PlaySound and StopPlaySound both return at once for None.
        /// </summary>
        public enum SoundType
        {
            None,
            Win,
            BigWin,
            MegaWin,
            ExtraWin,
            BonusGame,
            Scatter,
            LevelUp,
            Retrigger,
            MoneyFalls,
            PeriodicBonusCollected,
            BonusGameComplete
        }

        [SerializeField]
        private AudioSource _win;
        [SerializeField]
        private AudioSource _bigWin;
        [SerializeField]
        private AudioSource _bigWinLoop;
        [SerializeField]
        private AudioSource _megaWinLoop;
        [SerializeField]
        private AudioSource _extraWinLoop;
        [SerializeField]
        private AudioSource _bonus;
        [SerializeField]
        private AudioSource _scatter;
        [SerializeField]
        private AudioSource _moneys;
        [SerializeField]
        private AudioSource _levelUpLoop;
        [SerializeField]
        private AudioSource _levelup;
        [SerializeField]
        private AudioSource _retrigger;
        [SerializeField]
        private AudioSource _bonusGameComplete;
        [SerializeField]
        private AudioSource _hourlyBonusCollcted;

        /// <summary>
        /// Delay in seconds between intro and loop. For example, BigWin plays _bigWin at once and
        /// _bigWinLoop one second later, unless a stop arrives in between.
        /// </summary>
        private float _pauseBeforeLoopSound = 1.0f;

        [SerializeField]
        private AudioSource _lobbyMusic;
        [SerializeField]
        private AudioSource _themeMusic;

        /// <summary>
        /// Last non-null clip given to PlayThemeMusic. It is stored before the enable check, so a
        /// clip passed while sound is off is still used by a later call with null.
        /// </summary>
        private AudioClip _lastThemeMusic;

        /// <summary>
        /// Set by StopPlaySound and cleared by every PlaySound that gets past its checks.
        /// PlayPopupsClips reads it after its wait.
        /// </summary>
        private bool _soundWasStoped;

        private ScreensManager _cachedScreensManager;

        private void Awake()
        {
            // PlayThemeMusic reads CurrentScreen from this cached ScreensManager, so one must
            // exist in the scene when Awake runs.
            _cachedScreensManager = FindObjectOfType<ScreensManager>();
        }

        public void PlaySound(SoundType sound)
        {
            if(sound == SoundType.None)
                return;

            if(!SharedData.MusicAndSoundEnable)
                return;

            // Clearing the flag here keeps an earlier stop from blocking the loop of this new
            // sound.
            _soundWasStoped = false;

            switch(sound)
            {
                case SoundType.Win:
                    _win.Play();
                    break;
                    case SoundType.BigWin:
                case SoundType.MegaWin:
                case SoundType.ExtraWin:
                case SoundType.BonusGame:
                case SoundType.Scatter:
                case SoundType.LevelUp:
                case SoundType.Retrigger:
                    // These sounds have an intro and a delayed loop, so the timing runs in a
                    // coroutine. Each call starts its own coroutine, so two quick calls play the
                    // intro and start the loop twice.
                    StartCoroutine(PlayPopupsClips(sound));
                    break;

                case SoundType.BonusGameComplete:
                    _bonusGameComplete.Play();
                    break;

                case SoundType.MoneyFalls:
                    _moneys.Play();
                    break;

                case SoundType.PeriodicBonusCollected:
                    _hourlyBonusCollcted.Play();
                    break;
            }
        }
        
        public void StopPlaySound(SoundType sound)
        {
            if (sound == SoundType.None)
                return;

            // Set before stopping so any PlayPopupsClips coroutine still waiting skips its loop.
            // The flag is shared, so stopping one sound also cancels the pending loop of any other
            // popup sound. Those coroutines are stopped too, since a PlaySound within their wait
            // clears the flag again.
            _soundWasStoped = true;
            StopAllCoroutines();

            switch (sound)
            {
                case SoundType.Win:
                    _win.Stop();
                    break;
                case SoundType.BigWin:
                case SoundType.MegaWin:
                case SoundType.ExtraWin:
                case SoundType.BonusGame:
                case SoundType.Scatter:
                case SoundType.LevelUp:
                case SoundType.Retrigger:
                    StopPopupsClips(sound);
                    break;
                case SoundType.MoneyFalls:
                    _moneys.Stop();
                    break;
            }
        }

        /// <summary>
        /// A null clip reuses _lastThemeMusic. In the lobby only the clip is assigned and lobby
        /// music plays. Elsewhere lobby music fades out over two seconds and theme music starts at
        /// half volume.
        /// </summary>
        public void PlayThemeMusic(AudioClip clip)
        {
            if(clip != null)
                _lastThemeMusic = clip;

            if(!SharedData.MusicAndSoundEnable)
                return;

            if(_themeMusic == null)
                return;

            _themeMusic.clip = _lastThemeMusic;

            if(_cachedScreensManager.CurrentScreen == ScreensManager.Screen.Lobby)
            {
            _lobbyMusic.Play();
            }
            else
            {
                // DOFade tweens the volume to 0 without stopping the source, so SwitchMusicToLobby
                // has to set the volume back before playing.
                _lobbyMusic.DOFade(0, 2.0f);
                _themeMusic.enabled = true;
                _themeMusic.volume = 0.5f;
                _themeMusic.Play();
            }
        }

        /// <summary>
        /// Fades theme music out over two seconds and plays lobby music at full volume, undoing the
        /// fade to 0 from PlayThemeMusic.
        /// </summary>
        public void SwitchMusicToLobby()
        {
            if(!SharedData.MusicAndSoundEnable)
                return;

            _themeMusic.DOFade(0, 2.0f);
            _lobbyMusic.volume = 1.0f;
            _lobbyMusic.Play();
        }

        /// <summary>
        /// Ignores MusicAndSoundEnable, so music can still be stopped after sound is switched off.
        /// </summary>
        public void StopThemeMusic()
        {
            _themeMusic.Stop();
            _lobbyMusic.Stop();
        }

        /// <summary>
        /// BigWin, MegaWin and ExtraWin share the _bigWin intro but use different loops. LevelUp,
        /// BonusGame, Scatter and Retrigger each have their own intro but share _levelUpLoop.
        /// </summary>
        private IEnumerator PlayPopupsClips(SoundType sound)
        {
            switch(sound)
            {
                case SoundType.BigWin:
                    _bigWin.Play();
                    yield return new WaitForSeconds(_pauseBeforeLoopSound);
                    // If StopPlaySound ran during the wait, the coroutine ends before pausing
                    // theme music or starting the loop.
                    if(_soundWasStoped)
                        yield break;
                    // Theme music is paused rather than stopped, so StopPopupsClips can resume it
                    // from the same point with UnPause.
                    _themeMusic.Pause();
                    _bigWinLoop.Play();
                    break;
                case SoundType.MegaWin:
                    _bigWin.Play();
                    yield return new WaitForSeconds(_pauseBeforeLoopSound);
                    if(_soundWasStoped)
                        yield break;
                    _themeMusic.Pause();
                    _megaWinLoop.Play();
                    break;
                case SoundType.ExtraWin:
                    _bigWin.Play();
                    yield return new WaitForSeconds(_pauseBeforeLoopSound);
                    if(_soundWasStoped)
                        yield break;
                    _themeMusic.Pause();
                    _extraWinLoop.Play();
                    break;
                case SoundType.LevelUp:
                    _levelup.Play();
                    yield return new WaitForSeconds(_pauseBeforeLoopSound);
                    if(_soundWasStoped)
                        yield break;
                    _themeMusic.Pause();
                    _levelUpLoop.Play();
                    break;
                case SoundType.BonusGame:
                    _bonus.Play();
                    yield return new WaitForSeconds(_pauseBeforeLoopSound);
                    if(_soundWasStoped)
                        yield break;
                    _themeMusic.Pause();
                    _levelUpLoop.Play();
                    break;
                case SoundType.Scatter:
                    _scatter.Play();
                    yield return new WaitForSeconds(_pauseBeforeLoopSound);
                    if(_soundWasStoped)
                        yield break;
                    _themeMusic.Pause();
                    _levelUpLoop.Play();
                    break;
                case SoundType.Retrigger:
                    _retrigger.Play();
                    yield return new WaitForSeconds(_pauseBeforeLoopSound);
                    if(_soundWasStoped)
                        yield break;
                    _themeMusic.Pause();
                    _levelUpLoop.Play();
                    break;
            }
        }

        /// <summary>
        /// Stops the same sources that PlayPopupsClips starts for each type. Stopping BonusGame,
        /// Scatter or Retrigger stops the shared _levelUpLoop, whichever type started it. UnPause
        /// runs even if the coroutine never reached its pause.
        /// </summary>
        private void StopPopupsClips(SoundType sound)
        {
            switch(sound)
            {
                case SoundType.BigWin:
                    _bigWin.Stop();
                    _themeMusic.UnPause();
                    _bigWinLoop.Stop();
                    break;
                case SoundType.MegaWin:
                    _bigWin.Stop();
                    _themeMusic.UnPause();
                    _megaWinLoop.Stop();
                    break;
                case SoundType.ExtraWin:
                    _bigWin.Stop();
                    _themeMusic.UnPause();
                    _extraWinLoop.Stop();
                    break;
                case SoundType.LevelUp:
                    _levelup.Stop();
                    _themeMusic.UnPause();
                    _levelUpLoop.Stop();
                    break;
                case SoundType.BonusGame:
                    _bonus.Stop();
                    _themeMusic.UnPause();
                    _levelUpLoop.Stop();
                    break;
                case SoundType.Scatter:
                    _scatter.Stop();
                    _themeMusic.UnPause();
                    _levelUpLoop.Stop();
                    break;
                case SoundType.Retrigger:
                    _retrigger.Stop();
                    _themeMusic.UnPause();
                    _levelUpLoop.Stop();
                    break;
            }
        }
    
    }
}
