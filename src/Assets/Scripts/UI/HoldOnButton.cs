using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Button that tells a tap from a long press. Both fire even when the button is not
    /// interactable, so the owner can react to taps on a locked button.
    /// </summary>
    public class HoldOnButton : Selectable, IPointerDownHandler, IPointerUpHandler
    {
        public event Action OnClick;
        public event Action OnHold;

        [SerializeField] private float _holdTime = 1f;

        private bool _pressed;
        private bool _held;
        private float _pressTime;

        public void OnPointerDown(PointerEventData eventData)
        {
            _pressed = true;
            _held = false;
            _pressTime = Time.time;
        }

        /// <summary>
        /// A release before the hold time is a tap; after a hold it fires nothing more.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_pressed) return;
            _pressed = false;
            if (!_held && OnClick != null) OnClick();
        }

        private void Update()
        {
            if (!_pressed || _held || Time.time - _pressTime < _holdTime) return;
            _held = true;
            if (OnHold != null) OnHold();
        }

        public void LockBtn()
        {
            interactable = false;
        }

        public void UnLockBtn()
        {
            interactable = true;
        }
    }
}
