/*
 * Rebuilds the friends list: old slots under the root are destroyed, then one FriendUI slot is
 * created for each dictionary entry, keyed id to name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.FacebookUI
{
	public class FriendsUI : MonoBehaviour
	{
		[SerializeField] private RectTransform _rootObject;
		[SerializeField] private GameObject _friendSlot;

		public void FillData(Dictionary<string, string> friends)
		{
			// Destroy is deferred, so childCount stays fixed while this loop runs.
			for (int a = 0; a < _rootObject.childCount; a++)
			{
				Destroy(_rootObject.GetChild(a).gameObject);
			}

			foreach (var friend in friends)
			{
				GameObject slot = Instantiate(_friendSlot, _rootObject);
				slot.GetComponent<FriendUI>().Init(friend.Key, friend.Value);
			}
		}
	}
}
