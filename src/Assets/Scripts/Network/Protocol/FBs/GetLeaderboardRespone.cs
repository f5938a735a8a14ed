/*
 * Field-only reply wrapping an array of LeaderboardUser entries.
 */
namespace Assets.Scripts.Network.Protocol.FBs {
public class GetLeaderboardRespone
{
    public LeaderboardUser[] leaderboard;
}
}
