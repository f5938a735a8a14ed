/*
 * Field-only bonus game prize types: a prize coins id and sum, a jackpot, and typed payouts whose
 * entries hold a multiplier, a nextBonus flag and a count.
 */
using System.Collections.Generic;

public class BonusGamePrize
{
    public string prizecoinsId;
    public float prizecoinsSum;
    public BonusGamePayouts payouts;
    public float jackpot; 
}

public class BonusGamePayouts
{
    public string type;
    public List<MultiplierBonusGamePayout> values;
}

public class MultiplierBonusGamePayout
{
    public int multiplier;
    public bool nextBonus;
    public float count;
}
