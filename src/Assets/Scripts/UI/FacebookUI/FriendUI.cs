/*
 * Shows one friend row: Init stores the id and name, then requests the avatar from the scene's
 * FBHelper. SendGift passes the stored id to FacebookStatusUI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.FacebookUI
{
	public class FriendUI : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private RawImage _avatar;
		private string _id;

		public void Init(string id, string name)
		{
			_id = id;
			_name.text = name;
			SetAvatar();
		}


		private void SetAvatar()
		{
			if (string.IsNullOrEmpty(_id))
			{
				return;
			}

			FindObjectOfType<FBHelper>().GetAvatar(_id, SetAvatarCallback);
		}

		private void SetAvatarCallback(Texture2D texture)
		{
			// Skips the texture when the RawImage was destroyed before the avatar arrived.
			if (_avatar == null)
			{
				return;
			}
			
			_avatar.texture = texture;
		}

		public void SendGift()
		{
			FindObjectOfType<FacebookStatusUI>().ShowSendGift(_id);
		}
	}
}
