using System.Collections.Generic;

namespace TORLAFEN.API.OSM
{
   /// <summary>
   /// The parameters of an OSM root order, by name.
   /// </summary>
   /// <seealso cref="AlgoParams"/>
   public interface IAlgoParams : IEnumerable<IAlgoParam>
   {
      /// <summary>
      /// Returns the algorithm param by param name.
      /// </summary>
      IAlgoParam this[string paramName] { get; }
   }
}
