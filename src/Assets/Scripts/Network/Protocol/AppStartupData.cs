/*
 * Field-only shapes for one startup payload. AppStartupData gathers balance, games, incomplete
 * purchases, ads, offers, socials, SKUs, spin meter and UI sections. Several of these come from
 * the IAPs namespace imported above. A by-name serializer, such as the FullSerializer one in
 * WebRequestManager, reads and writes each field under its own name.
 */
using Assets.Scripts.Network.Protocol.IAPs;
using System.Collections.Generic;

namespace Assets.Scripts.Network.Protocol
{
    public class AppStartupData
    {
        /// <summary>
        /// balanceExperience holds balance and experience together, while the balance field below
        /// holds only a start value.
        /// </summary>
        public BalanceExperience balanceExperience;
        public AggregatedGamesInfo games;
        public List<PurchaseData> incompletePurchases;
        public string stage;
        public AdsData ads;
        public OfferData[] offers;
        public SocialsCofing socials;
        public bool hasPurchases;
        public List<string> skus;
        public Balance balance;
        public SpinOMetrData spinMeter;
        public UiData ui;
    }

    public class SpinOMetrData
    {
        public UiData ui;
    }

    public class UiData
    {
        /// <summary>
        /// Each TextData pairs an elementId with its text. The same TextData type is reused by
        /// offers and SKUs.
        /// </summary>
        public TextData[] texts;
    }

    public class Balance
    {
        public float start;
    }

    public class SocialsCofing
    {
        public GiftPrize giftPrizes;
        public UiData firebaseUI;
    }

    public class GiftPrize
    {
        public int freeSpins;
        public float coins;
    }

    public class AdsData
    {
        public float shownRewardMultiplier;
        public float newLevelMultiplier;
        public int showAdDelay;
        public bool enableLobbyAds;
        public bool enableCashierAds;
        public bool enableBonusAds;
        public bool enableLevelAds;
    }
}
