/*
 * Builds and drives the paged rules popup for the current theme. Each skin change refills the
 * background, the text slots and symbol descriptions from skin data and the theme's game config,
 * rebuilds the sorted symbol list, and splits the win lines across one or more line pages. Show
 * and Close pause and resume the reel spinner and set the Animator's PT_page integer, 0 when
 * closed. NextPage and PrevPage move through animator pages 1 to 3, then swap line pages in place
 * while page 3 stays shown. Destroy releases the background sprite, empties the symbol views and
 * removes cloned line pages.
 */
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.Skin;
using Assets.Scripts.Components.WinCombo;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.Popup;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class Paytable : MonoBehaviour
    {
        [Header("Base settings")]
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private GameObject _symbol;
        [SerializeField]
        private GameObject _spineSymbol;
        [SerializeField]
        private RectTransform _symbolsPage;
        [SerializeField]
        private RectTransform _maskRectTransform;
        [SerializeField]
        private GameObject _linesPage;
        [SerializeField]
        private PayTableLine _payTableLine;

        [Header("Page 1")]
        [SerializeField]
        private Image _page1Symbol1Icon;
        [SerializeField]
        private TextMeshProUGUI _page1Symbol1Header;
        [SerializeField]
        private TextMeshProUGUI _page1Symbol1Content;
        [SerializeField]
        private Image _page1Symbol2Icon;
        [SerializeField]
        private TextMeshProUGUI _page1Symbol2Header;
        [SerializeField]
        private TextMeshProUGUI _page1Symbol2Content;
        [SerializeField]
        private Image _page1Symbol3Icon;
        [SerializeField]
        private TextMeshProUGUI _page1Symbol3Header;
        [SerializeField]
        private TextMeshProUGUI _page1Symbol3Content;
        private PayTableSymbol _page1SymbolScatter;
        private PayTableSymbol _page1SymbolWild;

        [Header("Page 2 Slot 1")]
        [SerializeField]
        private GameObject _page2Slot1;
        [SerializeField]
        private Image _page2Slot1Icon;
        [SerializeField]
        private TextMeshProUGUI _page2Slot1Header;
        [SerializeField]
        private TextMeshProUGUI _page2Slot1Content;

        [Header("Page 2 Slot 2")]
        [SerializeField]
        private GameObject _page2Slot2;
        [SerializeField]
        private Image _page2Slot2Icon;
        [SerializeField]
        private TextMeshProUGUI _page2Slot2Header;
        [SerializeField]
        private TextMeshProUGUI _page2Slot2Content;

        [Header("Page 2 Slot 3")]
        [SerializeField]
        private GameObject _page2Slot3;
        [SerializeField]
        private Image _page2Slot3Icon;
        [SerializeField]
        private TextMeshProUGUI _page2Slot3Header;
        [SerializeField]
        private TextMeshProUGUI _page2Slot3Content;

        [Header("Page 2 Slot 4")]
        [SerializeField]
        private GameObject _page2Slot4v1;
        [SerializeField]
        private Image _page2Slot4v1Icon;
        [SerializeField]
        private TextMeshProUGUI _page2Slot4v1Header;
        [SerializeField]
        private TextMeshProUGUI _page2Slot4v1Content;

        [SerializeField]
        private Image _backGroundImage;
        [SerializeField]
        private Button _nextBtn;
        [SerializeField]
        private Button _prevBtn;
        [SerializeField]
        private TextMeshProUGUI _popupTitleText;
        [SerializeField]
        private GridLayoutGroup _combosLayoutGroup;

        private GameObject[] _linePages;
        private bool _isOpened;

        [Header("Additional settings")]
        [SerializeField]
        private int _maxLineBlockOnPage5x3 = 20;
        [SerializeField]
        private int _maxLineBlockOnPage6x4 = 12;

        /// <summary>
        /// Animator page shown, 1 to 3; it stays at 3 while the extra line pages are browsed.
        /// </summary>
        private int _page = 1;
        /// <summary>
        /// Three animator pages plus one for each line page beyond the first, added by
        /// GenerateLines.
        /// </summary>
        private int _maxPages = 3;
        /// <summary>
        /// 1-based index into _linePages of the visible line page.
        /// </summary>
        private int _comboPage = 1;

        public void Awake()
        {
            // Content is built only in OnSkinChanged, which runs on each skin change raised after
            // this subscription.
            SkinManager.Instance.OnSkinChanged += OnSkinChanged;
        }

        private void OnSkinChanged()
        {
            // Reset before GenerateLines adds the extra line pages; without it each skin change
            // would keep raising the page count.
            _maxPages = 3;
            _backGroundImage.sprite = SkinManager.Instance.GetPayTableBack();
            LoadInfo(SkinManager.Instance.GetPayTableData());
            GameConfig gameConfig = SharedData.GetGameData(SharedData.ThemeId);
            LoadSymbols(gameConfig.paytable);
            GenerateLines(gameConfig.size.cols, gameConfig.size.rows, gameConfig.winLines);
            _popupTitleText.text = SharedData.ThemeId + " slots rules";
        }

        private static Sprite FindIcon(PayTableData data, string iconName)
        {
            // Exact, case-sensitive match on the sprite name; no match returns null, which then
            // clears the target sprite.
            return data.Icons.Find(sprite => sprite.name.Equals(iconName));
        }

        private void LoadInfo(PayTableData data)
        {
            if (data == null)
            {
                Debug.LogError("PayTableData is null!");
                return;
            }
            _combosLayoutGroup.cellSize = data.ComboCellSize;
            PayTableCofig config = SharedData.GetGameData(SharedData.ThemeId).paytable;
            // Each slot's text is looked up by its fixed key Slot1 to Slot4; a slot with no entry
            // hides its whole panel.
            PayTableText slot1Text = config.texts.Find(txtData => txtData.slot.Equals("Slot1"));
            PayTableText slot2Text = config.texts.Find(txtData => txtData.slot.Equals("Slot2"));
            PayTableText slot3Text = config.texts.Find(txtData => txtData.slot.Equals("Slot3"));
            PayTableText slot4Text = config.texts.Find(txtData => txtData.slot.Equals("Slot4"));

            if (slot1Text == null)
            {
                _page2Slot1.SetActive(false);
            }
            else
            {
                _page2Slot1.SetActive(true);
                // An empty icon name keeps whatever sprite the slot already shows.
                if (!string.IsNullOrEmpty(slot1Text.icon))
                {
                    _page2Slot1Icon.sprite = FindIcon(data, slot1Text.icon);
                }
                _page2Slot1Header.text = slot1Text.header;
                _page2Slot1Content.text = slot1Text.content;
            }

            if (slot2Text == null)
            {
                _page2Slot2.SetActive(false);
            }
            else
            {
                _page2Slot2.SetActive(true);
                if (!string.IsNullOrEmpty(slot2Text.icon))
                {
                    _page2Slot2Icon.sprite = FindIcon(data, slot2Text.icon);
                }
                _page2Slot2Header.text = slot2Text.header;
                _page2Slot2Content.text = slot2Text.content;
            }

            if (slot3Text == null)
            {
                _page2Slot3.SetActive(false);
            }
            else
            {
                _page2Slot3.SetActive(true);
                if (!string.IsNullOrEmpty(slot3Text.icon))
                {
                    _page2Slot3Icon.sprite = FindIcon(data, slot3Text.icon);
                }
                _page2Slot3Header.text = slot3Text.header;
                _page2Slot3Content.text = slot3Text.content;
            }

            if (slot4Text == null)
            {
                _page2Slot4v1.SetActive(false);
            }
            else
            {
                _page2Slot4v1.SetActive(true);
                // Unlike the other slots, the fourth one also tolerates an unassigned icon image.
                if (_page2Slot4v1Icon != null && !string.IsNullOrEmpty(slot4Text.icon))
                {
                    _page2Slot4v1Icon.sprite = FindIcon(data, slot4Text.icon);
                }
                _page2Slot4v1Header.text = slot4Text.header;
                _page2Slot4v1Content.text = slot4Text.content;
            }

            // Descriptions fill in order and stop at the first whose server id has no config
            // symbol, leaving later blocks as they were; a missing description hides its block and
            // carries on.
            if (!FillSymbolDescription(data, config, 0, _page1Symbol1Icon, _page1Symbol1Header, _page1Symbol1Content))
            {
                return;
            }
            if (!FillSymbolDescription(data, config, 1, _page1Symbol2Icon, _page1Symbol2Header, _page1Symbol2Content))
            {
                return;
            }
            FillSymbolDescription(data, config, 2, _page1Symbol3Icon, _page1Symbol3Header, _page1Symbol3Content);
        }

        private bool FillSymbolDescription(PayTableData data, PayTableCofig config, int index, Image icon, TextMeshProUGUI header, TextMeshProUGUI content)
        {
            if (data.SymobolDescriptions.Count <= index)
            {
                // Hides the icon's parent object rather than the three widgets, and counts as
                // success so the caller goes on; with two descriptions, index 2 lands here.
                icon.transform.parent.gameObject.SetActive(false);
                return true;
            }
            icon.transform.parent.gameObject.SetActive(true);
            icon.gameObject.SetActive(true);
            header.gameObject.SetActive(true);
            content.gameObject.SetActive(true);
            var description = data.SymobolDescriptions[index];
            icon.sprite = description.Icon;
            header.text = description.Header;
            // Matches the skin's server id against the config symbol id; the lookup runs after
            // icon and header are set, so a miss leaves those filled and the content text
            // unchanged.
            PayTableSymbolData symbolInfo = config.symbols.Find(s => s.symbol == description.ServerId);
            if (symbolInfo == null)
            {
                Debug.LogError("symbolInfo null for " + description.ServerId + "!");
                return false;
            }
            // Strips every backslash from the config text before showing it.
            content.text = symbolInfo.text.Replace("\\", string.Empty);
            return true;
        }

        private void LoadSymbols(PayTableCofig data)
        {
            // GetComponentsInChildren with no argument skips inactive objects, so only active
            // symbol views are found; the template in _symbol is spared.
            PayTableSymbol[] oldSymbols = _symbolsPage.GetComponentsInChildren<PayTableSymbol>();
            if (oldSymbols != null)
            {
                for (int i = 0; i < oldSymbols.Length; i++)
                {
                    if (oldSymbols[i].gameObject.Equals(_symbol))
                    {
                        continue;
                    }
                    Object.Destroy(oldSymbols[i].gameObject);
                }
            }

            // Sorts the config's own list in place by falling multiplier sum, so the page lists
            // top payers first and the list stays in that order for other users of the config.
            data.symbols.Sort(new PayTableSymbolsComparer());
            for (int i = 0; i < data.symbols.Count; i++)
            {
                PayTableSymbolData symbolData = data.symbols[i];
                // Symbols with a type set are left off this page.
                if (!string.IsNullOrEmpty(symbolData.type))
                {
                    continue;
                }
                // A static sprite is preferred; when the skin has none for a 1x1 bar, the Spine
                // skeleton data is used with the Spine template.
                Sprite icon = SkinManager.Instance.GetSymbolIcon(symbolData.symbol, new BarSize(1, 1));
                if (icon != null)
                {
                    // A missing template ends the whole build, not just this symbol.
                    if (_symbol == null)
                    {
                        return;
                    }
                    GameObject symbolObject = Instantiate(_symbol);
                    symbolObject.name = "Symbol" + symbolData.symbol;
                    symbolObject.transform.SetParent(_symbolsPage, false);
                    symbolObject.GetComponent<PayTableSymbol>().Init(icon, symbolData);
                    symbolObject.SetActive(true);
                }
                else
                {
                    Spine.Unity.SkeletonDataAsset skeletonData = SkinManager.Instance.GetSymbolSkeletonData(symbolData.symbol, new BarSize(1, 1));
                    if (_spineSymbol == null)
                    {
                        return;
                    }
                    GameObject symbolObject = Instantiate(_spineSymbol);
                    symbolObject.name = "Symbol" + symbolData.symbol;
                    symbolObject.transform.SetParent(_symbolsPage, false);
                    symbolObject.GetComponent<PayTableSymbol>().Init(skeletonData, symbolData);
                    symbolObject.SetActive(true);
                }
            }
        }

        private void GenerateLines(int cols, int rows, List<int[]> lines)
        {
            // Any column count other than 5 uses the 6x4 limit. E.g. 25 lines at 5 columns with 20
            // per page make 2 pages and raise _maxPages to 4.
            int linesPerPage = cols != 5 ? _maxLineBlockOnPage6x4 : _maxLineBlockOnPage5x3;
            int pagesCount = Mathf.CeilToInt((float)lines.Count / (float)linesPerPage);
            _linePages = new GameObject[pagesCount];
            // Page 0 is the scene's own lines page, so Destroy keeps it and removes only the
            // clones.
            _linePages[0] = _linesPage;
            _linePages[0].SetActive(true);
            for (int i = 1; i < pagesCount; i++)
            {
                // Clones copy whatever lines page 0 holds at that moment; the clearing loop below
                // removes those copies as well as old lines.
                _linePages[i] = Instantiate(_linesPage);
                _linePages[i].name = "Combos_" + i;
                _linePages[i].transform.SetParent(_maskRectTransform, false);
                _linePages[i].SetActive(false);
                _maxPages++;
            }

            for (int page = 0; page < _linePages.Length; page++)
            {
                Transform linesGrid = _linePages[page].transform.Find("LinesGrid");
                // Old lines are queued for destruction before new ones are added; Unity destroys
                // them at the end of the frame.
                PayTableLine[] oldLines = linesGrid.GetComponentsInChildren<PayTableLine>();
                if (oldLines != null)
                {
                    for (int i = 0; i < oldLines.Length; i++)
                    {
                        Object.Destroy(oldLines[i].gameObject);
                    }
                }
                // Page p takes lines from p*linesPerPage up to the next block; with 20 per page
                // and 25 lines, page 1 takes indices 20 to 24 and then breaks.
                for (int i = page * linesPerPage; i < page * linesPerPage + linesPerPage; i++)
                {
                    if (lines.Count <= i)
                    {
                        break;
                    }
                    string lineKey = LineUtils.GetLineKey(lines[i]);
                    PayTableLine payTableLine = Instantiate(_payTableLine);
                    payTableLine.transform.SetParent(linesGrid, false);
                    payTableLine.name = lineKey;
                    // The color is chosen by the line's overall index, so it does not depend on
                    // which page the line sits on.
                    payTableLine.GenerateComboLine(cols, rows, lines[i], SkinManager.Instance.GetLineColor(i));
                    payTableLine.gameObject.SetActive(true);
                }
            }
        }

        public void Show()
        {
            // Closes other popups and pauses the spinner before showing; Close undoes the pause.
            PopupManager.Instance.OnClickForClose();
            FindObjectOfType<BaseBarSpinner>().PauseSpinning();
            _isOpened = true;
            _page = 1;
            _comboPage = 1;
            if (!_animator.gameObject.activeInHierarchy)
            {
                _animator.gameObject.SetActive(true);
            }
            // Opens on page 1, so there is nothing to go back to.
            _prevBtn.interactable = false;
            _nextBtn.interactable = true;
            _animator.SetInteger("PT_page", _page);
            UnityEngine.Analytics.Analytics.CustomEvent("In-Game.PaytableBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("In-Game.").SetEventAction("PaytableBtnPressed"));
        }

        public void Close()
        {
            // The guard keeps an UnPauseSpinning from running without a matching Show.
            if (!_isOpened)
            {
                return;
            }
            FindObjectOfType<BaseBarSpinner>().UnPauseSpinning();
            _isOpened = false;
            _page = 1;
            _comboPage = 1;
            _nextBtn.interactable = true;
            _animator.SetInteger("PT_page", 0);
            // Shows only the first line page again, matching _comboPage reset to 1.
            for (int i = 0; i < _linePages.Length; i++)
            {
                _linePages[i].SetActive(i == 0);
            }
        }

        public void Destroy()
        {
            if (_page1SymbolWild != null)
            {
                _page1SymbolWild.Disable();
            }
            if (_page1SymbolScatter != null)
            {
                _page1SymbolScatter.Disable();
            }
            // Passing true lets DestroyImmediate destroy the sprite even when it is an asset, not
            // just drop the reference.
            if (_backGroundImage.sprite != null)
            {
                Object.DestroyImmediate(_backGroundImage.sprite, true);
            }
            _backGroundImage.sprite = null;

            // Symbol views are emptied through Disable rather than destroyed; LoadSymbols destroys
            // them on the next rebuild.
            PayTableSymbol[] symbols = _symbolsPage.GetComponentsInChildren<PayTableSymbol>();
            if (symbols != null)
            {
                for (int i = 0; i < symbols.Length; i++)
                {
                    symbols[i].Disable();
                }
            }
            if (_linePages != null)
            {
                // Starts at 1 so the scene's own lines page survives; GenerateLines rebuilds the
                // array on the next skin change.
                for (int i = 1; i < _linePages.Length; i++)
                {
                    Object.Destroy(_linePages[i]);
                }
            }
            _linePages = null;
        }

        public void NextPage()
        {
            // Only hit when there are no extra line pages: then _maxPages is 3 and the animator
            // page is the last one.
            if (_page == _maxPages)
            {
                return;
            }
            // Animator pages 1 to 3 come first; past page 3 the line pages are swapped instead.
            if (_page + 1 <= 3)
            {
                _page++;
                _animator.SetInteger("PT_page", _page);
                _prevBtn.interactable = true;
                // With a single line page, reaching page 3 ends the list and disables Next.
                if (_page >= _maxPages)
                {
                    _nextBtn.interactable = false;
                }
            }
            else
            {
                // Relies on GenerateLines having filled _linePages. E.g. with 3 line pages, Next
                // from page 3 shows clone 1, then clone 2, and then disables Next at _comboPage 3.
                if (_comboPage >= _linePages.Length)
                {
                    return;
                }
                _linePages[_comboPage - 1].SetActive(false);
                _comboPage++;
                _linePages[_comboPage - 1].SetActive(true);
                _prevBtn.interactable = true;
                if (_comboPage >= _linePages.Length)
                {
                    _nextBtn.interactable = false;
                }
            }
        }

        public void PrevPage()
        {
            if (_page == 1)
            {
                return;
            }
            // While the first line page is shown, Prev steps the animator back; otherwise it steps
            // back one line page and stays on animator page 3.
            if (_comboPage - 2 < 0)
            {
                if (_page - 1 <= 3)
                {
                    _page--;
                    _animator.SetInteger("PT_page", _page);
                    _nextBtn.interactable = true;
                    if (_page == 1)
                    {
                        _prevBtn.interactable = false;
                    }
                }
            }
            else
            {
                // Prev is left enabled here, since the animator pages before the first line page
                // can still be reached.
                _linePages[_comboPage - 1].SetActive(false);
                _comboPage--;
                _linePages[_comboPage - 1].SetActive(true);
                _nextBtn.interactable = true;
            }
        }
    }
}
