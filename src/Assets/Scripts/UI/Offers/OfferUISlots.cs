/*
 * One purchasable product inside an offer popup. Init stores the product id, offer name and index,
 * writes a font-renderable price, into a template if one is given, and fills one or two coin texts
 * depending on which are assigned. Buy starts the purchase and subscribes to the purchase
 * controller's success and failure events, then closes the offer and its popup at once. The
 * handlers unsubscribe themselves when the purchase ends.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.IAP;
using Assets.Scripts.Network.Protocol.IAPs;
using Assets.Scripts.Offers;
using Assets.Scripts.UI.Popup;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Offers
{
    public class OfferUISlots : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _priceTxt = null;
        [SerializeField]
        private TextMeshProUGUI _coinsTxt = null;
        [SerializeField]
        private TextMeshProUGUI _oldCoinsTxt = null;

        private string _sku;
        private string _offerName;
        private int _skuIndex;

        public void Init(string sku, string offerName, int skuIndx, TextData ui, string price, float newCoins, float oldCoins)
        {
            _offerName = offerName;
            _sku = sku;
            _skuIndex = skuIndx;
            if (_priceTxt != null)
            {
                string localPrice = price;
                // Unsupported characters become spaces rather than being removed, so the price
                // keeps its length.
                foreach (char c in price)
                {
                    if (!_priceTxt.font.HasCharacter(c))
                    {
                        localPrice = localPrice.Replace(c, ' ');
                    }
                }

                // The template is used only when the ui entry names this price text; its %PRICE%
                // placeholder receives the cleaned price.
                if (ui != null && _priceTxt.name.Equals(ui.elementId))
                {
                    _priceTxt.text = ui.text.Replace("%PRICE%", localPrice);
                }
                else
                {
                    _priceTxt.text = localPrice;
                }

            }

            // With one coin text the sum of both values shows; with two, the old value goes to
            // _coinsTxt and the new one to _oldCoinsTxt. E.g. new 5000 and old 2000 show 7000
            // alone, or 2000 and 5000.
            if (_oldCoinsTxt == null && _coinsTxt != null)
            {
                _coinsTxt.text = LocaleHelper.ToCoins(newCoins + oldCoins);
            }
            if (_coinsTxt != null && _oldCoinsTxt != null)
            {
                _coinsTxt.text = LocaleHelper.ToCoins(oldCoins);
                _oldCoinsTxt.text = LocaleHelper.ToCoins(newCoins);
            }
        }

        public void Buy()
        {
            Debug.Log("Buy SpecialOffer " + _sku + " from " + _offerName);
            var purchaseController = FindObjectOfType<PurchaseController>();
            // The handlers are added on every purchase and follow that purchase only.
            purchaseController.PurchaseSuccessfull += PurchaseControllerOnPurchaseSuccessfull;
            purchaseController.PurchaseFail += StopFollowingPurchase;
            purchaseController.Purchase(_sku, _skuIndex, _offerName);

            // The offer and its popup close right away, without waiting for the purchase result.
            FindObjectOfType<OffersShower>().Close(_offerName, _sku);

            GetComponentInParent<OfferPopup>().Close(true);
        }

        /// <summary>
        /// Unsubscribes both handlers after success or failure, so later purchases do not call
        /// them.
        /// </summary>
        private void StopFollowingPurchase()
        {
            FindObjectOfType<PurchaseController>().PurchaseSuccessfull -= PurchaseControllerOnPurchaseSuccessfull;
            FindObjectOfType<PurchaseController>().PurchaseFail -= StopFollowingPurchase;
        }

        /// <summary>
        /// Unsubscribes first, then shows the purchase complete popup and refreshes balance and
        /// experience.
        /// </summary>
        private void PurchaseControllerOnPurchaseSuccessfull()
        {
            StopFollowingPurchase();
            PopupManager.Instance.ShowPurchaseCompletePopup();
            FindObjectOfType<PlayerInfoUi>().GetBalanceAndExp();
        }
    }
}
