using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Components.WinCombo;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.SlotsUI;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
	/// <summary>
	/// The reel field: builds the bars of the current theme, spins them on the server's results and
	/// reports the spin through its events. The component stays active; only the reels live under
	/// the slot screen's field.
	/// </summary>
	public class BaseBarSpinner : MonoBehaviour, IBarsSystem
	{
		/// <summary>
		/// Reel motion phases.
		/// </summary>
		public enum PhaseType
		{
			Start,
			Rotation,
			Stop
		}

		public event Action OnSpinCompleted;
		public event Action OnSpinStarted;
		public event Action<bool> OnSpinPaused;
		public event Action<int> AnticipationStatred;
		public event Action<WinData> WasWin;
		public event Action<int, bool, bool> OnReelStop;
		public event Action<List<SpoofedBar>> OnSpoofedBars;
		public event Action<bool, BonusGameProgress, BonusGamePrize> CollectBonusGameUpdate;

		[SerializeField] private BaseBar _barPrefab;
		[SerializeField] private Transform _field;
		[SerializeField] private float _barSizeX = 2f;
		[SerializeField] private float _barSizeY = 2f;
		[SerializeField] private float _barsOffsetByX;
		[SerializeField] private float _spinTime = 1f;
		[SerializeField] private float _reelStopInterval = 0.3f;
		[SerializeField] private float _anticipationTime = 1.5f;

		private static readonly BarSize SingleBar = new BarSize(1, 1);

		/// <summary>
		/// Bars by column and row; a revealed symbol stands over its field bar until the next spin.
		/// </summary>
		private BaseBar[,] _bars;
		private BaseBar[,] _revealedBars;
		private readonly List<SpinResult.Position> _stickers = new List<SpinResult.Position>();
		private SpinResult _result;
		private bool _stopRequested;

		public bool SpinInProgres { get; private set; }

		public bool IsPaused { get; private set; }

		public bool FieldCreated { get; private set; }

		/// <summary>
		/// Builds the reels of the current theme from its config, its strips and the strip changes
		/// PrepareGame sent, each showing a random stretch of its strip.
		/// </summary>
		public void CreateField()
		{
			ClearField();
			var config = SharedData.GetGameData(SharedData.ThemeId);
			int cols = config.size.cols;
			int rows = config.size.rows;
			_bars = new BaseBar[cols, rows];
			_revealedBars = new BaseBar[cols, rows];
			for (int c = 0; c < cols; c++)
			{
				var reel = new GameObject("Reel" + c);
				reel.transform.SetParent(_field, false);
				reel.transform.localPosition = new Vector3(_barSizeX * (c - cols / 2) - _barsOffsetByX, 0f);
				var strip = GetStrip(config.strips[c % config.strips.Count]);
				int start = UnityEngine.Random.Range(0, strip.Length);
				for (int r = 0; r < rows; r++)
				{
					_bars[c, r] = NewBar(reel.transform, "Bar" + r, r);
					_bars[c, r].Init(strip[(start + r) % strip.Length], SingleBar, r, BarVisualState.Default);
				}
			}
			FieldCreated = true;
			FindObjectOfType<ReelSounds>().CreateSounds(cols, _barSizeX, _barsOffsetByX);
			if (SharedData.CollectBonusGame != null && CollectBonusGameUpdate != null)
				CollectBonusGameUpdate(true, SharedData.CollectBonusGame, null);
		}

		public void ClearField()
		{
			StopAllCoroutines();
			FieldCreated = false;
			SpinInProgres = false;
			_stickers.Clear();
			for (int i = _field.childCount - 1; i >= 0; i--)
				Destroy(_field.GetChild(i).gameObject);
			_bars = null;
			_revealedBars = null;
		}

		private int[] GetStrip(Strip strip)
		{
			var symbols = (int[])strip.symbols.Clone();
			var changes = SharedData.Strips != null ? SharedData.Strips.strips.Find(s => s.id == strip.id) : null;
			if (changes != null && changes.replacements != null)
				foreach (var replacement in changes.replacements)
					symbols[replacement.index] = replacement.symbol;
			return symbols;
		}

		private BaseBar NewBar(Transform reel, string barName, int row)
		{
			var bar = Instantiate(_barPrefab, reel);
			bar.name = barName;
			bar.gameObject.SetActive(true);
			bar.transform.localPosition = new Vector3(0f, -_barSizeY * row);
			return bar;
		}

		/// <summary>
		/// Starts a spin from idle; while a spin runs it stops the reels instead.
		/// </summary>
		public void StartSpinning()
		{
			if (SpinInProgres)
			{
				StopAllReels();
				return;
			}

			SpinInProgres = true;
			_stopRequested = false;
			_result = null;
			KeepRevealedBars();

			FindObjectOfType<WinCombos>().Stop();
			if (OnSpinStarted != null) OnSpinStarted();
			var slotsUI = FindObjectOfType<SlotsUI>();
			slotsUI.ChangeState(SlotMachineState.SpinIsRun);
			slotsUI.SwitchToStopAll();

			foreach (var bar in _bars)
				if (!IsSticky(bar)) bar.SwitchToBlur();

			SendSpinRequest();
			StartCoroutine(Spin());
		}

		private void SendSpinRequest()
		{
			var freeSpins = FindObjectOfType<FreeSpinsController>();
			if (freeSpins.FreeSpins)
			{
				var request = new FreeSpinRequest();
				request.portionId = freeSpins.GetFreeSpinsId();
				WebRequestManager.Instance.Send<FreeSpinRequest, FreeSpinResultResponse>(Commands.FreeSpinResult, request,
					response => _result = response.freeSpinResult);
			}
			else
			{
				var bets = FindObjectOfType<BetsBlock>();
				var request = new SpinRequest();
				request.betPerLine = bets.GetBetPerLine().ToString("F", CultureInfo.InvariantCulture);
				request.pricePerLine = bets.GetPricePerLine();
				request.winMultiplier = "1";
				WebRequestManager.Instance.Send<SpinRequest, SpinResultResponse>(Commands.SpinResult, request,
					response => _result = response.spinResult);
			}
		}

		/// <summary>
		/// Reels turn for the spin time, then stop one by one on the result; an anticipated reel
		/// turns longer. A stop request skips the waits once the result is in.
		/// </summary>
		private IEnumerator Spin()
		{
			yield return Turn(_spinTime);
			while (_result == null)
				yield return null;

			SharedData.LastUsedBet = _result.usedBet;
			if (OnSpoofedBars != null)
				OnSpoofedBars(_result.symbolPositions.Select(p => new SpoofedBar { Transform = _bars[p.column, p.row].transform, Position = p }).ToList());

			var anticipation = _result.anticipation != null && _result.anticipation.columns != null ? _result.anticipation.columns : new bool[0];
			for (int c = 0; c < _bars.GetLength(0); c++)
			{
				bool anticipated = c < anticipation.Length && anticipation[c] && !_stopRequested;
				if (anticipated)
				{
					if (AnticipationStatred != null) AnticipationStatred(c);
					for (int r = 0; r < _bars.GetLength(1); r++) _bars[c, r].AnimateBackground(true);
					yield return Turn(_anticipationTime);
					for (int r = 0; r < _bars.GetLength(1); r++) _bars[c, r].AnimateBackground(false);
				}
				else if (c > 0)
				{
					yield return Turn(_reelStopInterval);
				}
				StopReel(c);
				if (OnReelStop != null) OnReelStop(c, anticipated, anticipated && _result.anticipation.success);
			}

			CompleteSpin();
		}

		private IEnumerator Turn(float time)
		{
			float t = 0f;
			while (t < time && !(_stopRequested && _result != null))
			{
				yield return null;
				if (!IsPaused) t += Time.deltaTime;
			}
		}

		/// <summary>
		/// Shows the result's symbols on a reel; a placeholder symbol shows until it is revealed.
		/// </summary>
		private void StopReel(int column)
		{
			foreach (var position in _result.symbolPositions.Where(p => p.column == column))
			{
				var bar = _bars[position.column, position.row];
				if (IsSticky(bar)) continue;
				bool sticky = _result.stickers != null && _result.stickers.Contains(position);
				bar.SwitchToSimple();
				bar.Init(position.placeholder != 0 ? position.placeholder : position.symbol, SingleBar, position.row,
					sticky ? BarVisualState.Sticky : BarVisualState.Default);
				if (sticky) _stickers.Add(position);
			}
		}

		private void CompleteSpin()
		{
			var specials = _result.specials == null ? null : _result.specials
				.Select(s => new MiniGameRunner.SpecialSymbolData { Special = s, FreeSpins = _result.portions }).ToList();
			var reveal = _result.symbolPositions.Where(p => p.placeholder != 0).ToList();
			if (WasWin != null) WasWin(new WinData(_result.win, _result.lines, null, specials, reveal));

			var slotsUI = FindObjectOfType<SlotsUI>();
			if (SharedData.CollectBonusGame != null && CollectBonusGameUpdate != null)
				CollectBonusGameUpdate(false, _result.bonusProgress, _result.bonusPrize);
			if (_result.newLevelPrize != null)
				slotsUI.LevelUp(_result.newLevelPrize);

			SpinInProgres = false;
			if (OnSpinCompleted != null) OnSpinCompleted();
			slotsUI.ChangeState(SlotMachineState.SpinIsEnd);
		}

		public void StopAllReels()
		{
			if (SpinInProgres) _stopRequested = true;
		}

		public void PauseSpinning()
		{
			if (IsPaused) return;
			IsPaused = true;
			if (OnSpinPaused != null) OnSpinPaused(true);
		}

		public void UnPauseSpinning()
		{
			if (!IsPaused) return;
			IsPaused = false;
			if (OnSpinPaused != null) OnSpinPaused(false);
		}

		/// <summary>
		/// The bar that shows the position's symbol now; null off the field.
		/// </summary>
		public BaseBar GetRealBar(SpinResult.Position position)
		{
			if (!OnField(position)) return null;
			return _revealedBars[position.column, position.row] ?? _bars[position.column, position.row];
		}

		public BaseBar GetBarFromField(SpinResult.Position position)
		{
			return OnField(position) ? _bars[position.column, position.row] : null;
		}

		/// <summary>
		/// Puts a new bar with the position's symbol over the field bar there.
		/// </summary>
		public BaseBar CreateBarOnField(SpinResult.Position position, string barName)
		{
			var fieldBar = _bars[position.column, position.row];
			var bar = NewBar(fieldBar.transform.parent, barName, position.row);
			bar.Init(position.symbol, SingleBar, position.row, BarVisualState.Default);
			_revealedBars[position.column, position.row] = bar;
			return bar;
		}

		/// <summary>
		/// The revealed bars take the place of the field bars they covered.
		/// </summary>
		private void KeepRevealedBars()
		{
			for (int c = 0; c < _bars.GetLength(0); c++)
				for (int r = 0; r < _bars.GetLength(1); r++)
					if (_revealedBars[c, r] != null)
					{
						_bars[c, r] = _revealedBars[c, r];
						_revealedBars[c, r] = null;
					}
		}

		private bool OnField(SpinResult.Position position)
		{
			return _bars != null && position.column >= 0 && position.column < _bars.GetLength(0)
				&& position.row >= 0 && position.row < _bars.GetLength(1);
		}

		private bool IsSticky(BaseBar bar)
		{
			return _stickers.Any(p => _bars[p.column, p.row] == bar);
		}

		/// <summary>
		/// The sticky symbols as "column:row:symbol" entries joined by ";".
		/// </summary>
		public string GetStickySymbolsMap()
		{
			return string.Join(";", _stickers.Select(p => p.column + ":" + p.row + ":" + p.symbol));
		}

		public void ResetStickySymbols()
		{
			foreach (var position in _stickers)
				if (OnField(position)) _bars[position.column, position.row].UnStick();
			_stickers.Clear();
		}
	}
}
