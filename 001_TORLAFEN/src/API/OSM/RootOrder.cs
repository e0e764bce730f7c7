using System;
using System.Collections.Generic;

namespace TORLAFEN.API.OSM
{
   /// <summary>
   /// Order extended data of root orders. Root order is a virtual order that
   /// represents an algorithmic trading entity that manages lifetime of child orders.
   /// </summary>
   public class RootOrder : ExtendedData
   {
      readonly AlgoParams _algoParams;
      /// <summary>
      /// Starts empty, so the parameterless constructor leaves an empty name and a null
      /// _algoParams.
      /// </summary>
      readonly string _algoName = string.Empty;

      internal RootOrder()
      {

      }

      /// <summary>
      /// Instantiates a new root order. Does not submit a new root order.
      /// </summary>
      /// <param name="algoName">OSM algorithm name.</param>
      /// <param name="algoParams">Parameters of the algorithm.</param>
      /// <exception cref="ArgumentNullException">If algoParams is null.</exception>
      /// <exception cref="ArgumentException">If algoName is null or an empty string.</exception>
      public RootOrder(string algoName, AlgoParams algoParams)
      {
         Strings.CheckStringArgNotEmpty(algoName, "algoName");
         if (algoParams == null)
            throw new ArgumentNullException("algoParams");

         _algoName = algoName;
         // The params are cloned so that later changes to the caller's collection do not change
         // this order's data.
         _algoParams = algoParams.Clone();
      }

      #region Internal

      private RootOrder(RootOrder source)
      {
         _algoName = source._algoName;
         _algoParams = source._algoParams == null ? null : source._algoParams.Clone();
      }

      internal RootOrder(Data.ExtendedData data)
      {
         // The cast throws InvalidCastException when given any other ExtendedData.
         Data.OsmRootOrder osm = (Data.OsmRootOrder)data;
         _algoName = osm.AlgoName;
         _algoParams = new AlgoParams();
         // NotNull lets a missing parameter list give an empty collection. Values arrive as
         // strings and go into the string constructor unchanged.
         foreach (Data.OsmRootOrder.AlgoParam param in osm.AlgoParams.NotNull())
            _algoParams.AddParam(new AlgoParam(param.Name, param.Value));
      }

      #endregion

      /// <summary>
      /// Algorithm name.
      /// </summary>
      /// <remarks>It is guranteed that this member is always non-null and non-empty in the root orders of a particular symbol/portfolio.
      /// It is not required that this member is always non-null and non-empty in the child orders.</remarks>
      public string AlgoName
      {
         get { return _algoName; }
      }

      /// <summary>
      /// Algorithm parameters.
      /// </summary>
      public IAlgoParams AlgoParams
      {
         get { return _algoParams; }
      }

      #region Internal

      internal override Data.OrderExtendedData Serialize()
      {
         Data.OsmRootOrder osmRoot = new Data.OsmRootOrder { AlgoName = AlgoName, AlgoParams = new List<Data.OsmRootOrder.AlgoParam>() };
         // StringValue returns the stored text unchanged, so each typed value is sent in its
         // stored form, and DateTime values are sent as ticks.
         foreach (AlgoParam param in _algoParams)
            osmRoot.AddParam(param.Name, param.StringValue);

         Data.OrderExtendedData data = new Data.OrderExtendedData() { OsmRoot = osmRoot };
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
         // Copies the name as it is and clones the params.
         return new RootOrder(this);
      }

      /// <summary>
      /// Returns the algorithm name and its params.
      /// </summary>
      public override string ToString()
      {
         // The params are rendered by AlgoParams.ToString, for example "OSM: X [A=1;B=2;]".
         return string.Format("OSM: {0} [{1}]", _algoName, _algoParams);
      }
   }
}
