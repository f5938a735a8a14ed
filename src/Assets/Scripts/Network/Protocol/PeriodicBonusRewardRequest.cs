/*
 * Field-only request naming a user, a bonus and a game, with an adsShown flag.
 */
using UnityEngine;

namespace Assets.Scripts.Network.Protocol {
public class PeriodicBonusRewardRequest {
    public string userName;
    public string bonusName;
    public bool adsShown;
    public string gameName;
}

}
