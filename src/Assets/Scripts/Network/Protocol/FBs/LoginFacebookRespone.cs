/*
 * Field-only login reply pairing a FacebookAccount with a LoginPrize of alreadyUsed and bonus.
 */
namespace Assets.Scripts.Network.Protocol.FBs {
public class LoginFacebookRespone
{
    public FacebookAccount account;
    public LoginPrize prize;
}

public class LoginPrize
{
    public bool alreadyUsed;
    public float bonus;
}
}
