/*
 * One leaderboard row: Init opens its animator, writes the place, name and score, and requests the
 * avatar from FBHelper only when the user has an id. Close sets the animator back to closed.
 */
using Assets.Scripts.Network.Protocol.FBs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.FacebookUI
{
	public class LeaderboardUserUI : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _place;
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _score;
		[SerializeField] private RawImage _avatar;
		[SerializeField] private Animator _animator;

		public void Init(LeaderboardUser user, int place)
		{
			_animator.SetBool("IsOpen", true);

			_place.text = place.ToString();
			_name.text = user.name;
			_score.text = user.score.ToString();

			// Without a user id no avatar is requested, and the RawImage keeps its current
			// texture.
			if (string.IsNullOrEmpty(user.userId))
			{
				return;
			}

			SetAvatar(user.userId);
		}

		private void SetAvatar(string id)
		{
			FindObjectOfType<FBHelper>().GetAvatar(id, SetAvatarCallback);
		}

		private void SetAvatarCallback(Texture2D texture)
		{
			if (_avatar == null)
			{
				return;
			}
			
			_avatar.texture = texture;
		}

		public void Close()
		{
			_animator.SetBool("IsOpen", false);
		}
	}
}
