/*
 * Toggles a lock panel open or closed on tap via the animator's IsOpen flag; a timed close acts
 * only while open, and OnClosed just resets the flag.
 */
using Assets.Scripts.Network;
using Assets.Scripts.UI.Popup;
using UnityEngine;

namespace Assets.Scripts.UI
{
	public class ThemeIconLocked : MonoBehaviour
	{
		public Animator LockedAnimator;

		private bool _isOpened;

		public void OnCloseByTime()
		{
			if (!_isOpened) {
				return;
			}

			_isOpened = false;
			LockedAnimator.SetBool("IsOpen", _isOpened);
		}

		public void OnClosed()
		{
			_isOpened = false;
		}

		public void OnBtnClick()
		{
			_isOpened = !_isOpened;
			LockedAnimator.SetBool("IsOpen", _isOpened);
		}
	}
}
