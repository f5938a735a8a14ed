/*
 * Contract for a reel system: it reports spin, pause and field-created state, raises events for
 * spin start, completion, pause, anticipation, wins and each reel stop, and takes commands to
 * start, stop, pause and resume spinning.
 */
using System;
using Assets.Scripts.Components.WinCombo;
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
	public interface IBarsSystem
	{
		bool SpinInProgres { get; }

		bool IsPaused { get; }

		bool FieldCreated { get; }

		event Action OnSpinCompleted;

		event Action OnSpinStarted;

		event Action<bool> OnSpinPaused;

		event Action<int> AnticipationStatred;

		event Action<WinData> WasWin;

		event Action<int, bool, bool> OnReelStop;

		void StartSpinning();

		void StopAllReels();

		void PauseSpinning();

		void UnPauseSpinning();
	}
}
