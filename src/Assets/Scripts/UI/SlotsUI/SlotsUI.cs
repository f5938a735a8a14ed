/*
 * Drives the slot screen's spin button and tracks the machine's mode in one bit-flag field,
 * _slotsMachineStates, which several flags can share at once. Init finds the scene's runners and
 * blocks and subscribes to the spin button, the auto-spin runner, the free-spins controller and
 * popup closing; Reset removes the same handlers and settles any pending payouts. Runner and popup
 * events call ChangeState, which guards most transitions behind the Ready flag. Spin-button clicks
 * then read these flags to decide what the click means: close a pending bonus or free-spins popup,
 * stop auto spins, or start the reels. Level-ups pause play, wait for the current spin to finish,
 * then show a popup whose rewarded-video option sends a second prize claim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using static Assets.Scripts.Network.Protocol.SpinResult;
using Assets.Scripts.Offers;
using Assets.Scripts.UI.Popup;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using Assets.Scripts.Utils;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.UI.SlotsUI
{
	public class SlotsUI : MonoBehaviour
	{
		/// <summary>
		/// Raised from SpinBtnOnClick when a click arrives while the button is not interactable;
		/// the click is still processed afterwards.
		/// </summary>
		public event Action LockSpinBtnClicked;

		[SerializeField]
		private HoldOnButton _SpinBtn;
		[SerializeField]
		private PlayerInfoUi _balanceEndExpUi;

		/// <summary>
		/// Combined with FlagsHelper, so flags stack, for example Ready together with AutoSpins and
		/// WillRunBonusGame.
		/// </summary>
		private SlotMachineState _slotsMachineStates;

		private AutoSpinsRunner       _cachedAutoSpinner;
		private FreeSpinsRunner       _cachedFreeSpinner;
		private BaseBarSpinner        _cachedBarsSystem;
		private MiniGameRunner        _cachedMiniGameRunner;
		private BetsBlock             _cachedBetsBlock;
		private SpinsBlock            _cachedSpinsBlock;
		private WinsBlock             _cachedWinsBlock;

		/// <summary>
		/// Remaining auto spins saved when a bonus or free-spins popup pauses the auto runner; a
		/// non-zero value means a resume is pending, which ClosePopup checks and UnPauseAutoSpins
		/// consumes.
		/// </summary>
		private int                   _pausedAutoSpins;
		/// <summary>
		/// Stored by LevelUp and shown later in the level-up popup once the spin completes.
		/// </summary>
		private float                 _prizecoinsSum;
		/// <summary>
		/// Prize id claimed by ChartboostOnDidCompleteRewardedVideo after a rewarded video or on
		/// Reset.
		/// </summary>
		private string                _prizecoinsIdForAds;

		/// <summary>
		/// Kept so the WaitFreeSpinsClosing coroutine can pass the same multiplier text to its
		/// popup.
		/// </summary>
		private string  _fsWinMult;

		/// <summary>
		/// True while a bonus game, collect bonus or free spins has been won but its popup has not
		/// yet been dismissed; ChangeState refuses Spins and CheckOutOfCoins stays quiet meanwhile.
		/// </summary>
		public bool WillChangeFromSpins
		{
			get { return FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunBonusGame) || FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunCollectBonusGame) || FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunFreeSpins); }
		}

		public bool AutoSpins
		{
			get { return FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins); }
		}

		/// <summary>
		/// Must run before Reset, which removes exactly these subscriptions.
		/// </summary>
		public void Init()
		{
			// Runs before the fields below are cached; ChangeState finds the spins and wins blocks
			// itself, and its None branch never touches _cachedBetsBlock, which is still null
			// here.
			ChangeState(SlotMachineState.None);

			_SpinBtn.OnClick += SpinBtnOnClick;
			_SpinBtn.OnHold  += SpinBtnOnHold;

			_cachedAutoSpinner               =  FindObjectOfType<AutoSpinsRunner>();
			_cachedAutoSpinner.Spin          += OnAutoSpinsSpin;
			_cachedAutoSpinner.Complete      += OnAutoSpinsComplete;
			_cachedAutoSpinner.OnStarted     += OnAutoSpinsStarted;

			_cachedBarsSystem                =  FindObjectOfType<BaseBarSpinner>();

			_cachedMiniGameRunner            =  FindObjectOfType<MiniGameRunner>();
			_cachedFreeSpinner               =  FindObjectOfType<FreeSpinsRunner>();
			_cachedBetsBlock                 =  FindObjectOfType<BetsBlock>();
			_cachedSpinsBlock                =  FindObjectOfType<SpinsBlock>();
			_cachedWinsBlock                 =  FindObjectOfType<WinsBlock>();

			_cachedBetsBlock.Init();

			// The free-spins controller is looked up on each use rather than cached, here and in
			// Reset and WaitFreeSpinsClosing.
			FindObjectOfType<FreeSpinsController>().Init();
			FindObjectOfType<FreeSpinsController>().FreeSpinsStateChanged += OnFreeSpinsStateChanged;

			_cachedWinsBlock.Init();

			PopupManager.Instance.PopupClosed += ClosePopup;

			_SpinBtn.UnLockBtn();
		}

		public void BackToLobby()
		{
			Analytics.CustomEvent("In-Game.LobbyBtnPresed");
			GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
										  .SetEventCategory("In-Game")
										  .SetEventAction("LobbyBtnPresed"));
		}

		/// <summary>
		/// This method removes the handlers Init added.
		/// </summary>
		public void Reset()
		{
			_SpinBtn.UnLockBtn();
			_SpinBtn.OnClick                          -= SpinBtnOnClick;
			_SpinBtn.OnHold                           -= SpinBtnOnHold;
			_cachedAutoSpinner.Spin                   -= OnAutoSpinsSpin;
			_cachedAutoSpinner.Complete               -= OnAutoSpinsComplete;
			_cachedAutoSpinner.OnStarted              -= OnAutoSpinsStarted;
			FindObjectOfType<FreeSpinsController>().FreeSpinsStateChanged -= OnFreeSpinsStateChanged;
			PopupManager.Instance.PopupClosed         -= ClosePopup;

			// Closing popups before resetting the blocks lets any open bonus or free-spins popup
			// go away before the screen is left.
			PopupManager.Instance.OnClickForClose();
			FindObjectOfType<FreeSpinsController>().Reset();
			_cachedBetsBlock.Reset();

			// Only an auto run is stopped here; a free-spins run is ended through
			// FreeSpinsController.Reset above.
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
			{
				_cachedAutoSpinner.ForceStop();
			}

			_balanceEndExpUi.SetLevelTxt(SharedData.PlayerLevel.name);

			// Adds free-spin winnings that were never credited to the displayed balance, for
			// example a balance of 1000 with 250 uncredited shows 1250.
			if (_cachedWinsBlock.FSWinNotCredited > 0)
			{
				_balanceEndExpUi.SetBalanceTxtWhithEffects(_balanceEndExpUi.Balance + _cachedWinsBlock.FSWinNotCredited);
			}

			// A level-up still awaiting its popup gets its ad prize claimed directly; passing -999
			// makes the handler skip removing the popup-closed subscription.
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WaitLevelUp))
			{
				ChartboostOnDidCompleteRewardedVideo(CBLocation.Default, -999);
			}

			// The stored bet index is reset to -1 when leaving the machine.
			PlayerPrefs.SetInt("BetIndx", -1);
		}

		/// <summary>
		/// The spins and wins blocks are updated before the switch below, so they receive the
		/// requested state even when a guard then returns; the wins block is not told about
		/// FreeSpins here.
		/// </summary>
		public void ChangeState(SlotMachineState state)
		{
			Debug.Log("[SlotsUI] ChangeState " + state);

			if (_cachedSpinsBlock == null)
				_cachedSpinsBlock = FindObjectOfType<SpinsBlock>();

			if (_cachedWinsBlock == null)
				_cachedWinsBlock = FindObjectOfType<WinsBlock>();

			if (_cachedSpinsBlock != null)
				_cachedSpinsBlock.SwitchText(state);
			if (_cachedWinsBlock != null && state != SlotMachineState.FreeSpins)
				_cachedWinsBlock.ChangeState(state, null);

			switch (state)
			{
				// Clears each flag listed below one by one and then sets None, so Ready must be
				// set again before most other transitions are accepted.
				case SlotMachineState.None:
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.Ready);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunFreeSpins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunFreeSpins);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunBonusGame))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunBonusGame);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunCollectBonusGame))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunCollectBonusGame);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.FreeSpins);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.AutoSpins);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Spins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.Spins);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WaitLevelUp))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WaitLevelUp);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WaitServerData))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WaitServerData);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.SpinIsRun))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.SpinIsRun);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.SpinIsEnd))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.SpinIsEnd);
					// Set is OR-based, so this call adds only whatever bits None carries.
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.None);
					break;
				case SlotMachineState.Ready:
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.Ready);
					break;
				// SpinIsRun and SpinIsEnd exclude each other; during auto or free spins both
				// requests are ignored without a log, so the bets buttons stay as they were.
				case SlotMachineState.SpinIsRun:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins) || FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
						return;
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.SpinIsEnd))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.SpinIsEnd);

					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.SpinIsRun);
					_cachedBetsBlock.LockBetsBtns();
					break;
				// Unlocks the bet buttons that SpinIsRun locked.
				case SlotMachineState.SpinIsEnd:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins) || FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
						return;
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.SpinIsRun))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.SpinIsRun);

					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.SpinIsEnd);
					_cachedBetsBlock.UnlockBetsBtns();
					break;
				// Manual spinning is refused while a won bonus or free spins waits on its popup;
				// otherwise it clears the auto, free, pending-bonus and level-up flags.
				case SlotMachineState.Spins:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					if (WillChangeFromSpins)
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, WillChangeFromSpins");
						return;
					}
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.AutoSpins);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.FreeSpins);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunBonusGame))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunBonusGame);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunCollectBonusGame))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunCollectBonusGame);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WaitLevelUp))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WaitLevelUp);
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.Spins);
					break;
				// Refused during free spins; leaves FreeSpins untouched elsewhere, so auto spins
				// can continue after a free-spins run ends.
				case SlotMachineState.AutoSpins:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, FreeSpins");
						return;
					}
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Spins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.Spins);
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.AutoSpins);
					break;
				// Clears WillRunFreeSpins because the pending free spins have now started;
				// AutoSpins is kept so OnFreeSpinsStateChanged can resume it.
				case SlotMachineState.FreeSpins:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, FreeSpins");
						return;
					}
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Spins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.Spins);
					if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunFreeSpins))
						FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunFreeSpins);
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.FreeSpins);
					break;
				// The three pending-outcome flags and WaitLevelUp only need Ready; they are
				// cleared by SpinBtnOnClick, by the Spins or None transitions, or by the level-up
				// handlers.
				case SlotMachineState.WillRunFreeSpins:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.WillRunFreeSpins);
					break;
				case SlotMachineState.WillRunBonusGame:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.WillRunBonusGame);
					break;
				case SlotMachineState.WillRunCollectBonusGame:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.WillRunCollectBonusGame);
					break;
				case SlotMachineState.WaitLevelUp:
					if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.Ready))
					{
						Debug.LogError("[SlotsUI] ChangeState to " + state + " impossible, not ready");
						return;
					}
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.WaitLevelUp);
					break;
				// The only transition other than None and Ready accepted without Ready.
				case SlotMachineState.WaitServerData:
					FlagsHelper.Set(ref _slotsMachineStates, SlotMachineState.WaitServerData);
					break;
			}
		}

		/// <summary>
		/// Guards run in order: reels must exist, the spin-o-meter must not await the server, free
		/// spins ignore clicks, and a level-up wait blocks clicks unless a spin is already turning.
		/// </summary>
		public void SpinBtnOnClick()
		{
			if (!_cachedBarsSystem.FieldCreated)
			{
				return;
			}
			if (FindObjectOfType<SpinOMeterUI>().WaitServerData)
			{
				Debug.LogError("SpinBtnOnClick -> SpinOMeterUI WaitServerData");
				return;
			}
			PopupManager.Instance.OnClickForClose();

			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
			{
				Debug.LogError("SpinBtnOnClick _freeSpins");
				return;
			}
			if (!_cachedBarsSystem.SpinInProgres && FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WaitLevelUp))
			{
				Debug.LogError("SpinBtnOnClick NewLevel wait");
				return;
			}

			// Without a return here, a locked button can still dismiss a pending bonus or
			// free-spins popup below; only the plain spin branch rejects it.
			if (!_SpinBtn.interactable)
			{
				Debug.LogError("SpinBtnOnClick LockSpinBtnClicked");
				if (LockSpinBtnClicked != null)
					LockSpinBtnClicked();
			}

			//Если выиграл бонусную игру
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunCollectBonusGame))
			{
				Debug.LogError("SpinBtnOnClick WillRunCollectBonusGame");
				// If the popup does not close yet the flag stays set, so the next click retries;
				// pending outcomes are handled in priority order collect bonus, free spins, bonus
				// game.
				if (!PopupManager.Instance.CloseBonusGame())
					return;

				FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunCollectBonusGame);
				_cachedBetsBlock.SaveBetIndx();
				FindObjectOfType<CollectBonusThemeUI>().RunBonusGame();
			}
			//Если выиграл фриспины
			else if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunFreeSpins))
			{
				Debug.LogError("SpinBtnOnClick WillRunFreeSpins");
				// Free spins won during an auto run are started by WaitFreeSpinsClosing instead,
				// so ActivateBonus is skipped in that case.
				if (!PopupManager.Instance.CloseFreeSpins())
					return;

				//если авспины, еще не начались они начнутся по клику запуска бар спининга
				if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
					_cachedMiniGameRunner.ActivateBonus();

				FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunFreeSpins);
			}
			//Если выиграл бонусную игру, ждем открытие попапа
			else if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunBonusGame))
			{
				Debug.LogError("SpinBtnOnClick WillRunBonusGame");
				if (!PopupManager.Instance.CloseBonusGame())
					return;


				_cachedMiniGameRunner.ActivateBonus();
				FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WillRunBonusGame);
				_cachedBetsBlock.SaveBetIndx();
			}
			else
			{
				// In the plain branch a locked button or an open popup swallows the click.
				if (!_SpinBtn.interactable)
				{
					Debug.LogError("SpinBtnOnClick interactable");
					return;
				}
				if (PopupManager.Instance.WasOpenPopup)
				{
					Debug.LogError("SpinBtnOnClick WasOpenPopup");
					return;
				}

				//если крутит авспинер, то это клик остановки
				if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
				{
					Debug.LogError("SpinBtnOnClick Stop AutoSpins!");
					_cachedAutoSpinner.Stop();
					_cachedBarsSystem.StopAllReels();

					return;
				}

				//если начался штатный спин, фейковый баланс
				if (!_cachedBarsSystem.SpinInProgres)
				{
					ShowFakeBalanceAndExp();
				}

				// Analytics failures are caught and logged so they never prevent the spin call
				// below; a click during a running spin is logged as ForcedSpinStop rather than
				// SpinBtnPressed.
				try
				{
					if (!_cachedBarsSystem.SpinInProgres)
					{
						Analytics.CustomEvent("In-Game.SpinBtnPressed");
						GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
															.SetEventCategory("In-Game")
															.SetEventAction("SpinBtnPressed"));
					}
					else
					{
						Analytics.CustomEvent("In-Game.ForcedSpinStop");
						GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
						                                    .SetEventCategory("In-Game")
						                                    .SetEventAction("ForcedSpinStop"));
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("[UnityAnalytics] Exception " + e);
				}

				// Called both to start reels and while reels are already turning.
				_cachedBarsSystem.StartSpinning();
			}
		}

		/// <summary>
		/// A long press starts an open-ended auto run; OnAutoSpinsStarted then sets the AutoSpins
		/// flag.
		/// </summary>
		private void SpinBtnOnHold()
		{
			PopupManager.Instance.OnClickForClose();

			//если авторан, не трогаем
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
			{
				return;
			}

			//если не хватает монет - выходим
			if(CheckOutOfCoins())
			{
				return;
			}

			//если штатный спин запустился, и управление запрещено, не мешаем им крутиться.
			if (!_cachedBarsSystem.SpinInProgres && FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WaitLevelUp))
			{
				return;
			}

			//для авторана попапы не закрываем.
			if (PopupManager.Instance.WasOpenPopup)
			{
				return;
			}

			// The analytics label is fixed and does not follow the count passed here.
			_cachedAutoSpinner.StartSpins(999999, 0.6f);

			string eventCount = "Infinit";

			Analytics.CustomEvent("In-Game.AutoSpinUsed", new Dictionary<string, object>() { { "Count", eventCount } });
			GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
			                                    .SetEventCategory("In-Game")
			                                    .SetEventAction("AutoSpinUsed")
			                                    .SetEventLabel(eventCount));
		}

		private void OnAutoSpinsStarted()
		{
			ChangeState(SlotMachineState.AutoSpins);
		}

		/// <summary>
		/// Each auto spin updates the displayed balance and ends the run once the balance cannot
		/// cover the total bet, for example a balance of 80 against a bet of 100.
		/// </summary>
		private void OnAutoSpinsSpin()
		{
			ShowFakeBalanceAndExp();

			if (_balanceEndExpUi.Balance < _cachedBetsBlock.GetUsedTotalBet())
			{
				_cachedAutoSpinner.Stop();
			}
		}

		/// <summary>
		/// Returning to manual mode, then showing an offer or buy-coins popup if the balance no
		/// longer covers a bet.
		/// </summary>
		private void OnAutoSpinsComplete()
		{
			ChangeState(SlotMachineState.Spins);

			CheckOutOfCoins();
		}

		/// <summary>
		/// Called with true when free spins begin and false when they end.
		/// </summary>
		private void OnFreeSpinsStateChanged(bool freeSpinsActive)
		{
			if (freeSpinsActive)
			{
				ChangeState(SlotMachineState.FreeSpins);
			}
			else
			{
				// Cleared directly rather than through ChangeState, which has no transition out of
				// FreeSpins except None and Spins.
				FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.FreeSpins);

				if (!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
				{
					ChangeState(SlotMachineState.Spins);
				}

				// Free spins retriggered during the run leave sticky symbols and the button as
				// they are, since another run is about to begin.
				if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WillRunFreeSpins))
					return;

				_cachedBarsSystem.ResetStickySymbols();
				_SpinBtn.gameObject.SetActive(true);

				// An auto run paused for the free spins resumes here, and the saved count is
				// dropped so ClosePopup and UnPauseAutoSpins do not resume it again.
				if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
				{
					_cachedAutoSpinner.UnPause();
					_pausedAutoSpins = 0;
				}
				else
				{
					_cachedSpinsBlock.SwitchText(SlotMachineState.SpinIsEnd);
				}
			}
		}

		/// <summary>
		/// Ignored during free spins; otherwise marks the bonus as pending so the next spin click
		/// opens it.
		/// </summary>
		public void SwitchToRunMiniGame(Prize prize)
		{
			Debug.Log("0 SwitchToRunMiniGame");
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
				return;

			ChangeState(SlotMachineState.WillRunBonusGame);
			if(!FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
				_cachedSpinsBlock.SwitchText(SlotMachineState.SpinIsEnd);
			else
			{
				// During auto spins the remaining count is saved before pausing;
				// ShowBonusGamePopup below then stops the runner and clears AutoSpins.
				_pausedAutoSpins = _cachedAutoSpinner.RemainingSpins;
				_cachedAutoSpinner.Pause();

			}

			// Passing false keeps WillRunCollectBonusGame unset, so SpinBtnOnClick handles this as
			// a regular bonus game.
			ShowBonusGamePopup(false);
		}

		/// <summary>
		/// Ends any auto run before showing the popup, and locks bets until the bonus is dismissed.
		/// </summary>
		public void ShowBonusGamePopup(bool isCollectBonus)
		{
			if(FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
			{
				_cachedAutoSpinner.Stop();
				FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.AutoSpins);
			}

			// The collect flag is set after AutoSpins is cleared, so SpinBtnOnClick takes its
			// collect branch on the next click.
			if (isCollectBonus)
				ChangeState(SlotMachineState.WillRunCollectBonusGame);

			_cachedBetsBlock.LockBetsBtns();
			PopupManager.Instance.ShowBonusGame();
		}

		/// <summary>
		/// The multiplier is stored before branching because the auto-spin path reads it from the
		/// field inside the coroutine.
		/// </summary>
		public void SwitchToRunFreeSpins(string fsWinMult)
		{
			ChangeState(SlotMachineState.WillRunFreeSpins);
			_fsWinMult = fsWinMult;
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
			{
				// During auto spins the free spins start without a click once their popup closes.
				StartCoroutine(WaitFreeSpinsClosing());
				return;
			}
			
			// A retrigger during running free spins only sets WillRunFreeSpins, which
			// OnFreeSpinsStateChanged checks when the run ends.
			if(FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
				return;
			
			PopupManager.Instance.ShowFreeSpins(false, fsWinMult);
			_cachedSpinsBlock.SwitchText(SlotMachineState.SpinIsEnd);
			// Unlocked so the next click reaches SpinBtnOnClick's WillRunFreeSpins branch, which
			// closes this popup.
			_SpinBtn.UnLockBtn();
		}

		/// <summary>
		/// Pauses the auto run, shows the free-spins popup with true, polls once per frame until it
		/// is gone, then starts free spins with no argument.
		/// </summary>
		IEnumerator WaitFreeSpinsClosing()
		{
			_pausedAutoSpins = _cachedAutoSpinner.RemainingSpins;
			_cachedAutoSpinner.Pause();

			PopupManager.Instance.ShowFreeSpins(true, _fsWinMult);
			while (PopupManager.Instance.HasFreeSpinsPopup)
			{
				yield return new WaitForEndOfFrame();
			}


			// When free spins begin, OnFreeSpinsStateChanged(true) switches the state to
			// FreeSpins.
			FindObjectOfType<FreeSpinsController>().ActivateFreeSpins(null);
		}

		/// <summary>
		/// Returns true when the balance cannot cover the bet, no won outcome is pending and no
		/// spin is running, for example a balance of 40 against a bet of 50 between spins.
		/// </summary>
		private bool CheckOutOfCoins()
		{
			if (_balanceEndExpUi.Balance < _cachedBetsBlock.GetUsedTotalBet() && !WillChangeFromSpins &&
				!_cachedBarsSystem.SpinInProgres)
			{
				// The buy-coins popup and its events appear only when the offer system requests no
				// no-coins offer for the slots screen.
				if (!FindObjectOfType<OffersShower>().ShowOffer(OfferLocation.Slots, OfferTrigger.NoCoins))
				{
					PopupManager.Instance.ShowBuyCoinsPopup();

					Analytics.CustomEvent("In-Game.OutOfCoinsPopupShowed");
					GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
					                                    .SetEventCategory("In-Game")
					                                    .SetEventAction("OutOfCoinsPopupShowed"));
					AppsFlyer.trackRichEvent("Lobby.OutOfCoins", new Dictionary<string, string>()
					{
						{ "Theme", SharedData.ThemeId},
						{ "Level", SharedData.PlayerLevel.name}
					});
				}

				// True is returned whether the offer or the buy-coins popup was shown, so callers
				// stop in both cases.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the displayed balance and experience ahead of the server result for a spin.
		/// </summary>
		private void ShowFakeBalanceAndExp()
		{
			// For example a balance of 30 with a bet of 50 gives -20, so nothing is shown.
			if (_balanceEndExpUi.Balance - _cachedBetsBlock.GetUsedTotalBet() < 0)
				return;

			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.WaitLevelUp))
			{
				Debug.LogError("ShowFakeBalanceAndExp _needWaitLevelUp");
				return;
			}

			_balanceEndExpUi.ShowFakeBalanceAndExp();
		}

		public void PauseAutoSpins()
		{
			_cachedAutoSpinner.Pause();
		}

		/// <summary>
		/// Free spins take precedence; when neither flag is set nothing is paused.
		/// </summary>
		public void PauseSpins()
		{
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
			{
				_cachedFreeSpinner.Pause();
			}
			else if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
			{
				_cachedAutoSpinner.Pause();
			}
		}

		/// <summary>
		/// Resumes only an auto run that was paused with a saved count, then clears that count.
		/// </summary>
		public void UnPauseAutoSpins()
		{
			UnLockSpinBtn();
			if (_pausedAutoSpins > 0)
			{
				_cachedAutoSpinner.UnPause();
				_pausedAutoSpins = 0;
			}
		}

		public void UnLockSpinBtn()
		{
			_SpinBtn.gameObject.SetActive(true);
			_SpinBtn.UnLockBtn();
		}

		public void DisableSpinBtn()
		{
			_SpinBtn.LockBtn();
		}

		/// <summary>
		/// Leaves the button as it is during auto spins.
		/// </summary>
		public void SwitchToStopAll()
		{
			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins))
				return;
			
			_SpinBtn.UnLockBtn();
		}

		/// <summary>
		/// Any popup closing resumes paused reels and whichever spin runner is active.
		/// </summary>
		public void ClosePopup(string id)
		{
			_cachedBarsSystem.UnPauseSpinning();

			if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins))
			{
				_cachedFreeSpinner.UnPause();
			}
			else if (FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins) && _pausedAutoSpins == 0)
			{
				_cachedAutoSpinner.UnPause();
			}
		}

		/// <summary>
		/// Needs Ready for WaitLevelUp to be set, which blocks manual clicks and fake balance
		/// updates until the level-up popup is handled.
		/// </summary>
		public void LevelUp(NewLevelPrize newLevelData)
		{
			ChangeState(SlotMachineState.WaitLevelUp);
			PauseSpins();

			var currentLevelIndex   = newLevelData.currentLevelIndex;
			_prizecoinsSum          = newLevelData.basePrize.prizecoinsSum;
			// Saved for later: the base prize sum for the popup text and the ads prize id for the
			// video reward.
			_prizecoinsIdForAds     = newLevelData.adsPrize.prizecoinsId;

			var  levels                                = SharedData.GetLevels();
			// The level-up popup is deferred until the current spin completes.
			_cachedBarsSystem.OnSpinCompleted += CachedBarsSystemOnSpinCompleted;
			if (currentLevelIndex + 1 >= levels.Count)
			{
				Debug.LogError(new Exception("No levels avaible!"));
			}
			// The last level is its own next level, as at loading.
			SharedData.SetPlayerLevel(levels[currentLevelIndex], levels[Math.Min(currentLevelIndex + 1, levels.Count - 1)]);
			CollectPrizeCoinsRequest request = new CollectPrizeCoinsRequest();
			request.prizecoinsId = newLevelData.basePrize.prizecoinsId;
			// The base prize is claimed immediately without a response callback.
			WebRequestManager.Instance.Send<CollectPrizeCoinsRequest>(Commands.CollectPrizeCoinsById, request);
			FindObjectOfType<HourlyBonusUi>().UpdateLevel();

			Analytics.CustomEvent("In-Game.LevelUp", new Dictionary<string, object>()
			{
				{"Level", levels[currentLevelIndex].name }
			});

			GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
												.SetEventCategory("In-Game")
												.SetEventAction("LevelUp")
												.SetEventLabel(levels[currentLevelIndex].name));

			AppsFlyer.trackRichEvent("In-Game.LevelUp", new Dictionary<string, string>()
			{
				{"Level", levels[currentLevelIndex].name }
			});
		}

		/// <summary>
		/// Unsubscribes first so the handler runs once per level-up.
		/// </summary>
		private void CachedBarsSystemOnSpinCompleted()
		{
			_cachedBarsSystem.OnSpinCompleted -= CachedBarsSystemOnSpinCompleted;
			
			_cachedBetsBlock.UpdateBetAfterNewLevel();
			PopupManager.Instance.LevelUpPopupClosed += InstanceOnLevelUpPopupClosed;

			// The third argument is true during auto or free spins, and the fourth when a new
			// theme is set.
			PopupManager.Instance.ShowLevelUp(SharedData.PlayerLevel.name, LocaleHelper.ToCoins(_prizecoinsSum), 
				(FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.AutoSpins) || FlagsHelper.IsSet(_slotsMachineStates, SlotMachineState.FreeSpins)),!string.IsNullOrEmpty(SharedData.NewTheme));
		}

		/// <summary>
		/// Subscribes the completion handler and starts a rewarded video from the level-up popup.
		/// </summary>
		public void ShowAds()
		{
			Analytics.CustomEvent("LevelUp.rewarded.badge.pressed");
			GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
												.SetEventCategory("LevelUp")
												.SetEventAction("rewarded.badge.pressed"));

			// Removed first, so a tap after an unfinished video does not add the handler twice.
			Chartboost.didCompleteRewardedVideo -= ChartboostOnDidCompleteRewardedVideo;
			Chartboost.didCompleteRewardedVideo += ChartboostOnDidCompleteRewardedVideo;
			Chartboost.showRewardedVideo(CBLocation.Default);
		}

		/// <summary>
		/// Called by Chartboost after a completed video or directly by Reset; either way it claims
		/// the ads prize once and unsubscribes itself.
		/// </summary>
		private void ChartboostOnDidCompleteRewardedVideo(CBLocation cbLocation, int reward)
		{
			Analytics.CustomEvent("LevelUp.rewarded.badge.shown");
			GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
												.SetEventCategory("LevelUp")
												.SetEventAction("rewarded.badge.shown"));

			// On a real video completion the popup-closed handler is removed, since the response
			// callback closes the popup, updates the level and clears WaitLevelUp itself.
			if(reward != -999)
				PopupManager.Instance.LevelUpPopupClosed -= InstanceOnLevelUpPopupClosed;

			Chartboost.didCompleteRewardedVideo -= ChartboostOnDidCompleteRewardedVideo;

			CollectPrizeCoinsRequest request = new CollectPrizeCoinsRequest();
			request.prizecoinsId = _prizecoinsIdForAds;

			WebRequestManager.Instance.Send<CollectPrizeCoinsRequest, CollectPrizeCoinsById>(Commands.CollectPrizeCoinsById, request, CollectPrizeResponeCallback);
		}

		/// <summary>
		/// Response to the ads prize claim: closes the level-up popup, refreshes the level display
		/// and allows spinning again.
		/// </summary>
		private void CollectPrizeResponeCallback(CollectPrizeCoinsById collectPrizeCoinsById)
		{
			PopupManager.Instance.CloseLevelUpPopup();

			_balanceEndExpUi.UpdateLevel();
			
			FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WaitLevelUp);
		}

		/// <summary>
		/// Ends the level-up wait when the popup is dismissed without a video reward.
		/// </summary>
		private void InstanceOnLevelUpPopupClosed(bool goToNewTheme)
		{
			FlagsHelper.Unset(ref _slotsMachineStates, SlotMachineState.WaitLevelUp);

			PopupManager.Instance.LevelUpPopupClosed -= InstanceOnLevelUpPopupClosed;
			// A video asked for from the closed popup no longer claims its prize.
			Chartboost.didCompleteRewardedVideo -= ChartboostOnDidCompleteRewardedVideo;
			// The level display is refreshed only when staying on this machine.
			if (goToNewTheme)
				return;

			_balanceEndExpUi.UpdateLevel();
		}
	}
}
