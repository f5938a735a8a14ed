/*
 * Runs the shared flow of a bonus mini game. On enable it reads the win from MiniGameSharedData
 * and gets the theme's visual data from MiniGameRunner, then spawns the field and the optional
 * bottom panel. It then either opens the win popup at once (skip), or builds the decoy prize list
 * and waits for the field's CellsPositionsHolder to fill before calling the subclass hook OnInit.
 * Subclasses reveal cells, draw decoys through GetNotWinPrize and call ShowWinPopup. Closing the
 * popup runs EndGame, which pays coins or flags free spins, clears the shared win and goes back
 * through MiniGameRunner. OnDisable destroys everything spawned, so each enable starts fresh.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using static Assets.Scripts.Network.Protocol.SpinResult;
using Assets.Scripts.UI.Popup;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI;
using UnityEngine;
using Assets.Scripts.Components.MiniGames.UI;
using TMPro;
using UnityEngine.Analytics;

namespace Assets.Scripts.Components.MiniGames
{
    public class BaseMiniGame : MonoBehaviour
    {
        [SerializeField]
        private AnimationPopup _winPopup;
        [SerializeField]
        private TextMeshProUGUI _winTypeText;
        [SerializeField]
        private TextMeshProUGUI _winCountText;

        [SerializeField]
        private MiniGameSounds _sounds;

        [SerializeField]
        private Transform _fieldRoot;
        /// <summary>
        /// The value and type shown on the cell being revealed. They start as the real win, and
        /// subclasses overwrite them while revealing decoys, so payout code reads
        /// MiniGameSharedData instead.
        /// </summary>
        protected float WinResultValue;
        protected MiniGameResultType WinResultType;

        // list of real prizes(amount of free spins or mults for win coins) which is not equal result prize
        // if result is 15 free spins - this list store config free spins prizes with another count
        protected List<Prize> _notWinPrizes;
        /// <summary>
        /// With OneByOne only the first prefab is used; with Random each cell picks any entry.
        /// </summary>
        protected GameObject[] PrefabsForCell;
        protected FillingType FillCellsType;
        public enum FillingType
        {
            OneByOne,
            Random
        }
        protected List<Sprite> AdditionalSprites;

        // UI stuff
        [SerializeField]
        private RectTransform _bottomPanelHolder;
        protected GameObject BottomPanel;

        // for fill game field
        // when _notWinPrizes list is empty - this variable used
        protected Prize _defaultPrize;
        /// <summary>
        /// The spawned field, kept so OnDisable can destroy it.
        /// </summary>
        private GameObject _fieldInst;

        private void OnEnable()
        {
            WinResultValue = MiniGameSharedData.WinValue;
            WinResultType = MiniGameSharedData.WinType;
            // Each failed lookup below logs and returns, so no field, popup or cells appear for
            // that enable.
            var runner = FindObjectOfType<MiniGameRunner>();
            if (runner == null)
            {
                Debug.LogError("Rare BUG: MiniGameRunner is null!");
                return;
            }

            var miniGameType = MiniGameSharedData.MiniGameType;
            var isSkip = MiniGameSharedData.SkipMiniGame;

            var skinId = SharedData.ThemeId;
            if (String.IsNullOrEmpty(skinId))
            {
                Debug.LogError("Rare BUG: skinId is null!");
                return;
            }
            var visualData = runner.GetMiniGameVisualData(skinId, miniGameType);
            if (visualData == null)
            {
                Debug.LogError("Rare BUG: visualData is null!");
                return;
            }

            PrefabsForCell = visualData.PrefabForCells;
            if (PrefabsForCell == null)
            {
                Debug.LogError("Rare BUG: PrefabsForCell is null!");
                return;
            }

            // Enum.Parse is case-sensitive and throws unless CellFillingType exactly matches a
            // FillingType name.
            FillCellsType = (FillingType)Enum.Parse(typeof(FillingType), visualData.CellFillingType);
            AdditionalSprites = visualData.AdditionalSprites;

            if (visualData.Field == null)
            {
                Debug.LogError("Rare BUG: visualData.Field is null!");
                return;
            }
            // The CellsPositionsHolder that WaitCells polls is looked up inside this instance.
            _fieldInst = Instantiate(visualData.Field, _fieldRoot);
            if (visualData.UIBotomPanel != null)
            {
                BottomPanel = Instantiate(visualData.UIBotomPanel);
                // With worldPositionStays false the panel keeps its prefab layout relative to the
                // holder.
                BottomPanel.transform.SetParent(_bottomPanelHolder, false);
                BottomPanel.SetActive(true);
            }

            // On skip, prizes, sounds and cells are never set up and OnInit never runs; only the
            // popup is shown.
            if (isSkip)
            {
                ShowWinPopup();
                return;
            }

            FillPrizes();

            var cfg = runner.BonusGameCofig;
            if (cfg == null)
            {
                Debug.LogError("Rare BUG: BonusGameCofig is null!");
                return;
            }

            _sounds.Init(visualData.CellOpened, visualData.AllCellsOpened);

            // CellsPositionsHolder fills Cells in its own OnEnable, so the cells may not be ready
            // yet and are polled for.
            StartCoroutine(WaitCells(_fieldInst.GetComponentInChildren<CellsPositionsHolder>()));

            Analytics.CustomEvent("In-Game.BonusGameLoaded", new Dictionary<string, object>
            {
              { "Theme", SharedData.ThemeId}
            });

            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("BonusGameLoaded").SetEventLabel(SharedData.ThemeId));
        }

        /// <summary>
        /// wait for initialization cells
        /// </summary>
        private IEnumerator WaitCells(CellsPositionsHolder cellsPositions)
        {
            // Checks once per frame and keeps waiting for as long as the array is null or empty.
            while (cellsPositions.Cells == null || cellsPositions.Cells.Length == 0)
            {
                yield return new WaitForEndOfFrame();
            }
            OnInit(cellsPositions);
        }

        /// <summary>
        /// Keeps every configured bonus prize except those matching the real win, so decoys differ
        /// from it. Example: last bet 10 and a coins win of 50; a coins prize with current_bet_mult
        /// 5 gives 5*10=50 and is skipped, while one with mult 3 (30) is kept. For a 15 free spins
        /// win, a freespins prize with count 15 is skipped and one with count 10 is kept. Both
        /// checks are applied to every prize of the win type.
        /// </summary>
        protected virtual void FillPrizes()
        {
            var bonusPrizes = SharedData.GetWinSpecialsPrizes(SharedData.ThemeId, "bonus", MiniGameSharedData.WinSymbolsCount);
            if (bonusPrizes == null || bonusPrizes.Count == 0)
            {
                Debug.LogError("For mini game " + MiniGameSharedData.MiniGameType + " and win symbols " + MiniGameSharedData.WinSymbolsCount + " not set real prizes!");
                return;
            }

            _notWinPrizes = new List<Prize>();
            float lastUsedBet = SharedData.LastUsedBet;
            foreach (var prize in bonusPrizes)
            {
                // skipping win prize
                if (prize.type == WinResultType && (Math.Abs(prize.current_bet_mult * lastUsedBet - WinResultValue) < 0.1f ||
                    Math.Abs(prize.count - WinResultValue) < 0.1f))
                {
                    continue;
                }
                _notWinPrizes.Add(prize);
            }
            // If every configured prize matched the win, the first configured prize is used as the
            // fallback decoy.
            _defaultPrize = _notWinPrizes.Count > 0 ? _notWinPrizes[0] : bonusPrizes[0];
            if (_defaultPrize == null)
            {
                Debug.LogError("Rare BUG: _defaultPrize is null!");
            }
        }

        /// <summary>
        /// Besides the field and panel, this removes every descendant of this object, including
        /// cells subclasses parent here. GetComponentsInChildren also returns this object's own
        /// Transform, which is why that one is skipped.
        /// </summary>
        private void OnDisable()
        {
            Destroy(BottomPanel);
            Destroy(_fieldInst);
            foreach (var child in transform.GetComponentsInChildren<Transform>())
            {
                if (child != transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// cells wait thair initiation
        /// </summary>
        protected virtual void OnInit(CellsPositionsHolder cellsPositions)
        {

        }

        /// <summary>
        /// Brings the popup to the front and subscribes EndGame before opening it. The amount text
        /// uses the shared WinValue, because subclasses overwrite WinResultValue with decoys.
        /// </summary>
        protected void ShowWinPopup()
        {
            _winPopup.GetComponent<RectTransform>().SetAsLastSibling();
            PopupManager.Instance.PopupClosed += EndGame;
            _winPopup.Init(String.Empty, false);
            _winPopup.Open();
            FindObjectOfType<SoundsForUI>().PlaySound(SoundsForUI.SoundType.BonusGameComplete);
            _winCountText.text = LocaleHelper.ToCoins(MiniGameSharedData.WinValue);
        }

        /// <summary>
        /// Unsubscribes first, so EndGame runs once for the first popup that closes, whatever its
        /// name.
        /// </summary>
        private void EndGame(string popupName)
        {
            PopupManager.Instance.PopupClosed -= EndGame;
            Debug.Log("[BaseMiniGame] EndGame");
            if (MiniGameSharedData.WinType == MiniGameResultType.coins)
            {
                // For coins the balance is raised locally with effects, and the stored
                // PrizeCoinsId is sent in a collect request and then cleared.
                MiniGameSharedData.NeedRequestFreeSpins = false;
                var playerInfoUi = FindObjectOfType<PlayerInfoUi>();
                playerInfoUi.SetBalanceTxtWhithEffects(playerInfoUi.Balance + MiniGameSharedData.WinValue);
                var request = new CollectPrizeCoinsRequest();
                request.prizecoinsId = MiniGameSharedData.PrizeCoinsId;
                MiniGameSharedData.PrizeCoinsId = string.Empty;
                WebRequestManager.Instance.Send<CollectPrizeCoinsRequest>(Commands.CollectPrizeCoinsById, request);
            }
            else if (MiniGameSharedData.WinType == MiniGameResultType.freespins)
            {
                MiniGameSharedData.NeedRequestFreeSpins = true;
            }
            // Resets the shared win so the next mini game does not start with this result.
            MiniGameSharedData.WinType = MiniGameResultType.none;
            MiniGameSharedData.WinValue = 0;
            FindObjectOfType<MiniGameRunner>().Back();
        }

        protected void OnCellOpened()
        {
            _sounds.CellOpened();
        }

        protected void OnAllCellsOpened()
        {
            _sounds.AllCellsOpened();
        }

        protected TextMeshPro GetFreeSpinsTxtCount(Transform parent)
        {
            return FindChildByName(parent, "freespins_count_txt");
        }
        protected TextMeshPro GetFreeSpinsTxt(Transform parent)
        {
            return FindChildByName(parent, "freespins_txt");
        }
        protected TextMeshPro GetCoinsTxtCount(Transform parent)
        {
            return FindChildByName(parent, "coins_count_txt");
        }
        protected TextMeshPro GetCoinsTxt(Transform parent)
        {
            return FindChildByName(parent, "coins_txt");
        }

        /// <summary>
        /// Searches inactive children too and returns the first exact name match; otherwise it logs
        /// a warning and returns null.
        /// </summary>
        protected TextMeshPro FindChildByName(Transform parent, string txtName)
        {
            var txts = parent.GetComponentsInChildren<TextMeshPro>(true);
            for (int i = 0; i < txts.Length; i++)
            {
                if (txts[i].name.Equals(txtName))
                {
                    return txts[i];
                }
            }
            Debug.LogWarning("Not found TextMeshPro by name " + txtName);
            return null;
        }

        /// <summary>
        /// Same search as FindChildByName, but it returns null without logging.
        /// </summary>
        protected SpriteRenderer FindSpriteByName(Transform parent, string sprName)
        {
            var sprs = parent.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < sprs.Length; i++)
            {
                if (sprs[i].name.Equals(sprName))
                {
                    return sprs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes each drawn prize so decoys do not repeat. Once the list is empty, or no prize is
        /// picked, _defaultPrize is returned, possibly several times.
        /// </summary>
        protected Prize GetNotWinPrize()
        {
            if (_notWinPrizes.Count == 0)
            {
                Debug.LogError("[MiniGame] Not win prizes in config less, then not win cells");
                return _defaultPrize;
            }

            var randPrize = GetRandomItem(_notWinPrizes);
            if (randPrize == null)
            {
                return _defaultPrize;
            }
            _notWinPrizes.Remove(randPrize);
            return randPrize;
        }

        /// <summary>
        /// Weighted pick on weights scaled by 100 and truncated. Example: weights 0.5, 0.25, 0.25
        /// give 50, 25, 25 with a total of 100; a roll of 60 passes 50, falls under 75 and returns
        /// the second. A weight below 0.01 becomes 0 and is never picked. A zero total rolls 0,
        /// nothing satisfies 0 &lt; 0, and null is returned.
        /// </summary>
        private Prize GetRandomItem(List<Prize> items)
        {
            int totalWeight = items.Sum(x => (int)(x.weight * 100));
            int randomWeight = new System.Random().Next(totalWeight);
            int currentWeight = 0;

            foreach (Prize item in items)
            {
                currentWeight += (int)(item.weight * 100);
                if (randomWeight < currentWeight)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
