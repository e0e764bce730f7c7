/*
 * Holds client brand and plugin details; BrandId starts at -1, and Clone makes a memberwise copy.
 */
namespace TORLAFEN.API {
    public class ClientInfo {
        public ClientInfo() {
            BrandId = -1;
        }

        public int BrandId { get; set; }

        public string PluginsInfo { get; set; }

        internal ClientInfo Clone() {
            return ((ClientInfo) MemberwiseClone());
        }
    }
}
