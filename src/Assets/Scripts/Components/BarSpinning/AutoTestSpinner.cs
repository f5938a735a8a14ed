/*
 * Drives timed waves of test activity from two coroutines that share _currentWave. RunSpins steps
 * through each wave's SpinsCount with random delays, holds while free spins are active, and
 * advances the wave index. RndPause toggles the bars system's pause at random intervals while a
 * spin is in progress. Both loops end once RunSpins moves the index past the last wave. Run resets
 * the on-screen state, finds the scene objects once and caches them, then starts both coroutines.
 */
using System.Collections;
using Assets.Scripts.UI.SlotsUI;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Components.BarSpinning
{
    public class AutoTestSpinner : MonoBehaviour
    {
        [SerializeField]
        private SpinsWaveData[] _spinsWaves;
        [SerializeField]
        private GameObject _autoTestUi;
        [SerializeField]
        private Text _spinsWaveTxt;
        [SerializeField]
        private Text _clicksTimeTxt;
        [SerializeField]
        private Text _statusTxt;
    
        private SlotsUI _cachedSlotsUi;
        private IBarsSystem _barsSystem;
        private int _currentWave;
    
        public void Run()
        {
            _autoTestUi.SetActive(true);
            _statusTxt.text = "Prepare";
            _spinsWaveTxt.text = "0/0";
            _clicksTimeTxt.text = string.Empty;
            _currentWave = 0;

            // Both lookups search the scene only when no object is cached yet, so later runs reuse
            // the same objects.
            if (_cachedSlotsUi == null)
            {
                _cachedSlotsUi = FindObjectOfType<SlotsUI>();
            }

            if (_barsSystem == null)
            {
                _barsSystem = FindObjectOfType<BaseBarSpinner>();
            }

            StartCoroutine(RunSpins());
            StartCoroutine(RndPause());
        }

        private IEnumerator RunSpins()
        {
            while (_currentWave < _spinsWaves.Length)
            {
                _spinsWaveTxt.text = $"{_currentWave}/{_spinsWaves.Length}";
                _statusTxt.text = $"Run {_currentWave} Wave";
                _clicksTimeTxt.text = $"{_spinsWaves[_currentWave].MinClickTime}/{_spinsWaves[_currentWave].MaxClickTime}";
            
                // Each pass waits out any free spins and then a random delay, so a wave lasts at
                // least SpinsCount times MinClickTime.
                for (int i = 0; i < _spinsWaves[_currentWave].SpinsCount; i++)
                {
                    if (FindObjectOfType<FreeSpinsController>().FreeSpins)
                    {
                        _statusTxt.text = "Paused, waiting FS";
                    }
                
                    // Polls once a second, looking up the FreeSpinsController again on each check.
                    while (FindObjectOfType<FreeSpinsController>().FreeSpins)
                    {
                        yield return new WaitForSeconds(1);
                    }
                    
                    // The float Range includes both ends, so the defaults give delays from 1 to 2
                    // seconds.
                    var pauseTime = Random.Range(_spinsWaves[_currentWave].MinClickTime, _spinsWaves[_currentWave].MaxClickTime);
                    yield return new WaitForSeconds(pauseTime);
                    // Integer division halves both counts, e.g. i 7 of 100 shows "Spin 3/50".
                    _statusTxt.text = $"Spin {i / 2}/{_spinsWaves[_currentWave].SpinsCount / 2}; Click in {pauseTime}";
                }

                _currentWave++;
                _statusTxt.text = $"Wave {_currentWave} Done";
                yield return new WaitForSeconds(2f);
            }

            _statusTxt.text = "Complete";
            yield return new WaitForSeconds(5f);
            _autoTestUi.SetActive(false);
        }

        private IEnumerator RndPause()
        {
            // Reads the index that RunSpins advances, so it uses the current wave's delay range
            // and stops after the last wave.
            while (_currentWave < _spinsWaves.Length)
            {
                var pauseTime = Random.Range(_spinsWaves[_currentWave].MinClickTime, _spinsWaves[_currentWave].MaxClickTime);
                yield return new WaitForSeconds(pauseTime);

                // Toggles only while a spin is in progress, so each pause is cleared by a later
                // toggle or by the check after the loop.
                if (_barsSystem.SpinInProgres)
                {
                    if (!_barsSystem.IsPaused)
                    {
                        _barsSystem.PauseSpinning(); 
                    }
                    else
                    {
                        _barsSystem.UnPauseSpinning();
                    }                
                }
            }

            // A pause left by the last toggle would hold the auto spins for good.
            if (_barsSystem.IsPaused)
            {
                _barsSystem.UnPauseSpinning();
            }
        }

        [System.Serializable]
        public class SpinsWaveData
        {
            public int SpinsCount = 100;
            public float MinClickTime = 1f;
            public float MaxClickTime = 2f;
        }
    }
}
