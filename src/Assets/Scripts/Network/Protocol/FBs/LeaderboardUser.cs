/*
 * Field-only leaderboard entry; score and position are unsigned 64-bit values.
 */
namespace Assets.Scripts.Network.Protocol.FBs {
public class LeaderboardUser
{
    public string userId;
    public string name;
    public string picture;
    public ulong score;
    public ulong position;
}
}
