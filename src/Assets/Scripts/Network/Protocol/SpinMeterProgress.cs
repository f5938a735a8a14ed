/*
 * Field-only spin meter types: level indices, spin counts, potential prizes and a consumed flag,
 * plus a claim reply of state and prize.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class SpinMeterProgress
    {
        /// <summary>
        /// The @ prefix lets the keyword be a field; its name, and so its JSON key, is case.
        /// </summary>
        public string @case;
        public int minLevelIndex;
        public int currentLevelIndex;
        public int untilFinish;
        public int targetSpinCount;
        public int currentSpinCount;
        public float fullPotentialPrize;
        public float eagerPotentialPrize;
        public bool consumed;
    }

    public class ClaimSpinMeterRewardResponse
    {
        public string state;
        public float prize;
    }
}
