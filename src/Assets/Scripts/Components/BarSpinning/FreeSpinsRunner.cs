using System;
using TMPro;
using UnityEngine;
namespace Assets.Scripts.Components.BarSpinning
{
    /// <summary>
    /// Only one runner per object, because OnEnable adds its own AutoBarSpinner to this GameObject
    /// and OnDisable destroys it.
    /// </summary>
    [DisallowMultipleComponent]
    public class FreeSpinsRunner : MonoBehaviour
    {
        public event Action OnComplete;
        public event Action OnStarted;

        [SerializeField]
        private TextMeshProUGUI _counter;

        private AutoBarSpinner _barSpinner;

        public bool Completed
        {
            get { return _barSpinner.MaxSpins == _barSpinner.SpinsDone; }
        }

        public int Current
        {
            get { return _barSpinner.MaxSpins - _barSpinner.SpinsDone; }
        }

        public int Max
        {
            get { return _barSpinner.MaxSpins; }
        }

        public bool IsLastSpin
        {
            get { return Current == 0; }
        }

        private void OnEnable()
        {
            // A new spinner is created on every enable and the handlers are attached to that
            // instance, so each enable/disable cycle starts with fresh spinner state.
            _barSpinner = gameObject.AddComponent<AutoBarSpinner>();
            _barSpinner.SpinsComplete += OnSpinsComplete;
            _barSpinner.WasSpin += OnWasSpin;
        }

        private void OnWasSpin()
        {
            // The counter shows spins left over the total; MaxSpins 10 with SpinsDone 7 shows
            // "3/10".
            _counter.text = Current + "/" + _barSpinner.MaxSpins;
        }

        private void OnSpinsComplete()
        {
            if (OnComplete != null) OnComplete();
        }

        private void OnDisable()
        {
            Destroy(_barSpinner);
        }

        public void StartSpins(int current, int totalCount, float pauseTime)
        {
            // The label is set from the arguments before the spinner starts. For example, current
            // 2 of totalCount 8 shows "2/8" and starts the spinner at 6 done.
            _counter.text = current + "/" + totalCount;
            if (OnStarted != null) OnStarted();
            _barSpinner.StartSpins(totalCount - current, totalCount, pauseTime);
        }

        public void IncreaseSpins(int current, int max)
        {
            // Refresh the counter right away so the label shows the new totals without waiting for
            // the next spin.
            _barSpinner.IncreaseSpins(current, max);
            OnWasSpin();
        }


        public void Stop()
        {
            _barSpinner.Stop(false);
        }

        public void Pause()
        {
            // With no spin done yet there is nothing to pause, so the flag is left unchanged.
            if (_barSpinner.SpinsDone == 0) return;
            _barSpinner.Pause = true;
        }

        public void UnPause()
        {
            _barSpinner.Pause = false;
        }

        public void ForceStop()
        {
            _barSpinner.Stop(true);
        }
    }
}
