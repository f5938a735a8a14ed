/*
 * Field-only reply holding an alreadyUsed flag and a float bonus.
 */
namespace Assets.Scripts.Network.Protocol.FBs {
public class InvitePrizeContent
{
    public bool alreadyUsed;
    public float bonus;
}
}
