/*
 * Extends the algo list request with an XML payload string; a null argument is stored unchanged.
 */
namespace TORLAFEN.Data {
    internal class UpdateOsmAlgoListRequest : OsmAlgoListRequest {
        public string XmlString = string.Empty;

        public UpdateOsmAlgoListRequest(string xmlString) {
            XmlString = xmlString;
        }
    }
}
