using System.Collections.Generic;
using TORLAFEN.Data;

namespace TORLAFEN.API.OSM.Info
{
   /// <summary>
   /// An algo supported by an OSM: its name, parameter definitions and the order types and flags
   /// it accepts.
   /// </summary>
   /// <seealso cref="Algo"/>
   public interface IAlgo
   {
      string AlgoName { get; }

      IAlgoParams Params { get; }

      /// <summary>
      /// Extended data of the algo, used at the discretion of the customer.
      /// </summary>
      System.Xml.XmlElement[] OtherDetails { get; }

      IEnumerable<OrderType> OrderTypes { get; }

      IEnumerable<OrderFlags> OrderFlags { get; }

      /// <summary>
      /// Throws when the order's type, flags or algo params do not fit the algo. The order's
      /// extended data must be an OSM root order.
      /// </summary>
      void ValidateRootOrder(Order rootOrder);

      /// <summary>
      /// Throws when the draft's type, flags or algo params do not fit the algo. The draft's
      /// extended data must be an OSM root order.
      /// </summary>
      void ValidateRootDraft(OrderDraft draft);
   }
}
