using System;

namespace TORLAFEN.API.OSM
{
   /// <summary>
   /// A named parameter of an OSM algorithm. The value is one piece of data that can be read as
   /// any of the typed values; reading it as another type than it was written may throw.
   /// </summary>
   /// <seealso cref="AlgoParam"/>
   public interface IAlgoParam
   {
      /// <summary>
      /// Param name.
      /// </summary>
      string Name { get; }

      int IntValue { get; }

      long LongValue { get; }

      double DoubleValue { get; }

      bool BoolValue { get; }

      string StringValue { get; }

      DateTime DateTimeValue { get; }
   }
}
