/*
 * Builds the prize rows of a mini-game panel. SetSlotIndxes must run first because it creates the
 * list; each SetupSlot then clones the template ToogleGroup under the holder, gives it an index,
 * name and prize label, and stores it. CheckNext advances the toggles of the row with that index.
 */
using System.Collections.Generic;
using static Assets.Scripts.Network.Protocol.SpinResult;
using UnityEngine;

namespace Assets.Scripts.Components.MiniGames.UI
{
    public class Match3UI : BaseMiniGameUI
    {
        [SerializeField]
        private RectTransform _slotsHolder;
        [SerializeField]
        private ToogleGroup _slotToogle;

        private List<ToogleGroup> _slotToogles;

        public void SetSlotIndxes(int max)
        {
            _slotToogles = new List<ToogleGroup>(max);
        }

        public void SetupSlot(int indx, MiniGameResultType wintype, float count)
        {
            var toogle = Instantiate(_slotToogle);
            toogle.Indx = indx;
            toogle.transform.SetParent(_slotsHolder, false);
            toogle.name = "Combo" + indx;
            toogle.SetupSlot(wintype, count);

            toogle.gameObject.SetActive(true);

            _slotToogles.Add(toogle);
        }

        public void CheckNext(int indx)
        {
            _slotToogles
                .Find(s => s.Indx == indx)
                .CheckNext();
        }
    }
}
