/*
 * Rebuilds the gift list with one GiftUI slot per gift, sizes the root to fit the slots, and hides
 * a slot when its gift is taken.
 */
using Assets.Scripts.Network.Protocol.FBs;
using UnityEngine;

namespace Assets.Scripts.UI.FacebookUI
{
	public class GiftsUI : MonoBehaviour
	{
		[SerializeField] private RectTransform _rootObject;
		[SerializeField] private GameObject _giftSlot;

		public void FillData(ReceivedGift[] gifts)
		{
			for (int a = 0; a < _rootObject.childCount; a++)
			{
				Destroy(_rootObject.GetChild(a).gameObject);
			}

			float contentHeight = 0;
			for (int j = 0; j < gifts.Length; j++)
			{
				GameObject slot = Instantiate(_giftSlot, _rootObject);
				slot.GetComponent<GiftUI>().Init(gifts[j], j);
				// Each slot adds a fixed 150 units, so three gifts give a height of 450 with the
				// width unchanged.
				contentHeight += 150;
			}

			_rootObject.sizeDelta = new Vector2(_rootObject.rect.width, contentHeight);
		}

		public void RemoveMe(int indx)
		{
			_rootObject.GetChild(indx).gameObject.SetActive(false);
		}
	}
}
