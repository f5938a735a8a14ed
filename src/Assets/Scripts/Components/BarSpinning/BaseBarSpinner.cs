using System;
using System.Collections.Generic;
using Assets.Scripts.Components.WinCombo;
using Assets.Scripts.Network.Protocol;
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
	/// <summary>
	/// The reel field: builds the bars of the current theme, spins them on the server's results and
	/// reports the spin through its events.
	/// </summary>
	public class BaseBarSpinner : MonoBehaviour, IBarsSystem
	{
		/// <summary>
		/// Reel motion phases.
		/// </summary>
		public enum PhaseType
		{
			Start,
			Spin,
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

		public bool SpinInProgres { get; private set; }

		public bool IsPaused { get; private set; }

		public bool FieldCreated { get; private set; }

		public void StartSpinning()
		{
		}

		public void StopAllReels()
		{
		}

		public void PauseSpinning()
		{
		}

		public void UnPauseSpinning()
		{
		}

		public BaseBar GetRealBar(SpinResult.Position position)
		{
			return null;
		}

		public BaseBar GetBarFromField(SpinResult.Position position)
		{
			return null;
		}

		public BaseBar CreateBarOnField(SpinResult.Position position, string name)
		{
			return null;
		}

		public string GetStickySymbolsMap()
		{
			return string.Empty;
		}

		public void ResetStickySymbols()
		{
		}
	}
}
