using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TORLAFEN.API.OSM
{
   /// <summary>
   /// Implementation of <see cref="IAlgoParams"/>.
   /// </summary>
   /// <seealso cref="AlgoParam"/>
   public class AlgoParams : IAlgoParams
   {
      /// <summary>
      /// Names are compared case-insensitively with the invariant culture, so "Qty" and "qty" are
      /// the same key. Enumeration follows this sorted order and not the order in which params were
      /// added.
      /// </summary>
      readonly SortedList<string, AlgoParam> _params = new SortedList<string, AlgoParam>(StringComparer.InvariantCultureIgnoreCase);

      /// <summary>
      /// Returns the algorithm param by param name.
      /// </summary>
      /// <param name="paramName">Param name.</param>
      public IAlgoParam this[string paramName]
      {
         // A name that is not present gives null, which Algo.ValidateData reports as a missing param.
         get { AlgoParam param; return _params.TryGetValue(paramName, out param) ? param : null; }
      }


      /// <summary>
      /// Adds algorithm params to collection.
      /// </summary>
      /// <param name="Params">Params to add to collection.</param>
      public void AddParams(params AlgoParam[] Params)
      {
         // Params are added in array order; a later duplicate name replaces an earlier one. A null
         // element throws part way through, and the params before it stay added.
         foreach (AlgoParam param in Params)
            AddParam(param);
      }


      /// <summary>
      /// Adds algorithm param to collection, replacing a param with the same name.
      /// </summary>
      /// <param name="param">Param to add to collection.</param>
      /// <exception cref="ArgumentNullException">If param is null.</exception>
      public void AddParam(AlgoParam param)
      {
         if (param == null)
            throw new ArgumentNullException("param");

         // The indexer replaces an existing entry instead of throwing, as AddParams needs for
         // duplicate names.
         _params[param.Name] = param;
      }

      public void Remove(string name)
      {
         // Removing a name that is not present does nothing.
         _params.Remove(name);
      }

      public void Clear()
      {
         _params.Clear();
      }

      /// <summary>
      /// Clones this instance. The cloned instance may be freely modified without affecting
      /// the original instance.
      /// </summary>
      public AlgoParams Clone()
      {
         // Each param is cloned, so the two collections share no AlgoParam instances.
         AlgoParams clone = new AlgoParams();
         foreach (AlgoParam param in _params.Values)
            clone._params[param.Name] = param.Clone();
         return clone;
      }

      /// <summary>
      /// Returns all params, each followed by ';'.
      /// </summary>
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();
         foreach (AlgoParam param in _params.Values)
            sb.Append(param + ";");
         return sb.ToString();
      }

      #region Implementation of IEnumerable

      /// <summary>
      /// Returns an enumerator that iterates through the collection.
      /// </summary>
      /// <returns>
      /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
      /// </returns>
      public IEnumerator<IAlgoParam> GetEnumerator()
      {
         // The values are yielded lazily, so changing the collection during enumeration makes the
         // underlying SortedList throw.
         foreach (AlgoParam param in _params.Values)
            yield return param;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
      #endregion
   }
}
