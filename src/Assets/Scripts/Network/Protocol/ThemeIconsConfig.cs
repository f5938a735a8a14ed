/*
 * Field-only config with an int version and a localUrl string.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class ThemeIconsConfig
    {
        public int version;
        public string localUrl;
    }
}
