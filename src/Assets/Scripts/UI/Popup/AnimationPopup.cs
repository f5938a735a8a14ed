/*
 * Shows a popup, registers it with PopupManager by PopupType and PopupId, and hides it again when
 * the user closes it, after a countdown, or one second after opening in open-and-close mode. Init
 * sets the text and the auto-close flag, and it has to run before Open, because Open's
 * SetActive(true) triggers OnEnable, which reads _autoClose and starts the coroutines. MayClosing
 * opens the _mayClosing gate after a delay, and Close is ignored until then unless forced. Every
 * close path runs OnClosed, tells the manager and deactivates the object.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI.Popup
{
    [AddComponentMenu("Branetix/UI/AnimationPopup")]
    [DisallowMultipleComponent]
    public class AnimationPopup : MonoBehaviour
    {
        public int Priorety { get { return _priorety; } }
        /// <summary>
        /// PopupType and PopupId together are the key passed to PopupManager. An empty PopupType
        /// also makes this component set its own Animator's "StateParametr".
        /// </summary>
        [SerializeField]
        private string PopupType;
        [SerializeField]
        private int PopupId;

        [SerializeField]
        private TMPro.TextMeshProUGUI _valueTxt;
        [SerializeField]
        private TMPro.TextMeshProUGUI _additionalTxt;
        [SerializeField]
        private TMPro.TextMeshProUGUI _timerTxt;
        /// <summary>
        /// When set, Open takes the OpenAndClose path instead, which skips the text default and the
        /// Animator state.
        /// </summary>
        [SerializeField]
        private bool _openAndClose;
        [SerializeField] private float _winCounterEffectTime = 0.2f;
        /// <summary>
        /// Countdown length after AutoClose's fixed 2-second wait; e.g. 3 closes about 5 seconds
        /// after enabling.
        /// </summary>
        [SerializeField] private float _autoCloseTimer = 3f;
        [SerializeField]
        private int _priorety = 1;

        [SerializeField]
        private string _autoCloseText = string.Empty;

        /// <summary>
        /// Until this delay passes after enabling, Close without the override does nothing, so
        /// early taps are ignored.
        /// </summary>
        [SerializeField] private float _waitBeforeMayClose = 1f;
        public SoundsForUI.SoundType OpenSFX;
        public ScreensManager.Screen Screen;
        /// <summary>
        /// Set by Init and read in OnEnable.
        /// </summary>
        bool _autoClose;
        /// <summary>
        /// Guards against running a second close while one is in progress; Open and OpenAndClose
        /// reset it.
        /// </summary>
        private bool _isClosing;
        private bool _mayClosing;

        /// <summary>
        /// Init must come before Open, or the auto-close choice won't apply to this activation.
        /// </summary>
        public virtual void Open()
        {
            if (gameObject == null)
            {
                Debug.LogException(new Exception("AnimationPopup Open, but GameObject is null!"));
                return;
            }

            if (_openAndClose)
            {
                OpenAndClose();
                return;
            }
            if (string.IsNullOrEmpty(_autoCloseText))
                _autoCloseText = "Autoclose in ";

            // Reset so that a popup closed earlier can be closed again.
            _isClosing = false;
            gameObject.SetActive(true);
            if (string.IsNullOrEmpty(PopupType))
                this.GetComponent<Animator>().SetInteger("StateParametr", 1);
            Popup.PopupManager.Instance.OpenById(PopupType, PopupId);
        }
        /// <summary>
        /// Runs on every activation, so each open starts a fresh MayClosing and, if _autoClose is
        /// set, a fresh countdown.
        /// </summary>
        private void OnEnable()
        {
            if (_autoClose)
                StartCoroutine(AutoClose());
            StartCoroutine(MayClosing());
        }

        protected void OnEnabled()
        {
            OnEnable();
        }

        /// <summary>
        /// _mayClosing is set first so that the Close in CloseAfterSec passes its guard even if
        /// MayClosing's delay hasn't elapsed.
        /// </summary>
        public void OpenAndClose()
        {
            _mayClosing = true;
            _isClosing = false;
            gameObject.SetActive(true);
            PopupManager.Instance.OpenById(PopupType, PopupId);
            StartCoroutine(CloseAfterSec());
        }
        private IEnumerator CloseAfterSec()
        {
            yield return new WaitForSeconds(1f);
            // Close reaches the manager through ForceClose, once.
            Close();
        }
        public void Init(int value, bool autoClose)
        {
            Init(value.ToString(), autoClose);
        }

        public void Init(float value, bool autoClose)
        {
            Init(LocaleHelper.ToCoins(value), autoClose);
        }
        /// <summary>
        /// Clears the close gate until MayClosing runs again. A null or empty value keeps the
        /// previous text.
        /// </summary>
        public void Init(string value, bool autoClose)
        {
            _mayClosing = false;
            _autoClose = autoClose;
            if (!string.IsNullOrEmpty(value))
                _valueTxt.text = value;
        }
        /// <summary>
        /// Unlike the single-text overload, this one assigns empty strings too.
        /// </summary>
        public void Init(string value, string addTxt, bool autoClose)
        {
            _mayClosing = false;
            _autoClose = autoClose;
            _valueTxt.text = value;
            _additionalTxt.text = addTxt;
        }
        /// <summary>
        /// Returns false when inactive or not yet closable, and true when it closes or is already
        /// closing. With the override it closes even mid-close. Unlike ForceClose, it doesn't touch
        /// _timerTxt.
        /// </summary>
        public bool CloseFromCode(bool igoneMayClosing = false)
        {
            if (!this.isActiveAndEnabled)
                return false;

            if (!igoneMayClosing)
            {
                if (_isClosing)
                    return true;
                if (!_mayClosing)
                    return false;
            }
            _isClosing = true;
            if (string.IsNullOrEmpty(PopupType))
                this.GetComponent<Animator>().SetInteger("StateParametr", 2);
            OnClosed();
            PopupManager.Instance.CloseById(PopupType, this);
            gameObject.SetActive(false);
            return true;
        }
        /// <summary>
        /// Without the override, calls while closing or during the wait window return silently.
        /// </summary>
        public void Close(bool igoneMayClosing = false)
        {
            if (!igoneMayClosing)
            {
                if (_isClosing)
                    return;
                if (!_mayClosing)
                    return;
            }
            _isClosing = true;
            ForceClose();
        }
        protected virtual void OnClosed()
        {
        }
        /// <summary>
        /// Has no guards. Deactivating the object at the end also stops the coroutines running on
        /// this component.
        /// </summary>
        public void ForceClose()
        {
            if (_timerTxt != null)
                _timerTxt.gameObject.SetActive(false);
            if (string.IsNullOrEmpty(PopupType))
                this.GetComponent<Animator>().SetInteger("StateParametr", 2);
            OnClosed();
            PopupManager.Instance.CloseById(PopupType, this);
            gameObject.SetActive(false);
        }
        /// <summary>
        /// With _autoCloseTimer 3 the text reads 3, 2, 1. At 0 the "#" format prints no digit, and
        /// the text is hidden right after. The final Close still respects _mayClosing.
        /// </summary>
        private IEnumerator AutoClose()
        {
            yield return new WaitForSeconds(2);
            float timer = _autoCloseTimer;
            if (_timerTxt != null)
            {
                _timerTxt.gameObject.SetActive(true);
                _timerTxt.text = $"{_autoCloseText}" + timer.ToString("#") + " sec";
            }
            while (timer > 0)
            {
                yield return new WaitForSeconds(1);
                timer--;
                if (_timerTxt != null)
                    _timerTxt.text = $"{_autoCloseText}" + timer.ToString("#") + " sec";
            }
            if (_timerTxt != null)
                _timerTxt.gameObject.SetActive(false);
            Close();
        }

        private IEnumerator MayClosing()
        {
            yield return new WaitForSeconds(_waitBeforeMayClose);
            _mayClosing = true;
        }
    }
}
