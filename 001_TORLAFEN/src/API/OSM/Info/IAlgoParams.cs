using System.Collections.Generic;

namespace TORLAFEN.API.OSM.Info
{
   /// <summary>
   /// The parameter definitions of an algo, by name.
   /// </summary>
   /// <seealso cref="Algo.AlgoParams"/>
   public interface IAlgoParams : IEnumerable<AlgoParam>
   {
      /// <summary>
      /// Gets a specific <see cref="AlgoParam"/> by name.
      /// </summary>
      AlgoParam this[string name] { get; }
   }
}
