/// <summary>
/// Field-only bonus game progress: a type string, current and target progress, and a jackpot.
/// </summary>
public class BonusGameProgress
{
    public string type;
    public float currentProgress;
    public float targetProgress;
    public float jackpot;
}
