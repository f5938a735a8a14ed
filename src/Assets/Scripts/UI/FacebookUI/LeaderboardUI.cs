/*
 * Rebuilds the leaderboard from the received users, one LeaderboardUserUI slot each. Close lets
 * every current slot play its close state.
 */
using Assets.Scripts.Network.Protocol.FBs;
using UnityEngine;

namespace Assets.Scripts.UI.FacebookUI
{
	public class LeaderboardUI : MonoBehaviour
	{
		[SerializeField] private RectTransform _rootObject;
		[SerializeField] private GameObject _userSlot;
		
		public bool IsReady { get; private set; }

		public void FillData(LeaderboardUser[] users)
		{
			for (int a = 0; a < _rootObject.childCount; a++)
			{
				Destroy(_rootObject.GetChild(a).gameObject);
			}

			for (int i = 0; i < users.Length; i++)
			{
				GameObject slot = Instantiate(_userSlot, _rootObject);
				// Places count from one, so the user at index 0 shows place 1.
				slot.GetComponent<LeaderboardUserUI>().Init(users[i], i + 1);
			}
		}

		public void Close()
		{
			for (int a = 0; a < _rootObject.childCount; a++)
			{
				// Every child must carry a LeaderboardUserUI.
				_rootObject.GetChild(a).GetComponent<LeaderboardUserUI>().Close();
			}
		}
	}
}
