/*
 * Screens where an offer can be placed: lobby, cashier or slots.
 */
namespace Assets.Scripts.Offers
{
    public enum OfferLocation
    {
        Lobby = 0,
        Cashier,
        Slots
    }
}
