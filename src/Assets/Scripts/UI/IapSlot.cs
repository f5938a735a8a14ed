/*
 * Shows one in-app purchase row. Init stores the product data, fills the coin texts, sale badge
 * and buy button, and OnEnable writes the price text after removing characters the price font
 * cannot render. When any were removed, the currency code is appended, and each removed character
 * is reported to analytics. The buy button passes the stored product id and index to the coins
 * purchase popup.
 */
using Assets.Scripts.Components.IAP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class IapSlot : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _priceTxt = null;

        [SerializeField]
        private TextMeshProUGUI _coinsCountTxt = null;
        [SerializeField]
        private TextMeshProUGUI _coinsOldCountTxt = null;

        [SerializeField]
        private TextMeshProUGUI _percentTxt = null;

        [SerializeField]
        private Button _buyBtn = null;

        [SerializeField]
        private Image _coinsIcon = null;

        private string _sku;
        private int _skuIndex;
        private string _priceInStr;
        private string _cCodeStr;

        /// <summary>
        /// Runs on every enable, so Init must have stored the price before the slot is enabled for
        /// the price to appear.
        /// </summary>
        public void OnEnable()
        {
            string localPrice = _priceInStr;
            bool replaced = false;
            if (!string.IsNullOrEmpty(_priceInStr))
            {
                foreach (char c in _priceInStr)
                {
                    if (!_priceTxt.font.HasCharacter(c))
                    {
                        // Each unsupported character removes its first remaining occurrence from
                        // the copy; e.g. a price whose currency symbol is missing from the font
                        // becomes the bare amount followed by the currency code.
                        localPrice = localPrice.Remove(localPrice.IndexOf(c), 1);
                        replaced = true;

                        GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Cashier").SetEventAction("unsupported_character_" + c));
                    }
                }
            }
            
            if (replaced)
                localPrice += _cCodeStr;

            _priceTxt.text = localPrice;
        }
        
        public void Init(UnityIAPs.IAPData data, bool mayBeBuy)
        {
            _buyBtn.interactable = mayBeBuy;
            // Clearing listeners lets a reused slot start only one purchase per click.
            _buyBtn.onClick.RemoveAllListeners();

            _sku = data.Sku;
            _skuIndex = data.Index;

            _priceInStr = data.Price;
            _cCodeStr = data.CurrencyCode;

            _coinsCountTxt.text = data.Coins;
            _coinsIcon.sprite = data.CoinsIcon;

            // Sale elements are only switched on here; a non-sale call leaves them as they were.
            if (data.IsSale)
            {
                _coinsOldCountTxt.text = data.FreeCoins;
                _coinsOldCountTxt.gameObject.SetActive(true);
                _percentTxt.text = data.SalePercent + "%";
                _percentTxt.transform.parent.gameObject.SetActive(true);
            }

            _buyBtn.onClick.AddListener(OnBuyBtnClick);
        }

        private void OnBuyBtnClick()
        {
            FindObjectOfType<BuyCoinsPopup>().Purchase(_sku, _skuIndex);
        }
    }
}
