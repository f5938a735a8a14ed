/*
 * Drives win presentation for a slot machine by listening to the bar spinner's events. OnWasWin
 * stores the spin's win value, win lines, force-win bars, special symbols and reveal positions,
 * and OnSpinCompleted reads them. It may show a big, extra or mega win popup, and then
 * ShowWinCombos groups the winning bars and hands them to WinCombos and the mini-game runner. When
 * reveal positions exist, a coroutine swaps those bars before the win is credited. The shared
 * _cancelReveal flag is set when a spin starts or the lock-spin button is pressed, and cleared on
 * spin completion; the coroutine polls it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.Popup;
using Assets.Scripts.UI.SlotsUI;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using UnityEngine;

namespace Assets.Scripts.Components.WinCombo
{
	public class WinController : MonoBehaviour
	{
		private float _winValue;
		private SpinResult.Line[] _winLines;
		private List<BaseBar> _forceWinBars;
		private List<SpinResult.Position> _revealSymbols;
		
		private BaseBarSpinner _barSpinner;
		private Assets.Scripts.UI.SlotsUI.SlotsUI _slotsUI;
		private WinCombos _winCombos;

		/// <summary>
		/// Specials from the last win; ShowWinCombos passes them to the mini-game runner once and
		/// then clears them.
		/// </summary>
		private List<MiniGameRunner.SpecialSymbolData> _lastWinSpecials;
		/// <summary>
		/// Spoofed bars from the latest spin, kept so that OnReelStop can find special symbols on
		/// each reel as it stops.
		/// </summary>
		private List<SpoofedBar> _lastBars;
		private MiniGameRunner _cachedMiniGameRunner;

		/// <summary>
		/// Set by a spin start or a lock-spin click during a reveal, and cleared at spin
		/// completion, so a running reveal coroutine can stop early.
		/// </summary>
		private bool _cancelReveal;
		private ReelSounds _reelSounds;

		private void Start()
		{
			_slotsUI = FindObjectOfType<Assets.Scripts.UI.SlotsUI.SlotsUI>();
			_winCombos = FindObjectOfType<WinCombos>();
			_barSpinner = FindObjectOfType<BaseBarSpinner>();
			_cachedMiniGameRunner = FindObjectOfType<MiniGameRunner>();
			
			_barSpinner.WasWin += OnWasWin;
			_barSpinner.OnSpinCompleted += OnSpinCompleted;
			_barSpinner.OnSpinStarted += OnSpinStarted;
			_barSpinner.OnReelStop += OnReelStop;
			_barSpinner.OnSpoofedBars += BarSpinnerOnOnSpoofedBars;
			_slotsUI.LockSpinBtnClicked += OnLockSpinBtnClicked;
			_reelSounds = FindObjectOfType<ReelSounds>();
		}

		private void BarSpinnerOnOnSpoofedBars(List<SpoofedBar> spoofedBars)
		{
			_lastBars = spoofedBars;
		}

		/// <summary>
		/// Bounces each scatter, bonus or retrigger symbol on the reel that just stopped and plays
		/// the special-hit sound for it.
		/// </summary>
		private void OnReelStop(int reel, bool anticipationUsed, bool anticipationWon)
		{
			var paytable = SharedData.GetGameData(SharedData.ThemeId).paytable;

			if (_lastBars != null)
			{
				for (int i = 0; i < _lastBars.Count; i++)
				{
					if (_lastBars[i].Position.column != reel)
					{
						continue;
					}



					// Positions with a row below 0 or above the theme's row count are skipped
					// before the real bar is looked up.
					if (_lastBars[i].Position.row < 0
					    || _lastBars[i].Position.row > SharedData.GetGameData(SharedData.ThemeId).size.rows)
					{
						continue;
					}

					var realBar = _barSpinner.GetRealBar(_lastBars[i].Position);

					if (realBar != null)
					{
						var paytableSymbol = paytable.symbols.Find(s => s.symbol == realBar.ID);

						if (paytableSymbol == null)
						{
							continue;
						}

						if (string.IsNullOrEmpty(paytableSymbol.type))
						{
							continue;
						}

						if (paytableSymbol.type == "scatter" || paytableSymbol.type == "bonus" || paytableSymbol.type == "retrigger")
						{
							realBar.Bounce();
							FindObjectOfType<ReelSounds>().PlaySpecialHitSound();
						}

					}
                    
				}
			}
		}

		/// <summary>
		/// During a reveal, a click cancels the wait and shows the combos at once; otherwise it
		/// stops combos that are still playing.
		/// </summary>
		private void OnLockSpinBtnClicked()
		{
			if (_winCombos.HasReveal)
			{
				_cancelReveal = true;
				_winCombos.ShowWinCombos();
			}
			else if (_winCombos.CombosInProcess)
			{
				_winCombos.Stop();
			}
		}

		private void OnSpinStarted()
		{
			_cancelReveal = true;
		}

		private void OnSpinCompleted()
		{
			_cancelReveal = false;

			if (_winValue > 0)
			{
				// Win-to-bet ratio, tested from the highest threshold down so at most one popup
				// shows; for example, a win of 50 on a total bet of 2 gives 25.
				float multiplier = _winValue / FindObjectOfType<BetsBlock>().GetUsedTotalBet();

				if (SharedData.GetGameData(SharedData.ThemeId).winRateForTypes == null)
				{
					Debug.LogException(new Exception("No winRateForTypes in theme config!"));

					// Without the threshold config this returns before ShowWinCombos, so no combos
					// are shown for this spin.
					return;
				}

				if (multiplier > 0)
				{
					if (multiplier >= SharedData.GetGameData(SharedData.ThemeId).winRateForTypes.megaWinValue)
					{
						_slotsUI.PauseSpins();

						PopupManager.Instance.ShowMegaWin(_winValue,
							_slotsUI.AutoSpins || FindObjectOfType<FreeSpinsController>().FreeSpins);
					}
					else if (multiplier >= SharedData.GetGameData(SharedData.ThemeId).winRateForTypes.extraWinValue)
					{
						_slotsUI.PauseSpins();
						PopupManager.Instance.ShowExtraWin(_winValue,
							_slotsUI.AutoSpins || FindObjectOfType<FreeSpinsController>().FreeSpins);
					}
					else if (multiplier >= SharedData.GetGameData(SharedData.ThemeId).winRateForTypes.bigWinValue)
					{
						_slotsUI.PauseSpins();
						PopupManager.Instance.ShowBigWin(_winValue,
							_slotsUI.AutoSpins || FindObjectOfType<FreeSpinsController>().FreeSpins);
					}
				}
			}

			ShowWinCombos();
		}

		private void OnWasWin(WinData winData)
		{
			_winValue = winData.Value;
			
			_winLines = winData.Lines;
			
			_forceWinBars = winData.ForceWinBars;

			_lastWinSpecials = winData.SpecialWinBars;

			_revealSymbols = winData.RevealSymbols;
		}

		private void ShowWinCombos()
		{
			var winBars = new Dictionary<string, List<BaseBar>>();

			if (_winLines != null && _winLines.Length > 0)
			{
				for (int i = 0; i < _winLines.Length; i++)
				{
					if (_winLines[i].positions == null)
					{
						Debug.LogError("Positions for lines is null!");
						// A line without positions aborts the whole method, so no combos start and
						// no win is credited to WinsBlock.
						return;
					}

					string lineKey = LineUtils.GetLineKey(_winLines[i].positions);

					int[] positions = _winLines[i].positions;

					// Only the first count positions of a line are taken, and column is the index
					// j. For example, positions {1,0,2,1,1} with count 3 give bars (0,1), (1,0)
					// and (2,2). The stored count is decremented in place.
					for (int j = 0; j < positions.Length; j++)
					{
						if (_winLines[i].count == 0)
						{
							break;
						}

						_winLines[i].count--;

						var bar = new SpinResult.Position();
						bar.column = j;
						bar.row = positions[j];
						BaseBar baseBar = _barSpinner.GetRealBar(bar);

						if (baseBar != null)
						{
							if (!winBars.ContainsKey(lineKey))
							{
								winBars.Add(lineKey, new List<BaseBar>());
							}

							winBars[lineKey].Add(baseBar);
						}
					}
				}
			}

			if (_forceWinBars != null && _forceWinBars.Count > 0)
			{
				var key = "forceWinBars";

				if (!winBars.ContainsKey(key))
				{
					winBars.Add(key, new List<BaseBar>());
				}

				winBars[key].AddRange(_forceWinBars);
				// Stored win data is cleared once used; the spinner's WasWin on the next spin
				// replaces _winValue.
				_forceWinBars = null;
			}

			//Play mini game level up first
			if (_lastWinSpecials != null)
			{
				// Special combos are added before StartWinCombos so that mini-game wins play
				// first.
				for (int k = 0; k < _lastWinSpecials.Count; k++)
				{
					PlayWinOnSpecials(_lastWinSpecials[k].Special);
				}

				_cachedMiniGameRunner.SetSpecials(_lastWinSpecials);

				_lastWinSpecials = null;
			}

			//Then process another winnings
			if (_winLines != null && _winLines.Length > 0 || winBars.Count > 0)
			{
				_winCombos.StartWinCombos(winBars);
				_winLines = null;
			}

			// With nothing to reveal, combos show and the win is credited at once; otherwise the
			// coroutine credits the win after the reveal.
			if (_revealSymbols == null || _revealSymbols.Count == 0)
			{
				_winCombos.ShowWinCombos();
				FindObjectOfType<WinsBlock>().OnWin(_winValue);
			}
			else
			{
				StartCoroutine(RevealBeforeWin());
			}
		}

		private void PlayWinOnSpecials(SpinResult.SpecialData special)
		{
			if (special.positions != null)
			{
				var list = new List<BaseBar>();
			
				for (int i = 0; i < special.positions.Length; i++)
				{
					BaseBar baseBar = _barSpinner.GetRealBar(special.positions[i]);

					if (baseBar != null)
					{
						list.Add(baseBar);
					}
				}
			
			
				_winCombos.AddSpecialWinCombos(list, special.action);
			}
		}
		
		IEnumerator RevealBeforeWin()
		{
			// A spin started before this coroutine ran leaves everything untouched.
			if (_cancelReveal)
			{
				yield break;
			}

			_slotsUI.DisableSpinBtn();
			_winCombos.HasReveal = true;
			// Each Reveal() call overwrites this value, so the wait follows the last revealed
			// bar's animation time.
			float waitRevealAnimTime = 0.5f;


			List<GameObject> toDestory = new List<GameObject>(_revealSymbols.Count);

			foreach (var p in _revealSymbols)
			{
				BaseBar barFromField = _barSpinner.GetBarFromField(p);
				waitRevealAnimTime = barFromField.Reveal();
				toDestory.Add(barFromField.gameObject);

				BaseBar bar = _barSpinner.CreateBarOnField(p, "RevealBar");
				// The new reveal bar replaces the old one in WinCombos, and the old object is
				// destroyed after the wait.
				_winCombos.ReplaceWinBar(barFromField, bar.GetComponent<BaseBar>());
			}
			
			//Play sound of reveal.
			_reelSounds.PlayRevealSound(SkinManager.Instance.GetRevealClip());

			float t = 0;

			// Waits in 0.1 s steps so a cancel takes effect within one step; a reveal time of 0.35
			// gives four steps, about 0.4 s.
			while (t < waitRevealAnimTime)
			{
				t += 0.1f;
				yield return new WaitForSeconds(0.1f);

				if (_cancelReveal)
				{
					break;
				}
			}

			_winCombos.HasReveal = false;

			foreach (GameObject go in toDestory)
			{
				Destroy(go);
			}

			// The win is credited even when the reveal was cancelled.
			FindObjectOfType<WinsBlock>().OnWin(_winValue);

			if (!_winCombos.HasCombosForShow)
			{
				_slotsUI.UnLockSpinBtn();
			}

			// After a cancel the combos are not shown here, because the lock-spin click already
			// showed them.
			if (!_cancelReveal)
			{
				_winCombos.ShowWinCombos();
			}
		}
	}

	/// <summary>
	/// Win details passed with the spinner's WasWin event and copied field by field into
	/// WinController's state.
	/// </summary>
	public struct WinData
	{
		public float Value;

		public SpinResult.Line[] Lines;

		public List<BaseBar> ForceWinBars;

		public List<MiniGameRunner.SpecialSymbolData> SpecialWinBars;
		
		public List<SpinResult.Position> RevealSymbols;
		
		public WinData(float value, SpinResult.Line[] lines, List<BaseBar> forceWinBars, 
			List<MiniGameRunner.SpecialSymbolData> specialWinSymbols, List<SpinResult.Position> revealSymbols)
		{
			Value = value;
			Lines = lines;
			ForceWinBars = forceWinBars;
			SpecialWinBars = specialWinSymbols;
			RevealSymbols = revealSymbols;
		}
	}
}
