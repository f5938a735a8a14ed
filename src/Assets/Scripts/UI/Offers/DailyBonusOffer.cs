/*
 * Offer popup showing a periodic bonus as a row of day markers. After the base offer setup it
 * looks up the named bonus among the shared periodic bonuses and sets each day's animator state
 * from the bonus's current index. When no time is left it requests the reward at once and
 * refreshes balance and experience on success. Closing resets the markers and destroys the popup
 * after one second.
 */
using System;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network.Protocol.IAPs;
using UnityEngine;

namespace Assets.Scripts.UI.Offers
{
    public class DailyBonusOffer : OfferPopup
    {
        [SerializeField] private Animator[] _daysCheckout = null;

        private string _currentBonusName;

        public override void Init(OfferData data)
        {
            base.Init(data);

            InitDailyBonus(data.origin.periodicBonusName);
        }

        private void InitDailyBonus(string periodicBonusName)
        {
            _currentBonusName = periodicBonusName;
            var bonus = SharedData.PeriodicBonuses.Find(b => b.bonusName.Equals(periodicBonusName));
            if (bonus == null)
            {
                Debug.LogException(new Exception("periodicBonusName is " + periodicBonusName + " but not found"));
                return;
            }

            InitBonus(bonus);
        }

        /// <summary>
        /// The reward sequence must have exactly one entry per marker; otherwise the error is
        /// logged and nothing is marked or requested.
        /// </summary>
        private void InitBonus(BonusTiming bonus)
        {
            if (bonus.reward.sequence.Length != _daysCheckout.Length)
            {
                Debug.LogException(new Exception("rewards length != _daysCheckout"));
                return;
            }

            // State 1 marks the current day, 2 the days ahead and -1 the days passed; e.g. index 2
            // of five days gives -1, -1, 1, 2, 2.
            for (int i = 0; i < _daysCheckout.Length; i++)
            {
                if (i == bonus.reward.currentIndex)
                {
                    _daysCheckout[i].SetInteger("State", 1);
                } 
                else if (i > bonus.reward.currentIndex)
                {
                    _daysCheckout[i].SetInteger("State", 2);
                }
                else if (i < bonus.reward.currentIndex)
                {
                    _daysCheckout[i].SetInteger("State", -1);
                }
            }

            // A zero timeout sends the reward request as soon as the popup is initialised.
            if (bonus.timeout == 0)
            {
                RequestBonus();
            }
        }

        public void RequestBonus()
        {
            var request = new PeriodicBonusRewardRequest();
            request.userName = SharedData.UserName;
            request.bonusName = _currentBonusName;

            WebRequestManager.Instance.Send<PeriodicBonusRewardRequest, PeriodicBonusReward>(Commands.GetPeriodicBonusReward, request, PeriodicBonusRewardRespone);
        }

        /// <summary>
        /// Only a non-null reward triggers the balance and experience refresh; otherwise nothing
        /// happens.
        /// </summary>
        private void PeriodicBonusRewardRespone(PeriodicBonusReward respone)
        {
            if (respone.reward != null)
            {
                FindObjectOfType<PlayerInfoUi>().GetBalanceAndExp();
            }
        }

        /// <summary>
        /// Unlike the base OnClosed, this sends no close analytics and destroys the object one
        /// second later instead of at once.
        /// </summary>
        protected override void OnClosed()
        {
            for (int i = 0; i < _daysCheckout.Length; i++)
            {
                _daysCheckout[i].SetInteger("State", 0);
            }
            
            Destroy(gameObject, 1f);
        }
    }
}
