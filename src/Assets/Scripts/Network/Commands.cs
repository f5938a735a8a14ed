/*
 * Request identifiers for the networking layer, as in the PrepareGame request that ThemesFiller
 * sends through WebRequestManager.Send. Every member has an explicit value from 0 to 37 with no
 * gaps, so a member's number does not depend on its position. Changing a number changes the
 * integer used for that command wherever the enum is converted.
 */
namespace Assets.Scripts.Network
{
    public enum Commands
    {
        SpinResult = 0,
        FreeSpinResult = 1,
        GetPlayerBalance = 2,
        CollectPrizeCoinsById = 3,
        GetLevelsConfig = 4,
        GetGamesList = 5,
        GetAppStartupData = 6,
        GetGameStatuses = 7,
        FreeSpinStatus = 8,
        GetPeriodicBonusTimings = 9,
        GetPeriodicBonusReward = 10,
        GetGameConfigCustomParameters = 11,
        GetGameConfigCustomParameterById = 12,
        PrepareGame = 13,
        CheckSpinMeterProgress = 14,
        ClaimSpinMeterReward = 15,
        GetCashier = 16,
        IAPGetIncompleteStates = 17,
        IAPStartPurchase = 18,
        IAPAbortPurchase = 19,
        IAPCancelPurchase = 20,
        IAPVerifyPurchase = 21,
        IAPCompleteAmazonPurchase = 22,
        RegisterPushUser = 23,
        UnregisterPushUser = 24,
        GetSocialAccount = 25,
        EnquireInvitePrize = 26,
        CheckInvitePrize = 27,
        SendGift = 28,
        UseGifts = 29,
        GetLeaderboard = 30,
        GetGiftsInfo = 31,
        SetFacebookUserScore = 32,
        ClaimAdsReward = 33,
        GetOffers = 34,
        ShowOffer = 35,
        SetFirebaseInvitePrize = 36,
        UseFirebaseInvitePrize = 37
    }
}
