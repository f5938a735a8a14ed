/*
 * Field-only reply types: one with a success flag and a token string, one with a status string and
 * a float prize.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class FirebaseInvitePrizeContent
    {
        public bool success;
        public string token;
    }

    public class UseFirebaseInvitePrize
    {
        public string status;
        public float prize;
    }
}
