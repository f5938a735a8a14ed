/*
 * Events that can trigger an offer; StartApplication is pinned to zero and the rest count up.
 */
namespace Assets.Scripts.Offers
{
    public enum OfferTrigger
    {
        StartApplication = 0,
        AfterPurchase,
        AfterUncompletePurchase,
        NoCoins,
        ExitToLobby,
        CloseCashier,
        AfterPeriodicBonusRecieved,
        OnThemeOpen
    }
}
