using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Services;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Management;
using System.Xml;

using TORLAFEN.API;
using TORLAFEN.API.Remoting;
using TORLAFEN.API.MarginCalculator;
using TORLAFEN.Data;

namespace TORLAFEN.API.OSM.Info
{
	/// <summary>
	/// This class represents an algo.
	/// </summary>
	public class Algo : IAlgo
	{
      /// <summary>
      /// Name, params, order types and flags together define what ValidateData accepts for this
      /// algo.
      /// </summary>
      internal string m_AlgoName = string.Empty;
      internal AlgoParams m_AlgoParams = null;
      internal List<OrderType> m_OrderTypes = new List<OrderType>();
      internal List<OrderFlags> m_OrderFlags = new List<OrderFlags>();
      private System.Xml.XmlElement[] m_OtherDetails = null;

      /// <summary>
      /// Leaves the name empty and the params null. Deserialize must fill them in before Params or
      /// ValidateData is used.
      /// </summary>
      internal Algo()
      {
      }

		/// <summary>
		/// Constructs an <see cref="Algo"/> by name and params.
		/// </summary>
      /// <param name="algoName">The name of the algo.</param>
      /// <param name="algoParams">The collection of param definitions               for the algo.</param>   
		public Algo(string algoName, AlgoParams algoParams, params System.Xml.XmlElement[] otherDetails)
		{
			Strings.CheckStringArgNotEmpty(algoName, "algoName");
			
			if(algoParams == null)
				throw new ArgumentNullException("algoParams");
         
			// Order types and flags start empty. ValidateData rejects every order until
			// SetOrderTypes and SetOrderFlags have been called.
			m_AlgoName = algoName;
			// The params are cloned, so later edits to the caller's collection do not change this
			// algo. The otherDetails array is kept by reference.
			m_AlgoParams = algoParams.Clone();
			m_OtherDetails = otherDetails;
			
		}

      /// <summary>
      /// Builds the wire form. Each param's default travels as its string value, alongside the raw
      /// domain values.
      /// </summary>
      internal OsmAlgoInfo Serialize()
      {
         OsmAlgoInfo algoInfo = new OsmAlgoInfo(this.AlgoName);
         algoInfo.OtherDetails = this.OtherDetails;
         algoInfo.OrderTypes.AddRange(this.OrderTypes);
         algoInfo.OrderFlags.AddRange(this.OrderFlags);
         // Params are emitted in the key order of the sorted collection.
         foreach(AlgoParam param in m_AlgoParams)
         {
            algoInfo.AddParam(new OsmAlgoInfo.Param(param.Name, param.Modifiable, 
               param.DataDomain.Units, param.DataDomain.DataType, 
               param.DataDomain.Default.StringValue, param.DataDomain.m_Values, 
               param.Enabled, param.Description, param.Others));
         }
         return algoInfo;
      }

      /// <summary>
      /// Replaces all state of this algo with the wire data. Params are rebuilt from scratch, so
      /// nothing held before survives.
      /// </summary>
      internal void Deserialize(OsmAlgoInfo algoInfo)
      {
         if(algoInfo == null)
            throw new ArgumentNullException("algoInfo");
         m_AlgoName = algoInfo.Name;
         m_OtherDetails = algoInfo.OtherDetails;
         this.SetOrderTypes(algoInfo.OrderTypes);
         this.SetOrderFlags(algoInfo.OrderFlags);
         m_AlgoParams = new AlgoParams();
         foreach(OsmAlgoInfo.Param paramInfo in algoInfo.Params)
         {
            DataDomain domain = new DataDomain(paramInfo.Units, paramInfo.DataType, 
               (object[])paramInfo.DomainValues);
            // The default is set in its text form after the domain is built, the same form
            // Serialize sends.
            domain.m_Default.StringValue = paramInfo.DefaultValue;
            m_AlgoParams.AddParam(new AlgoParam(paramInfo.Name, paramInfo.Modifiable, 
               domain, paramInfo.Enabled, paramInfo.Description, paramInfo.Others));
         }
      }

      /// <summary>
      /// Sets the default order types supported by the algo.  Either this method
      /// or <see cref="SetOrderTypes(IEnumerable&lt;OrderType&gt;)"/> must be called after
      /// construction before using the <see cref="OrderTypes"/> property.
      /// </summary>
      /// <param name="types">The collection of order types.</param>
      public void SetOrderTypes(IEnumerable<OrderType> types)
      {
         if(types == null)
            throw new ArgumentNullException("types");

         // This replaces the list rather than merging into it. Passing this algo's own OrderTypes
         // leaves the list empty, because the lazy sequence is only read after the clear.
         m_OrderTypes.Clear();
         m_OrderTypes.AddRange(types);
      }

      /// <summary>
      /// Sets the default order flags supported by the algo. Either this method
      /// or <see cref="SetOrderFlags(IEnumerable&lt;OrderFlags&gt;)"/> must be called after
      /// construction before using the <see cref="OrderFlags"/> property.
      /// </summary>
      /// <param name="flags">The collection of order flags.</param>
      public void SetOrderFlags(IEnumerable<OrderFlags> flags)
      {
         if(flags == null)
            throw new ArgumentNullException("flags");

         // The same replace-not-merge rule as SetOrderTypes applies here.
         m_OrderFlags.Clear();
         m_OrderFlags.AddRange(flags);
      }

		/// <summary>
		/// Gets the algo name.
		/// </summary>
      public string AlgoName
      {
         get { return m_AlgoName; }
      }


      /// <summary>
      /// Gets the collection of param definitions for the algo.
      /// </summary>
      public IAlgoParams Params
      {
         get { return m_AlgoParams; }
      }


      /// <summary>
      /// Gets the extended data of the algo. Whether and how this
      /// field is used if left to the discretion of the customer.
      /// </summary>
      /// <remarks>This is an optional feature.</remarks>
      public System.Xml.XmlElement[] OtherDetails 
      {
         // The array itself is returned, so changes made by the caller are seen by this algo and
         // by its clones.
         get { return m_OtherDetails; }
      }

		/// <summary>
		/// Creates a copy of the current <see cref="Algo"/>.
		/// </summary>
		/// <returns>Returns a clone of this <see cref="Algo"/>.</returns>
		public Algo Clone()
		{
         // The constructor clones the params and the calls below copy types and flags.
         // OtherDetails stays shared with this instance.
         Algo algo = new Algo(m_AlgoName, m_AlgoParams, m_OtherDetails);
         algo.SetOrderTypes(this.OrderTypes);
         algo.SetOrderFlags(this.OrderFlags);
         return algo;
		}

      /// <summary>
      /// Gets the order types supported by the algo.  This property may
      /// return the default order types or a subset as returned by the
      /// OSM for the user.
      /// </summary>
      public IEnumerable<OrderType> OrderTypes
      {
         get {
            // Yielding hides the list so callers cannot add to it. The sequence is read lazily and
            // reflects later SetOrderTypes calls.
            foreach(OrderType type in m_OrderTypes)
               yield return type;
         }
      }

      /// <summary>
      /// Gets the order flags supported by the algo.  This property may
      /// return the default order flags or a subset as returned by the
      /// OSM for the user.
      /// </summary>
      public IEnumerable<OrderFlags> OrderFlags
      {
         get {
            foreach(OrderFlags flags in m_OrderFlags)
               yield return flags;
         }
      }

      /// <summary>
      /// Validates whether the given order has the correct order
      /// type, order flags and algo params per the OSM.
      /// </summary>
      /// <param name="rootOrder">The order to validate.  The order's
      /// extended data must be a OSM Root Order.</param>
      public void ValidateRootOrder(Order rootOrder)
      {
         if(rootOrder == null)
            throw new ArgumentNullException("rootOrder");
         // An order whose extended data is not a RootOrder is rejected before any type, flag or
         // param check.
         OSM.RootOrder root = rootOrder.ExtData as RootOrder;
         if(root == null)
            throw new Exception("Order extended data is not OSM root order");
         this.ValidateData(root, rootOrder.Type, rootOrder.Flags);
      }

      /// <summary>
      /// Validates whether the given order has the correct order
      /// type, order flags and algo params per the OSM.
      /// </summary>
      /// <param name="draft">The order to validate.  The order's
      /// extended data must be a OSM Root Order.</param>
      public void ValidateRootDraft(OrderDraft draft)
      {
         if(draft == null)
            throw new ArgumentNullException("draft");
         OSM.RootOrder root = draft.ExtData as RootOrder;
         if(root == null)
            throw new Exception("Order extended data is not OSM root order");
         this.ValidateData(root, draft.Type, draft.Flags);
      }


      /// <summary>
      /// Checks run in a fixed order (type, flags, algo name, then params), so the first failure
      /// decides the message.
      /// </summary>
      internal void ValidateData(OSM.RootOrder data, OrderType orderType, 
         Data.OrderFlags orderFlags)
      {
         if(data == null)
            throw new ArgumentNullException("data");
         if(!m_OrderTypes.Contains(orderType))
            throw new Exception(string.Format("Order type {0} not supported", 
               orderType));
         // The flags value must equal one supported entry as a whole. A combination that is not
         // listed as such is rejected.
         if(!m_OrderFlags.Contains(orderFlags))
            throw new Exception(string.Format("Order flags {0} not supported", 
               orderFlags));
      
         // The name comparison ignores case, e.g. "Twap" matches "TWAP".
         if(data.AlgoName.ToUpperInvariant() != this.AlgoName.ToUpperInvariant())
            throw new Exception(string.Format("Invalid algo name \"{0}\"", 
               data.AlgoName));

         // Every defined param must be present in the order. Extra params the order carries are
         // not checked here.
         foreach(AlgoParam param in m_AlgoParams)
         {
            IAlgoParam dataParam = data.AlgoParams[param.Name];
            if(dataParam == null)
               throw new Exception(string.Format("Algo param \"{0}\" not specified", 
                  param.Name));
            // Checking the value itself is left to the param's data domain.
            param.DataDomain.ValidateParam(dataParam);
         }
      }
		

		/// <summary>
		/// A collection of algo params.
		/// </summary>
		public class AlgoParams : IAlgoParams, IEnumerable<AlgoParam>, IEnumerable
		{
         /// <summary>
         /// Keyed by param name, so enumeration follows key order and each name occurs at most
         /// once.
         /// </summary>
         internal SortedList<string, AlgoParam> m_Params = SortedListFactory<AlgoParam>.CreateSortedList();

			/// <summary>
			/// Adds a <see cref="AlgoParam"/> to the collection.
			/// </summary>
			/// <param name="name"><see cref="AlgoParam.Name"/></param>
			/// <param name="dataDomain"><see cref="AlgoParam.DataDomain"/></param>
			/// <param name="enabled"><see cref="AlgoParam.Enabled"/></param>
			public void AddParam(string name, DataDomain dataDomain, bool enabled,
            string description, XmlElement[] Others)
			{
            this.AddParam(new AlgoParam(name, dataDomain, enabled, description, Others));
			}

			/// <summary>
			/// Adds an <see cref="AlgoParam"/> to the collection.
			/// </summary>
			/// <param name="param">The algo param to add to the collection.</param>
         /// <exception cref="System.ArgumentNullException"><c>param</c> is null</exception>
			public void AddParam(AlgoParam param)
			{
				if(param == null)
					throw new ArgumentNullException("param");
				// A param with an existing name replaces the earlier one instead of throwing.
				m_Params[param.Name] = param;
			}

			/// <summary>
			/// Adds multiple algo params to the collection.
			/// </summary>
			public void AddParams(params AlgoParam[] algoParams)
			{
				// A null entry throws part way through, and the params before it stay added.
				foreach(AlgoParam param in algoParams)
				{
					this.AddParam(param);
				}
			}
			
			/// <summary>
			/// Removes all <see cref="AlgoParam"/>s from the collection.
			/// </summary>
			public void Clear()
			{
				m_Params.Clear();
			}

			/// <summary>
			/// Removes an <see cref="AlgoParam"/> from the collection.
			/// </summary>
			/// <param name="name">The name of the <see cref="AlgoParam"/> to remove.</param>
			public void Remove(string name)
			{
				// Removing an unknown name does nothing.
				m_Params.Remove(name);
			}

			/// <summary>
			/// Gets a specific <see cref="AlgoParam"/> by name.
			/// </summary>
			public AlgoParam this[string name]
			{
				// An unknown name throws rather than returning null.
				get { return m_Params[name]; }
			}


         /// <summary>
         /// Creates a OSM algo params.
         /// </summary>
         /// <returns>Returns a clone of the current collection.</returns>
			public AlgoParams Clone()
			{
				AlgoParams algoParams = new AlgoParams();
				foreach(AlgoParam param in m_Params.Values)
				{
               algoParams.AddParam(new AlgoParam(param.Name, param.Modifiable, 
                  param.DataDomain, param.Enabled, param.Description, param.Others));
				}
				return algoParams;
			}

         /// <summary>
         /// Enumerates all algo params.
         /// </summary>
         IEnumerator IEnumerable.GetEnumerator()
         {
            return m_Params.Values.GetEnumerator();
         }

         public IEnumerator<AlgoParam> GetEnumerator()
         {
            return m_Params.Values.GetEnumerator();
         }
      }
	}


	/// <summary>
	/// This class represents a list of algos supported by an OSM.
	/// </summary>
   public class AlgoList : IAlgoList
	{
      /// <summary>
      /// Keyed by algo name, so enumeration follows key order.
      /// </summary>
      internal SortedList<string, Algo> m_List = 
         SortedListFactory<Algo>.CreateSortedList();

		/// <summary>
		/// Initializes a new <see cref="AlgoList"/> with no algos.
		/// </summary>
      public AlgoList()
		{
		}

		/// <summary>
		/// Adds an algo to the list.
		/// </summary>
		/// <param name="algo">The algo to add.</param>
		public void AddAlgo(Algo algo)
		{
         if(algo == null)
            throw new ArgumentNullException("algo");
			
         // An algo with a name already in the list replaces the earlier one.
         m_List[algo.AlgoName] = algo;
		}

		/// <summary>
		/// Removes all algos from the list.
		/// </summary>
		public void Clear()
		{
			m_List.Clear();
		}

		/// <summary>
		/// Removes an algo from the list.
		/// </summary>
		/// <param name="algoName">The name of the algo to remove.</param>
		public void Remove(string algoName)
		{
			m_List.Remove(algoName);
		}

		/// <summary>
		/// Gets an algo by name.
		/// </summary>
      /// <remarks>The name may be null or empty in which case
      /// <c>null</c> is returned.</remarks>
		/// <param name="algoName">The algo name.</param>
		/// <returns>Returns an algo by name or null if no such algo exists.</returns>
      public IAlgo this[string algoName]
      {
         get {
            Algo algo;
            // The null/empty check must come first because SortedList.TryGetValue throws on a null
            // key.
            if(string.IsNullOrEmpty(algoName) || !m_List.TryGetValue(algoName, out algo))
               return null;
            return algo;
         }
      }

		/// <summary>
		/// Returns a copy of the list.
		/// </summary>
		/// <returns>Returns a new algo list.</returns>
      public AlgoList Clone()
		{
         AlgoList algoList = new AlgoList();
         foreach(Algo algo in m_List.Values)
			{
				// Each algo is cloned, so the copy can be changed without affecting this list.
				algoList.AddAlgo(algo.Clone());
			}
			return algoList;
		}

      internal OsmAlgoInfoList Serialize()
      {
         OsmAlgoInfoList osmAlgoList = new OsmAlgoInfoList();
         foreach(Algo algo in m_List.Values)
         {
            osmAlgoList.AddAlgo(algo.Serialize());
         }
         return osmAlgoList;
      }

      internal void Deserialize(OsmAlgoInfoList algoList)
      {
         if(algoList == null)
            throw new ArgumentNullException("algoList");
         // A fresh list drops every algo held before. Algos are added in wire order, and a
         // repeated name keeps the last one.
         m_List = SortedListFactory<Algo>.CreateSortedList();
         foreach(OsmAlgoInfo osmAlgo in algoList.List)
         {
            Algo algo = new Algo();
            algo.Deserialize(osmAlgo);
            this.AddAlgo(algo);
         }
      }

      /// <summary>
      /// Validates whether the given order has the correct order
      /// type, order flags and algo params per the OSM.
      /// </summary>
      /// <param name="rootOrder">The order to validate.  The order's
      /// extended data must be a OSM Root Order.</param>
      public void ValidateRootOrder(Order rootOrder)
      {
         if(rootOrder == null)
            throw new ArgumentNullException("rootOrder");
         OSM.RootOrder root = rootOrder.ExtData as RootOrder;
         if(root == null)
            throw new Exception("Order extended data is not OSM root order");
         // The algo found by name then runs its own type, flag, name and param checks.
         IAlgo algo = this[root.AlgoName];
         if(algo == null)
            throw new Exception(string.Format("Invalid algo name \"{0}\"", 
               root.AlgoName));
         algo.ValidateRootOrder(rootOrder);
      }

      /// <summary>
      /// Validates whether the given order has the correct order
      /// type, order flags and algo params per the OSM.
      /// </summary>
      /// <param name="draft">The order to validate.  The order's
      /// extended data must be a OSM Root Order.</param>
      public void ValidateRootDraft(OrderDraft draft)
      {
         if(draft == null)
            throw new ArgumentNullException("draft");
         OSM.RootOrder root = draft.ExtData as RootOrder;
         if(root == null)
            throw new Exception("Order extended data is not OSM root order");
         IAlgo algo = this[root.AlgoName];
         if(algo == null)
            throw new Exception(string.Format("Invalid algo name \"{0}\"", 
               root.AlgoName));
         algo.ValidateRootDraft(draft);
      }

      /// <summary>
      /// Enumerates all the algos.
      /// </summary>
      public IEnumerable<IAlgo> Items
      {
         get { 
            // This is read lazily. An enumeration already running keeps reading the list it
            // started on, even if Deserialize swaps in a new one.
            foreach(Algo algo in m_List.Values)
               yield return algo;
         }
      }
	}

}
