/*
 * Shows progress toward a collect-style bonus as a fill image and a coin amount, and starts the
 * mini-game once a prize is ready. The bar spinner reports progress and any prize through
 * CollectBonusGameUpdate, and the matching bars through OnSpoofedBars. These are only stored,
 * except at game start, when they are drawn at once. When WinCombos signals that special combos
 * were shown, RunFlyingBars animates the progress and sends a crystal from each stored bar to the
 * counter. A spin that completes with a prize fills the bar and opens the bonus popup.
 * RunBonusGame then hands the coins and payouts to the mini-game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.MiniGames;
using Assets.Scripts.Components.WinCombo;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.SlotsUI
{
    public class CollectBonusThemeUI : MonoBehaviour
    {
        [SerializeField]
        private Image _bonusGameProgress;
        [SerializeField]
        private TextMeshProUGUI _bonusGameCoins;
        [SerializeField]
        private float _increaseCoinsEffectTime;
        [SerializeField]
        private Animator _uiAnimator;
        [SerializeField]
        private GameObject _crystallPrefab;
        [SerializeField]
        private RectTransform _crystallPosition;
        [SerializeField]
        private float _crystallFlyingDuration;

        /// <summary>
        /// The coin amount the counter is heading to. SlowIncreaseValue compares against it to
        /// notice a newer update.
        /// </summary>
        private float _bonusCoins;

        private BonusGameProgress _bonusGame;
        private BonusGamePrize _bonusPrize;
        /// <summary>
        /// Last progress value drawn. It lets RunFlyingBars skip the update when the reported value
        /// has moved by 0.01 or less.
        /// </summary>
        private float _currProgress;

        /// <summary>
        /// Bars picked from the last spoofed-bars event; RunFlyingBars uses them up and clears the
        /// list.
        /// </summary>
        private List<Transform> _barsToFly;
        private List<GameObject> _flyingBars;

        private BaseBarSpinner _cachedBarSpinner;
        private WinCombos _winCombos;

        private void Awake()
        {       
            _bonusCoins = 0;
            _currProgress = 0;
            _bonusGameProgress.fillAmount = 0;
            _cachedBarSpinner = FindObjectOfType<BaseBarSpinner>();
            _winCombos = FindObjectOfType<WinCombos>();
        }

        /// <summary>
        /// Acts only when the last update carried a prize: it fills the bar over
        /// _increaseCoinsEffectTime, sets the counter to the jackpot and opens the popup.
        /// </summary>
        private void OnSpinCompleted()
        {
            if (_bonusPrize != null)
            {
                _bonusGameProgress.DOFillAmount(1, _increaseCoinsEffectTime);
                _bonusGameCoins.text = LocaleHelper.ToCoinsShort(_bonusPrize.jackpot);
                _bonusCoins = _bonusPrize.jackpot;
                FindObjectOfType<SlotsUI>().ShowBonusGamePopup(true);
            }
        }

        /// <summary>
        /// Progress is animated only while no prize is pending. When a prize exists,
        /// OnSpinCompleted draws the full bar instead.
        /// </summary>
        private void RunFlyingBars()
        {
            if (_bonusGame != null && _bonusPrize == null && Math.Abs(_currProgress - _bonusGame.currentProgress) > 0.01f)
            {
                _currProgress = _bonusGame.currentProgress;
                UpdateProgress(_bonusGame.currentProgress, _bonusGame.targetProgress, _bonusGame.jackpot);
            }

            if (_barsToFly != null && _barsToFly.Count > 0)
            {
                _flyingBars = new List<GameObject>(_barsToFly.Count);
                foreach (var bar in _barsToFly)
                {
                    // Created under the target's parent and placed at the bar's world position,
                    // then tweened in anchored space to the target, so both share one coordinate
                    // space.
                    var crystall = Instantiate(_crystallPrefab, _crystallPosition.parent);
                    crystall.transform.position = bar.position;
                    _flyingBars.Add(crystall);
                    crystall.GetComponentInChildren<TextMeshProUGUI>().text =
                        LocaleHelper.ToCoinsShort(FindObjectOfType<BetsBlock>().GetBetPerLine());
                    (crystall.transform as RectTransform).DOAnchorPos(_crystallPosition.anchoredPosition,
                        _crystallFlyingDuration).Play();
                    // The label counts down from the bet per line to zero during the flight.
                    StartCoroutine(SlowDecreaseValue(crystall.GetComponentInChildren<TextMeshProUGUI>(), FindObjectOfType<BetsBlock>().GetBetPerLine(), 
                        0f, _increaseCoinsEffectTime));
                    bar.GetComponent<BaseBar>().SetText(string.Empty);
                }
                // Cleared so that a repeated SpecialsComboShowed with no new bars spawns nothing.
                _barsToFly.Clear();
                // The coroutine keeps its own reference to this list, so a later run that replaces
                // _flyingBars still destroys this batch.
                StartCoroutine(DestroyFlyingBars(_flyingBars));
            }
        }

        /// <summary>
        /// Each frame subtracts ceil(range × deltaTime / decreaseEffectTime), so the count takes
        /// about decreaseEffectTime. For example, 100 to 0 over 1 s at 0.016 s per frame drops 2
        /// per frame, about 50 frames. It stops before writing a negative value, and in every case
        /// the text ends empty.
        /// </summary>
        private IEnumerator SlowDecreaseValue(TextMeshProUGUI text, float startValue, float minValue, float decreaseEffectTime)
        {
            int currentValue = Mathf.RoundToInt(startValue);
            int score = Mathf.RoundToInt(startValue - minValue);

            while (currentValue > minValue)
            {
                float scoreMultiplier = Time.deltaTime / decreaseEffectTime;
                float scoreAdd = score * scoreMultiplier;
                currentValue -= Mathf.CeilToInt(scoreAdd);

                if (currentValue < 0)
                {
                    break;
                }

                text.text = LocaleHelper.ToCoinsShort(currentValue);
                yield return new WaitForEndOfFrame();
            }

            text.text = string.Empty;
        }

        private IEnumerator DestroyFlyingBars(List<GameObject> flyingBars)
        {
            // Waits 0.2 s beyond the flight time, so the tweens finish before the crystals are
            // destroyed.
            yield return new WaitForSeconds(_crystallFlyingDuration + 0.2f);
            foreach (var bar in flyingBars)
            {
                Destroy(bar);
            }
            flyingBars.Clear();
        }

        /// <summary>
        /// Keeps only bars showing symbol 16 in a row within the skin's bar count. Each event
        /// replaces the previous list.
        /// </summary>
        private void OnSpoofedBars(List<SpoofedBar> spoofedBars)
        {
            _barsToFly = new List<Transform>();
            foreach (var spoofedBar in spoofedBars)
            {
                if (spoofedBar.Position.symbol == 16 && spoofedBar.Position.row >= 0 && spoofedBar.Position.row < SkinManager.Instance.GetBarsCount())
                {
                    _barsToFly.Add(spoofedBar.Transform);
                }
            }
        }

        /// <summary>
        /// Subscribes on every enable, relying on Awake having cached both sources; OnDisable
        /// removes the same handlers.
        /// </summary>
        private void OnEnable()
        {
            _cachedBarSpinner.CollectBonusGameUpdate += OnCollectBonusGameUpdate;
            _cachedBarSpinner.OnSpoofedBars += OnSpoofedBars;
            _cachedBarSpinner.OnSpinCompleted += OnSpinCompleted;
            _winCombos.SpecialsComboShowed += RunFlyingBars;
        }

        private void OnDisable()
        {
            if (_cachedBarSpinner != null)
            {
                _cachedBarSpinner.OnSpinCompleted -= OnSpinCompleted;
                _cachedBarSpinner.CollectBonusGameUpdate -= OnCollectBonusGameUpdate;
                _cachedBarSpinner.OnSpoofedBars -= OnSpoofedBars;
            }

            if (_winCombos != null)
            {
                _winCombos.SpecialsComboShowed -= RunFlyingBars;
            }
        }

        /// <summary>
        /// Every update replaces the stored progress and prize, even with a null prize, but only an
        /// update at game start redraws at once. The fill is 1 − (target − current)/target, which
        /// is current/target: target 200 and current 50 give 0.25. A coin amount of 0.5 or less
        /// shows as "0".
        /// </summary>
        private void OnCollectBonusGameUpdate(bool onGameStart, BonusGameProgress bonusGameProgress,
            BonusGamePrize prize)
        {          
            _bonusGame = bonusGameProgress;
            _bonusPrize = prize;            
            if (onGameStart)
            {
                if (_bonusGame != null && _bonusPrize == null)
                {
                    _currProgress = _bonusGame.currentProgress;
                    _bonusCoins = _bonusGame.jackpot;
                    _bonusGameProgress.fillAmount = 1 - (_bonusGame.targetProgress - _bonusGame.currentProgress) / _bonusGame.targetProgress;
                    _bonusGameCoins.text = _bonusCoins > 0.5f ? LocaleHelper.ToCoinsShort(_bonusCoins) : "0";
                }

                // A prize already present at start shows the full bar and opens the popup at once.
                if (_bonusPrize != null)
                {
                    _bonusGameProgress.fillAmount = 1;
                    _bonusGameCoins.text = LocaleHelper.ToCoinsShort(_bonusPrize.jackpot);
                    _bonusCoins = _bonusPrize.jackpot;
                    FindObjectOfType<SlotsUI>().ShowBonusGamePopup(true);
                }
            }
        }

        /// <summary>
        /// Needs a stored prize. Copies the collected coins and payouts into MiniGameSharedData and
        /// empties the bar and counter. Stores 0 under MiniGameFromLobby, then runs the coins
        /// mini-game with the prize id and sum.
        /// </summary>
        public void RunBonusGame()
        {
            MiniGameSharedData.CollectGameCoins = _bonusCoins;
            _bonusGameProgress.fillAmount = 0;
            _bonusCoins = 0;
            _bonusGameCoins.text = "0";
            PlayerPrefs.SetInt("MiniGameFromLobby", 0);
            MiniGameSharedData.CollectGamePayouts = _bonusPrize.payouts;
            FindObjectOfType<MiniGameRunner>().Run(SpinResult.MiniGameResultType.coins, _bonusPrize.prizecoinsId, 0f, 0f, _bonusPrize.prizecoinsSum);
        }

        /// <summary>
        /// Tweens the fill to current/max over one second. _bonusCoins is set before the counter
        /// starts, so any older counter still running sees the mismatch and stops.
        /// </summary>
        public void UpdateProgress(float current, float max, float coins)
        {
            _uiAnimator.SetTrigger("IsCollecting");
            _bonusGameProgress.DOFillAmount(1 - (max - current) / max, 1);

            float currentValue = _bonusCoins;
            _bonusCoins = coins;
            StartCoroutine(SlowIncreaseValue(currentValue, coins));
        }

        /// <summary>
        /// Adds at least 1 per frame, scaled so the climb takes about _increaseCoinsEffectTime. For
        /// example, 1000 to 1600 over 0.5 s at 0.02 s per frame adds 24 per frame, about 25 frames.
        /// </summary>
        private IEnumerator SlowIncreaseValue(float startValue, float maxValue)
        {
            int currentValue = Mathf.RoundToInt(startValue);
            int score = Mathf.RoundToInt(maxValue - startValue);

            while (currentValue < maxValue)
            {
                // A newer UpdateProgress changed the target, so this counter gives way to the one
                // it started.
                if (Math.Abs(_bonusCoins - maxValue) > 0.01f)
                {
                    break;
                }

                float scoreMultiplier = Time.deltaTime / _increaseCoinsEffectTime;
                float scoreAdd = score * scoreMultiplier;
                currentValue += Math.Max(1, Mathf.CeilToInt(scoreAdd));

                _bonusGameCoins.text = LocaleHelper.ToCoinsShort(currentValue);
                yield return new WaitForEndOfFrame();
            }

            // The final text comes from _bonusCoins, the newest target, rather than the loop
            // value.
            _bonusGameCoins.text = _bonusCoins > 0.5f ? LocaleHelper.ToCoinsShort(_bonusCoins) : "0";
        }
    }
}
