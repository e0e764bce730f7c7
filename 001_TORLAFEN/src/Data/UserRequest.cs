using System;

namespace TORLAFEN.Data {
  /// <summary>
  /// Base class for requests issued by the user.
  /// </summary>
  [Serializable]
  public abstract class UserRequest : ObjectBase {
    /// <summary>
    /// Constructor
    /// </summary>
    protected UserRequest() {
    }
  }

  /// <summary>
  /// Common base for algorithm-list requests; it adds no state, so subclasses differ only by type.
  /// </summary>
  [Serializable]
  internal abstract class OsmAlgoListRequest : UserRequest {
   /// <summary>
   /// Constructor
   /// </summary>
   protected OsmAlgoListRequest() {
   }
  }
 /// <summary>
 /// Request issued to load the algorithm list
 /// </summary>
 [Serializable]
 internal class LoadOsmAlgoListRequest : OsmAlgoListRequest {
  /// <summary>
  /// Constuctor
  /// </summary>
  public LoadOsmAlgoListRequest() {
  }
 }
}
