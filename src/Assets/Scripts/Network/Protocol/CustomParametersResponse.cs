/*
 * Field-only types for a custom-parameters reply. The result wraps a minimal client version
 * string, beta server settings and Tips, and a generic wrapper carries one typed value.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class CustomParametersResponse
    {
        public CustomParametersData result;
    }

    public class CustomParametersData
    {
        public string minimalClientVersion;
        public BetaServerData betaServer;
        public Tips tips;
    }

    public class BetaServerData
    {
        public string url;
        public bool enable;
    }

    public class Tips
    {
        public int rotation;
        /// <summary>
        /// The initializer puts -1 in every new Tips, and it stays -1 until something assigns this
        /// field.
        /// </summary>
        public int current = -1;
        public int currentRots;
        public string title;
        public string[] texts;
    }

    public class CustomParametrData<T>
    {
        public T customParameter;
    }
}
