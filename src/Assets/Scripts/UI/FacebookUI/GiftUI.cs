/*
 * Shows one received gift: sender name, the shared coin amount and the sender avatar. Recive hides
 * this slot through GiftsUI by its index, then claims the gift by id through FBServerController.
 */
using Assets.Scripts.Network.Protocol.FBs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.FacebookUI
{
	public class GiftUI : MonoBehaviour
	{
		private string _id;
		private int _indx;
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _coins;
		[SerializeField] private RawImage _avatar;

		public void Init(ReceivedGift receivedGift, int indx)
		{
			_id = receivedGift.id;
			// The index must match this slot's child position under GiftsUI's root, since RemoveMe
			// looks the child up by it.
			_indx = indx;
			_name.text = receivedGift.sender.name;
			_coins.text = LocaleHelper.ToCoins(SharedData.CoinsInGift);


			SetAvatar(receivedGift.sender.userId);
		}

		private void SetAvatar(string fId)
		{
			FindObjectOfType<FBHelper>().GetAvatar(fId, SetAvatarCallback);
		}

		private void SetAvatarCallback(Texture2D texture)
		{
			if (_avatar == null)
			{
				return;
			}

			_avatar.texture = texture;
		}

		public void Recive()
		{
			FindObjectOfType<GiftsUI>().RemoveMe(_indx);
			FindObjectOfType<Assets.Scripts.Components.FBServerController>().ReciveGift(_id);
		}
	}
}
