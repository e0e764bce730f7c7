using System.Collections.Generic;

namespace TORLAFEN.API.OSM.Info
{
   /// <summary>
   /// The algos supported by an OSM, by name.
   /// </summary>
   /// <seealso cref="AlgoList"/>
   public interface IAlgoList
   {
      /// <summary>
      /// Gets an algo by name, or null when there is none (also for a null or empty name).
      /// </summary>
      IAlgo this[string algoName] { get; }

      /// <summary>
      /// Enumerates all the algos.
      /// </summary>
      IEnumerable<IAlgo> Items { get; }

      /// <summary>
      /// Throws when the order does not fit the algo named by its OSM root extended data.
      /// </summary>
      void ValidateRootOrder(Order rootOrder);

      /// <summary>
      /// Throws when the draft does not fit the algo named by its OSM root extended data.
      /// </summary>
      void ValidateRootDraft(OrderDraft draft);
   }
}
