
namespace TORLAFEN.API.OSM
{
   /// <summary>
   /// Order extended data of a child order. This order is managed by the OSM in 
   /// the context of a specific root order.
   /// </summary>
   public class ChildOrder : ExtendedData
   {
      /// <summary>
      /// Refers to the root order itself; Clone shares this reference and does not copy the order.
      /// </summary>
      readonly Order _osmRoot;

      internal ChildOrder(Order osmRoot)
      {
         _osmRoot = osmRoot;
      }

      internal ChildOrder()
      {
      }

      internal ChildOrder(Data.ExtendedData data, Core core)
      {
         Data.OsmChildOrder osm = (Data.OsmChildOrder)data;
         // The root is looked up in core's order collection by the received ID.
         _osmRoot = core.Orders[osm.OsmRootID];
      }

      /// <summary>
      ///  Root osm order of this child order.
      /// </summary>
      public Order OsmRoot
      {
         get { return _osmRoot; }
      }

      #region Internal

      internal override Data.OrderExtendedData Serialize()
      {
         // A missing root is sent as ID 0.
         Data.OrderExtendedData data = new Data.OrderExtendedData() { OsmChild = new Data.OsmChildOrder() { OsmRootID = OsmRoot == null ? 0 : OsmRoot.ID } };
         return data;
      }

      internal override void Validate(OrderDraft draft)
      {
      }

      #endregion

      /// <summary>
      /// Clones this instance. The cloned instance may be freely modified without affecting
      /// the original instance.
      /// </summary>
      public override ExtendedData Clone()
      {
         return new ChildOrder(OsmRoot);
      }

      /// <summary>
      /// Returns the root order of this child order.
      /// </summary>
      public override string ToString()
      {
         // A null root shows as empty brackets.
         return string.Format("OSM child: root [{0}]", _osmRoot);
      }
   }
}
