/*
 * Runs a series of automatic spins on the scene's bar spinner, counting SpinsDone up to MaxSpins.
 * StartSpins launches a coroutine that, for each spin, waits out its own Pause and the bar
 * system's pause, starts the spin, and waits for it to finish. It then waits for win combos and
 * reveals before the delay between spins. Spin, WasSpin and SpinsComplete report progress, and
 * AutoSpinsMode on WinCombos is on for the series and off at completion or Stop. Awake caches both
 * collaborators, so it must run before StartSpins.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.WinCombo;
using UnityEngine;

public class AutoBarSpinner : MonoBehaviour
{
    #region Events

    public event Action Spin;

    public event Action WasSpin;

    public event Action SpinsComplete;

    #endregion

    #region Fields

    private float _pauseTime;

    private IBarsSystem _barsSystem;

    private WinCombos _cachedWinCombos;

    private Coroutine _autoSpinner;

    #endregion

    #region Properties

    public int SpinsDone { get; private set; }

    public int MaxSpins { get; private set; }

    public bool Pause { get; set; }

    #endregion

    #region Methods

    private void Awake()
    {
        _barsSystem = FindObjectOfType<BaseBarSpinner>();
        _cachedWinCombos = FindObjectOfType<WinCombos>();
    }

    /// <summary>
    /// Start spining
    /// </summary>
    /// <param name="count">start count</param>
    /// <param name="max">max count</param>
    /// <param name="pauseTime">pause between spins</param>
    public void StartSpins(int count, int max, float pauseTime)
    {
        _cachedWinCombos.AutoSpinsMode = true;
        MaxSpins = max;
        SpinsDone = count;
        _pauseTime = pauseTime;
        _autoSpinner = StartCoroutine(RunAutoSpins());
    }

    /// <summary>
    /// Stop auto spinning
    /// </summary>
    public void Stop(bool forceStop)
    {
        _cachedWinCombos.AutoSpinsMode = false;
        // Without forceStop the coroutine keeps running, but because SpinsDone now equals MaxSpins
        // it ends at its next completion check and raises SpinsComplete there.
        if (forceStop && _autoSpinner != null)
        {
            StopCoroutine(_autoSpinner);
        }
        SpinsDone = MaxSpins;
    }

    public void IncreaseSpins(int current, int max)
    {
        // current counts the spins left, e.g. current 4 of max 10 gives 6 done.
        SpinsDone = max - current;
        MaxSpins = max;
    }

    private IEnumerator RunAutoSpins()
    {
        Debug.Log("Start from " + SpinsDone + " to " + MaxSpins + " AutoSpins; is paused? " + Pause);
        // if first spin should not start
        if (MaxSpins == SpinsDone)
        {
            if (SpinsComplete != null)
            {
                SpinsComplete();
            }
            yield break;
        }
        // SpinsDone rises toward MaxSpins; the series ends when they are equal, at one of the
        // checks below.
        while (true)
        {
            while (Pause)
            {
                yield return new WaitForEndOfFrame();
            }
            // Checked before each spin, so a series ended by Stop or IncreaseSpins finishes
            // without spinning again.
            if (CheckSpinsComplete())
            {
                yield break;
            }
            while (_barsSystem.IsPaused)
            {
                yield return new WaitForEndOfFrame();
            }
            // Counted before spinning, so with MaxSpins 3 the third spin sets SpinsDone to 3 and
            // the check after it ends the series without waiting for combos or the delay.
            SpinsDone++;

            _barsSystem.StartSpinning();
            if (Spin != null)
            {
                Spin();
            }
            while (_barsSystem.SpinInProgres)
            {
                yield return new WaitForEndOfFrame();
            }
            if (WasSpin != null)
            {
                WasSpin();
            }
            while (Pause)
            {
                yield return new WaitForEndOfFrame();
            }
            if (CheckSpinsComplete())
            {
                yield break;
            }
            while (_barsSystem.IsPaused)
            {
                yield return new WaitForEndOfFrame();
            }
            if (_cachedWinCombos.HasCombosForShow)
            {
                while (!_cachedWinCombos.MayCancelled)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            while (_cachedWinCombos.HasReveal)
            {
                yield return new WaitForEndOfFrame();
            }
            // Delay between spins, set per series by StartSpins.
            yield return new WaitForSeconds(_pauseTime);
        }
    }

    /// <summary>
    /// Shared by both checks in the loop, and a true result always ends the coroutine, so
    /// SpinsComplete fires at most once per run.
    /// </summary>
    private bool CheckSpinsComplete()
    {
        // if current auto spin is the last for auto spins
        if (SpinsDone >= MaxSpins)
        {
            _cachedWinCombos.AutoSpinsMode = false;
            if (SpinsComplete != null)
            {
                SpinsComplete();
            }
            return true;
        }
        return false;
    }
    #endregion
}
