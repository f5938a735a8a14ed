/*
 * Field-only types for game lists and statuses. GameStatuses and GameStatusesResponse declare the
 * same single statuses list. GameStatus is also the entry type that AggregatedGamesInfo lists.
 */
using System.Collections.Generic;


namespace Assets.Scripts.Network.Protocol
{
    public class GamesList
    {
        public List<string> games;
    }

    public class GameStatus
    {
        public string gameName;
        public string status;
        public int rangeLevel;
        public bool forceDefault;
        public string label;
    }

    public class GameStatuses
    {
        public List<GameStatus> statuses;
    }

    public class GameStatusesResponse
    {
        public List<GameStatus> statuses;
    }
}
