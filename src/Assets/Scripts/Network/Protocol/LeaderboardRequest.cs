using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.GetLeaders"/> to Get Leaders row.
    /// </summary>
    [Serializable]
    public class LeaderboardRequest : BaseFacebookRequest
    {   
        /// <summary>
        /// Mode=friends use top of your FB firends.
        /// Mode=all use all top.
        /// </summary>
        public string mode;
    }
}
