/*
 * Serializable server replies about the algorithm list: an update notice that carries no data, and
 * a load reply that carries the list as XML text.
 */
using System;

namespace TORLAFEN.Data {
    [Serializable]
    internal abstract class OsmAlgoListResponse : ServerResponse {
        protected OsmAlgoListResponse() {
        }
    }

    [Serializable]
    internal class OsmAlgoListUpdatedResponse : OsmAlgoListResponse {
        public OsmAlgoListUpdatedResponse() {
        }
    }


    [Serializable]
    internal class OsmAlgoListLoadedResponse : OsmAlgoListResponse {

        /// <summary>
        /// Holds whatever the constructor received, null included, because the constructor always
        /// overwrites the empty default.
        /// </summary>
        public string XmlString = string.Empty;

        public OsmAlgoListLoadedResponse(string xmlString) {
            XmlString = xmlString;
        }
    }
}
