/*
 * Adds an AutoBarSpinner to its own GameObject when enabled and destroys it when disabled. It
 * passes that spinner's spin and completion events on to its own listeners and keeps a text
 * counter showing which spin is running. StartSpins, Pause, UnPause, Stop and ForceStop all call
 * into that spinner, so they need OnEnable to have run first.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Components.BarSpinning
{
    [DisallowMultipleComponent]
    public class AutoSpinsRunner : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _spinCounterText;
    
        private AutoBarSpinner _barSpinner;
        
        public event Action Spin;
        public event Action Complete;
        public event Action ForceStoped;
        
        /// <summary>
        /// Counts down from the total, e.g. MaxSpins 10 and SpinsDone 3 give 7.
        /// </summary>
        public int RemainingSpins => _barSpinner.MaxSpins - _barSpinner.SpinsDone;

        private void OnEnable()
        {
            // Each enable makes a new spinner and subscribes to it, paired with the Destroy in
            // OnDisable.
            _barSpinner = gameObject.AddComponent<AutoBarSpinner>();
            _barSpinner.SpinsComplete += OnSpinsComplete;
            _barSpinner.WasSpin += OnWasSpin;
            _barSpinner.Spin += OnSpin;
        }

        private void OnSpin()
        {
            Spin?.Invoke();
        }
        
        private void OnWasSpin()
        {
            // Skips the update after the last spin so the counter never goes past the total, e.g.
            // MaxSpins 5 would otherwise show "6".
            if (_barSpinner.SpinsDone == _barSpinner.MaxSpins)
            {
                return;
            }
            
            // SpinsDone counts up from zero, so adding one shows the number of the spin now under
            // way, starting at "1".
            _spinCounterText.text = (_barSpinner.SpinsDone + 1).ToString();
        }

        private void OnSpinsComplete()
        {
            Complete?.Invoke();
            DisableUi();
        }

        private void OnDisable()
        {
            Destroy(_barSpinner);
        }

        public event Action OnStarted;
        public void StartSpins(int count, float pauseTime)
        {
            // Shows "1" at the start, since the counter is otherwise set only by OnWasSpin.
            _spinCounterText.text="1";
            OnStarted?.Invoke();
            _barSpinner.StartSpins(0, count, pauseTime);
        }

        private void DisableUi()
        {
            _spinCounterText.text = string.Empty;
        }

        public void Stop()
        {
            _barSpinner.Stop(false);
            ForceStoped?.Invoke();
        }

        public void Pause()
        {
            // Pausing is ignored until at least one spin has been counted.
            if (_barSpinner.SpinsDone == 0)
            {
                return;
            }
            
            _barSpinner.Pause = true;
        }

        public void UnPause()
        {
            _barSpinner.Pause = false;
        }

        public void ForceStop()
        {
            DisableUi();
            _barSpinner.Stop(true);
        }
    }
}
