using System;
using System.Collections.Generic;

namespace TORLAFEN.API.Strategies
{
	/// <summary>Class representing a strategy which belongs to a list of parameters within a strategy. F.e. the parameter ReplaceStrategy of the CancelReplaceStrategy contains a action strategy. (such as placing a limit order)</summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class ServerStrategyParam : MarshalByRefObject
	{
		private object _value;
		internal ServerStrategyParam(TORLAFEN.Data.ServerStrategyParam data)
			: this(data.Type, data.Name, data.UnformatValue())
		{
			if (data.Children != null)
				Children = new ServerStrategyParamList(data.Children, this);
		}
		private readonly ReadOnlyState _readOnly = new ReadOnlyState();
		internal ServerStrategyParam(TORLAFEN.Data.ServerStrategyParamType type, string name, object value)
		{
			Strings.CheckStringArgNotEmpty(name, "name");

			Name = name;
			Type = type;
			Value = value;
		}
		/// <summary>Name of the parameter in the strategy.</summary>
		public string Name { get; internal set; }
		/// <summary>Type of the parameter in the strategy.</summary>
		/// <remarks>Use to assign the correct value to the 'Value' property (<see cref="TORLAFEN.Data.ServerStrategyParamType">see list of types</see>).</remarks>
		public TORLAFEN.Data.ServerStrategyParamType Type { get; private set; }
		/// <summary>FullName of the parameter (with dot-separated names of all parameter locations).</summary>
		public string FullName
		{
			get
			{
				var sb = new System.Text.StringBuilder(Name);
				// Parent names are prepended one level at a time; for A > B > C this yields
				// "A.B.C".
				for (var p = Parent; p != null; p = p.Parent)
					sb.Insert(0, p.Name + ".");
				return sb.ToString();
			}
		}
		/// <summary>The parent strategy parameter.</summary>
		public ServerStrategyParam Parent { get; internal set; }
		/// <summary>List of child parameters.</summary>
		public ServerStrategyParamList Children { get; internal set; }
		/// <summary>Transfers list of child parameters into ReadOnly mode which can be set back to true/false.</summary>
		/// <remarks>Use it only if you want to set the list to ReadOnly mode without setting that for all children parameters. (f.e. with the ValueParam-method getting a sub-parameter of the strategy).</remarks>
		/// <value>Value of true if list of child parameters is read only, otherwise false.</value>
		/// <exception caption="Read Only Exception" cref="ReadOnlyException">Accessing modifier methods when the property is True.</exception>
		public bool ReadOnly
		{
			get
			{
				return _readOnly.Value;
			}
			// Read-only mode is pushed down through Children, so one call locks or unlocks the
			// whole subtree.
			internal set
			{
				_readOnly.Value = value;
				if (Children != null)
					Children.ReadOnly = value;
			}
		}
		/// <summary>Value of the parameter which must have a type of 'ServerStrategyParamType'.</summary>
		public object Value
		{
			get { return _value; }
			set
			{
				// The read-only check runs before the type check, so a locked parameter throws
				// ReadOnlyException even for a value of the wrong type.
				_readOnly.Check();
				// Null is accepted for every type; any other value must match the runtime type
				// exactly, so an int is rejected for a Long parameter.
				if (value != null)
					CheckValueType(value.GetType());
				_value = value;
			}
		}
		internal TORLAFEN.Data.ServerStrategyParam Serialize()
		{
			var result = new TORLAFEN.Data.ServerStrategyParam
			{
				Name = Name,
				Type = Type,
				Value = TORLAFEN.Data.ServerStrategyParam.FormatValue(Type, Value),
			};

			// Children are written by a static recursive helper into the same data object, giving
			// a depth-first copy of the whole tree.
			Serialize(result, Children);

			return result;
		}
		private static void Serialize(TORLAFEN.Data.ServerStrategyParam param, ServerStrategyParamList children)
		{
			if (children == null)
				return;

			// The child list is created only when there are children to add, so a leaf keeps a
			// null Children list.
			if (param.Children == null)
				param.Children = new List<TORLAFEN.Data.ServerStrategyParam>();

			foreach (var p in children)
			{
				var data = new TORLAFEN.Data.ServerStrategyParam
				{
					Name = p.Name,
					Type = p.Type,
					Value = TORLAFEN.Data.ServerStrategyParam.FormatValue(p.Type, p.Value),
				};
				param.Children.Add(data);
				Serialize(data, p.Children);
			}
		}
		/// <summary>Creates and returns an instance of ServerStrategyParam class.</summary>
		/// <param name="type">The data type of the parameter. Use to assign the correct value type to 'value'.</param>
		/// <param name="name">The name of the parameter within the strategy.</param>
		/// <param name="value">The value of the parameter.</param>
		/// <remarks>To set the type of the parameter you can also use factory methods for concrete types to create the param (f.e. instead of calling 'ServerStrategyParam.Create(ServerStrategyParamType.Int, "Int_param", 1)' shorter version can be called 'ServerStrategyParam.Create("Int_param", 1)').</remarks>
		public static ServerStrategyParam Create(TORLAFEN.Data.ServerStrategyParamType type, string name, object value)
		{
			return new ServerStrategyParam(type, name, value);
		}
		/// <summary>Create method for a parameter of integer type.</summary>
		/// <param name="name">Name of the parameter in the strategy.</param>
		/// <param name="value">Value of the parameter.</param>
		public static ServerStrategyParam Create(string name, int value)
		{
			return Create(TORLAFEN.Data.ServerStrategyParamType.Int, name, value);
		}
		/// <summary>Create method for a parameter of long type.</summary>
		/// <param name="name">Name of the parameter in the strategy.</param>
		/// <param name="value">Value of the parameter.</param>
		public static ServerStrategyParam Create(string name, long value)
		{
			return Create(TORLAFEN.Data.ServerStrategyParamType.Long, name, value);
		}
		/// <summary>Create method for a parameter of double type.</summary>
		/// <param name="name">Name of the parameter in the strategy.</param>
		/// <param name="value">Value of the parameter.</param>
		public static ServerStrategyParam Create(string name, double value)
		{
			return Create(TORLAFEN.Data.ServerStrategyParamType.Double, name, value);
		}
		/// <summary>Create method for a parameter of bool type.</summary>
		/// <param name="name">Name of the parameter in the strategy.</param>
		/// <param name="value">Value of the parameter.</param>
		public static ServerStrategyParam Create(string name, bool value)
		{
			return Create(TORLAFEN.Data.ServerStrategyParamType.Bool, name, value);
		}
		/// <summary>Create method for a parameter of string type.</summary>
		/// <param name="name">Name of the parameter in the strategy.</param>
		/// <param name="value">Value of the parameter.</param>
		public static ServerStrategyParam Create(string name, string value)
		{
			return Create(TORLAFEN.Data.ServerStrategyParamType.String, name, value);
		}
		/// <summary>Create method for a parameter of DateTime type.</summary>
		/// <param name="name">Name of the parameter in the strategy.</param>
		/// <param name="value">Value of the parameter.</param>
		public static ServerStrategyParam Create(string name, DateTime value)
		{
			return Create(TORLAFEN.Data.ServerStrategyParamType.DateTime, name, value);
		}
		/// <summary>This method clones list of parameters.</summary>
		/// <param name="keepReadOnly">Whether to keep the list ReadOnly</param>
		public ServerStrategyParam Clone(bool keepReadOnly)
		{
			// Only name, type and value are copied; Children and Parent are not carried into the
			// clone.
			var c = new ServerStrategyParam(Type, Name, Value);
			// Without keepReadOnly the clone is always writable, whatever the source's mode.
			if (keepReadOnly)
				c.ReadOnly = ReadOnly;
			return c;
		}
		/// <summary>Returns a string containing parameter full name and parameter value</summary>
		/// <returns>String containing parameter full name plus its value.</returns>
		public override string ToString()
		{
			return FullName + "=" + (Value != null ? Value.ToString() : "NULL");
		}
		/// <summary>Checks whether the type of the 'value' matches <see cref="TORLAFEN.API.Strategies.ServerStrategyParam.Type">ServerStrategyParam.Type</see>.</summary>
		/// <param name="valueType">The value type given.</param>
		/// <exception cref="System.ArgumentException">Thrown if the types dont match.</exception>
		private void CheckValueType(Type valueType)
		{
			if (TORLAFEN.Data.ServerStrategyParam.GetValueType(Type) != valueType)
				throw new ArgumentException("Invalid value type.");
		}
		/// <summary>Default proprocessing for strategy names.</summary>
		/// <param name="name">Strategy name to normalize.</param>
		/// <returns>Normalized strategy name.</returns>
		/// <remarks>Strategy names are not case sensitive, so normalized version always uses invariant uppercase.</remarks>
		internal static string NormalizeName(string name)
		{
			// Invariant culture is not likely to change but the Turkish i problem might get this identifiers wrong.
			return name.ToUpperInvariant();
		}
	} // ServerStrategyParam

	/// <summary>Provides a container for client-server strategy parameters.</summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class ServerStrategyParamList : ServerStrategyChild, IEnumerable<ServerStrategyParam>
	{
		/// <summary>Creates and returns an enumerator of ServerStrategyParam class instances contained in the list.</summary>
		public IEnumerator<ServerStrategyParam> GetEnumerator()
		{
			return _list.Values.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
		internal ServerStrategyParamList(TORLAFEN.Data.ServerStrategyParams data, ServerStrategyParam parent)
			: this(data.List, parent)
		{
			ID = data.ID;
		}
		private readonly Dictionary<string, ServerStrategyParam> _list = new Dictionary<string, ServerStrategyParam>();
		private readonly ReadOnlyState _readOnly = new ReadOnlyState();

		internal ServerStrategyParamList(IEnumerable<TORLAFEN.Data.ServerStrategyParam> data, ServerStrategyParam parent)
		{
			foreach (var p in data.NotNull())
				SetParam(new ServerStrategyParam(p), parent);
		}
		/// <summary>Creates and returns an instance of ServerStrategyParamList class.</summary>
		/// <param name="paramList">Array of strategy parameters.</param>
		public ServerStrategyParamList(params ServerStrategyParam[] paramList)
		{
			foreach (var paramEntry in paramList)
				SetParam(paramEntry, null);
		}
		/// <summary>ReadOnly property sets the list into ReadOnly mode which means user can only REad the list but cannot write (change) it.</summary>
		/// <value>
		/// True = List is in ReadOnly mode.
		/// <para>False - List is writable.</para>
		/// </value>
		/// <exception cref="TORLAFEN.API.ReadOnlyException">is thrown when a ReadOnly list is changed.</exception>
		public bool ReadOnly
		{
			get
			{
				return _readOnly.Value;
			}

			internal set
			{
				_readOnly.Value = value;
				foreach (var p in _list.Values)
					p.ReadOnly = value;
			}
		}
		/// <summary>Gets the strategy parameter with specified name.</summary>
		/// <param name="paramName">Name of the strategy parameter to get (not case-sensitive).</param>
		/// <value>Null if the list does not contain parameter with a given name.</value>
		/// <exception cref="System.ArgumentException">Thrown if 'paramName' is either 'null' or empty.</exception>
		public ServerStrategyParam this[string paramName]
		{
			get
			{
				ServerStrategyParam result;
				// Names are upper-cased before lookup, so "Limit" and "LIMIT" find the same entry.
				return _list.TryGetValue(ServerStrategyParam.NormalizeName(paramName), out result) ? result : null;
			}
		}
		/// <summary>Number of parameters in the list.</summary>
		public int Count { get { return _list.Count; } }
		internal TORLAFEN.Data.ServerStrategyParams Serialize()
		{
			var result = new TORLAFEN.Data.ServerStrategyParams
			{
				ID = ID,
				StrategyID = Parent.ID,
				StrategyType = Parent.Type,
				List = new List<TORLAFEN.Data.ServerStrategyParam>(),
			};
			foreach (var e in _list.Values)
				result.List.Add(e.Serialize());
			return result;
		}
		/// <summary>Set a strategy parameter given its name and its value.</summary>
		/// <param name="param">The strategy parameter to be set (not case-sensitive).</param>
		/// <param name="parent">Parent parameter.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if 'param' is null.</exception>
		/// <exception cref="TORLAFEN.API.ReadOnlyException">Accessing modifier methods when the property is True.</exception>
		public void SetParam(ServerStrategyParam param, ServerStrategyParam parent)
		{
			if (param == null)
				throw new ArgumentNullException("param");
			_readOnly.Check();

			param.Parent = parent;
			// A parameter whose name matches an existing one case-insensitively replaces it rather
			// than being added twice.
			_list[ServerStrategyParam.NormalizeName(param.Name)] = param;
		}
		/// <summary>Gets the strategy parameter with specified full name – handles nested parameters.</summary>
		/// <param name="fullName">Full name of the strategy parameter to get (parameter names separated by a dot).</param>
		/// <returns>Returns the parameter or 'null' if it does not exist.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown if 'fullName' is either 'null' or empty.</exception>
		public ServerStrategyParam ValueParam(string fullName)
		{
			if (string.IsNullOrEmpty(fullName))
				throw new ArgumentNullException("fullName");

			var l = this;
			ServerStrategyParam param = null;
			var names = fullName.Split('.');
			foreach (var name in names)
			{
				// A dotted path that continues past a leaf (whose Children is null) yields null
				// instead of throwing.
				if (l == null)
					return null;
				param = l[name];
				if (param == null)
					return null;
				l = param.Children;
			}
			return param;
		}
		/// <summary>Remove a strategy parameter from the collection.</summary>
		/// <param name="paramName">Name of the strategy parameter to be deleted (not case-sensitive). If the parameter with a given name does not exist the method has no effect.</param>
		/// <remarks>Does modify the list.</remarks>
		/// <exception cref="TORLAFEN.API.ReadOnlyException">Accessing modifier methods when the property is True.</exception>
		public void RemoveParam(string paramName)
		{
			_readOnly.Check();
			_list.Remove(ServerStrategyParam.NormalizeName(paramName));
		}
		/// <summary>Clears the list of strategy parameters.</summary>
		/// <exception cref="TORLAFEN.API.ReadOnlyException">Accessing modifier methods when the property is True.</exception>
		public void Clear()
		{
			_readOnly.Check();
			_list.Clear();
		}
		/// <summary>Returns a string containing number of parameters in the list</summary>
		/// <returns>String containing number of parameters in the list.</returns>
		public override string ToString()
		{
			return string.Format("Count = {0}", Count);
		}
	} // ServerStrategyParamList

	/// <summary>Provides access to a list of all client-server strategies.</summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public sealed class ServerStrategyManager
	{
		private readonly Core _core;
		private int _maxStrategyID;
		private readonly CreatingDictionary<int, List<TORLAFEN.Data.ServerStrategyLink>> _pendingLinks = new CreatingDictionary<int, List<TORLAFEN.Data.ServerStrategyLink>>(x => new List<TORLAFEN.Data.ServerStrategyLink>());

		internal ServerStrategyManager(Core core)
		{
			_core = core;
			Strategies = new ServerStrategyList();
			InfoStrategies = new TORLAFEN.API.Strategies.Info.ServerStrategyList(null);
		}
		/// <summary>Get a list of all client-server strategies.</summary>
		public ServerStrategyList Strategies { get; private set; }
		/// <summary>Get a list of all global information of known strategies available in the system.</summary>
		/// <value>Description of all supported strategy types.</value>
		public Info.ServerStrategyList InfoStrategies { get; private set; }
		/// <summary>Real time API does as soon as possible send Strategy Action message to the server.</summary>
		/// <param name="strategyType">Type of the strategy</param>
		/// <param name="strategyParams"><see cref="TORLAFEN.API.Strategies.ServerStrategyParamList">List</see> of parameters for the strategy</param>
		/// <param name="rootOrder">Optional <see cref="TORLAFEN.API.OrderDraft">requested order</see>. If provided it must contain all necessary information like symbol, volume, etc.</param>
		/// <returns>Validated (and possibly modified by server) client-server strategy</returns>
		/// <exception cref="System.ArgumentException">Description of all known types of strategies (including some information about parameters) can be obtained by <see cref="TORLAFEN.API.Strategies.ServerStrategyList">ServerStrategyList</see> class.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown if 'strategyParams' is null if the server does provide any 'rootOrder'.</exception>
		public ServerStrategy StartStrategy(string strategyType, ServerStrategyParamList strategyParams, OrderDraft rootOrder)
		{
			if (strategyParams == null)
				throw new ArgumentNullException("strategyParams");

			// Validation runs before any order is created or ID is taken, so a bad type or
			// parameter list throws without side effects.
			var typeInfo = ValidateStrategy(strategyType, strategyParams);

			int localID;
			Order rootOrderEx = null;
			if (rootOrder != null)
			{
				_core.Client.CheckInvalidOrderParts(rootOrder);
				rootOrderEx = _core.Client.CreateOrder(rootOrder, false);
				// With a root order, the strategy shares that order's local ID, so the server's
				// confirmation can match both through one number.
				localID = rootOrderEx.ID;
			}
			else
				localID = _core.GetNextLocalOrderID();

			var strategyEx = new ServerStrategy(localID, typeInfo.Type, strategyParams)
			{
				State = default(TORLAFEN.Data.ServerStrategyState),
			};

			var request = new TORLAFEN.Protocol.ServerStrategyMessage.StrategyRequest
			{
				Action = TORLAFEN.Protocol.ServerStrategyRequestAction.New,
				Strategy = strategyEx.Serialize(),
				Params = strategyParams.Serialize(),
				RootOrder = rootOrderEx != null ? _core.Client.GetCreateRequest(rootOrderEx, rootOrder) : null,
			};

			// The request is written before the strategy is added to Strategies; if Write throws,
			// the list stays unchanged.
			SendRequest(request);

			Strategies.Add(strategyEx);

			return strategyEx;
		}
		private TORLAFEN.API.Strategies.Info.ServerStrategy ValidateStrategy(string strategyType, ServerStrategyParamList strategyParams)
		{
			var info = InfoStrategies[strategyType];
			if (info == null)
				throw new ArgumentException(string.Format("Invalid strategy type '{0}'", strategyType));
			info.ValidateParamList(strategyParams);
			return info;
		}
		private void SendRequest(TORLAFEN.Protocol.ServerStrategyMessage.StrategyRequest request)
		{
			_core.Write(new TORLAFEN.Protocol.ClientRequest
			{
				Strategy = request,
			});
		}
		/// <summary>Sends Stop Strategy Action request to the server.</summary>
		/// <param name="strategy"><see cref="TORLAFEN.API.Strategies.ServerStrategy">ServerStrategy</see> to be stopped.</param>
		/// <returns>
		/// Returns true if the request has been successfully sent to the server and is going to be processed.
		///	<para>It returns false if the parameter 'strategy' is not found in the 'Strategies' list or if the strategy is not currently running. Use 'IsRunning' property to determine whether the strategy is running or not.</para>
		/// </returns>
		/// <exception cref="System.ArgumentNullException">Thrown if 'strategy' is null.</exception>
		public bool StopStrategy(ServerStrategy strategy)
		{
			if (strategy == null)
				throw new ArgumentNullException("strategy");

			if (!Strategies.ContainsKey(strategy.ID))
				return false;
			// Strategies that have not yet reached R100_Starting (such as one just created with
			// the default state) cannot be stopped; the caller gets false and no request is sent.
			if (strategy.State < TORLAFEN.Data.ServerStrategyState.R100_Starting)
				return false;

			// A strategy already stopping or stopped counts as success without sending anything,
			// so repeated calls stay harmless.
			var finished = strategy.State == TORLAFEN.Data.ServerStrategyState.D400_Stopped || strategy.State == TORLAFEN.Data.ServerStrategyState.U300_Stopping;
			// True here means the strategy is already stopping or stopped, not that a request was
			// just sent.
			if (finished)
				return true;

			// The state is set to stopping before the request goes out, so a second call returns
			// true at once instead of sending another stop request.
			strategy.State = TORLAFEN.Data.ServerStrategyState.U300_Stopping;

			var request = new TORLAFEN.Protocol.ServerStrategyMessage.StrategyRequest
			{
				Action = TORLAFEN.Protocol.ServerStrategyRequestAction.Stop,
				Strategy = strategy.Serialize(),
			};
			SendRequest(request);
			return true;
		} // StopStrategy

		#region DumpInfo
		[System.Diagnostics.Conditional("DEBUG")]
		private static void DumpStrategyInfoList(IEnumerable<TORLAFEN.Data.ServerStrategyInfo> list)
		{
			foreach (var info in list.NotNull())
				DumpStrategyInfo(info);
		}
		[System.Diagnostics.Conditional("DEBUG")]
		private static void DumpStrategyInfo(TORLAFEN.Data.ServerStrategyInfo info)
		{
		}
		[System.Diagnostics.Conditional("DEBUG")]
		private static void DumpStrategyInfoParams(int indent, IEnumerable<TORLAFEN.Data.ServerStrategyParamInfo> list)
		{
			list.ForEachOrNull(info =>
			{
#           pragma warning disable 168
				var tabs = new string('\t', indent);
#           pragma warning restore 168
			});
		}
		[System.Diagnostics.Conditional("DEBUG")]
		private static void DumpInfoStrategies(TORLAFEN.API.Strategies.Info.ServerStrategyList list)
		{
			foreach (var s in list)
				foreach (var p in s.Params.ValueParams)
				{
				}
		}
		#endregion
		internal void LoadData(TORLAFEN.Protocol.APIData data)
		{
			// The info list is replaced rather than cleared, so references held to the old one
			// keep their old contents.
			InfoStrategies = new TORLAFEN.API.Strategies.Info.ServerStrategyList(data.ServerStrategyInfoList);

			Strategies.Clear();
			var paramsCache = new Dictionary<int, TORLAFEN.Data.ServerStrategyParams>();
			// When several parameter sets share a StrategyID, the last one wins.
			data.ServerStrategyParamsList.ForEachOrNull(p => paramsCache[p.StrategyID] = p);
			data.ServerStrategies.ForEachOrNull(item =>
			{
				// Strategies that arrive without a parameter entry are skipped entirely and also
				// do not raise _maxStrategyID.
				if (paramsCache.ContainsKey(item.ID))
				{
					var param = new ServerStrategyParamList(paramsCache[item.ID], null);
					var strategy = new ServerStrategy(item.ID, item.Type, param){ State = item.State, };
					Strategies.Add(strategy);

					_maxStrategyID = Math.Max(_maxStrategyID, strategy.ID);
				}
			});
			// Links are processed after all strategies are loaded so each link can find its
			// strategy.
			data.ServerStrategyLinks.ForEachOrNull(ProcessStrategyLink);
		}
		internal void ProcessStrategyLink(TORLAFEN.Data.ServerStrategyLink link)
		{
			if (link == null || link.Invisible) return;
			var order = _core.Orders[link.OrderID];
			if (order == null)
			{
				_core.Client.LogApp("Order# {0} not found for link {1}", link.OrderID, link.DumpFields());
				return;
			}
			var strategy = Strategies[link.StrategyID];
			if (strategy == null)
			{
				_core.Client.LogApp("ServerStrategy# {0} not found for link {1}", link.StrategyID, link.DumpFields());
				// Links for an ID above the highest one seen so far are kept, on the expectation
				// that the strategy is still to be confirmed; links for a lower, unknown ID are
				// dropped after logging.
				if (link.StrategyID > _maxStrategyID)
				{
					_core.Client.LogApp("Link added to pending {0}", link.DumpFields());
					_pendingLinks[link.StrategyID].Add(link);
				}
				return;
			}
			order.ServerStrategy = strategy;
			// A root link replaces RootOrder; any other link is merged into the strategy's order
			// list.
			if (link.RootOrder) strategy.RootOrder = order; else strategy.Orders.Update(order);
			RaiseOnServerStrategyChanged(strategy);
		}
		internal void ProcessStrategyResponse(TORLAFEN.Protocol.ServerStrategyMessage.StrategyResponse response)
		{
			if (response == null) return;
			switch (response.Action)
			{
				case TORLAFEN.Protocol.ServerStrategyResponseAction.Confirmed:
					ProcessStrategyConfirmed(response);
					break;
				case TORLAFEN.Protocol.ServerStrategyResponseAction.StateChanged:
					ProcessStrategyStateChanged(response);
					break;
			}
		}
		private void ProcessStrategyConfirmed(TORLAFEN.Protocol.ServerStrategyMessage.StrategyResponse response)
		{
			// UpdateID re-keys a strategy started here from its local ID to the server ID; null
			// means no strategy with that local ID was found.
			var strategy = Strategies.UpdateID(response.LocalID, response.Strategy.ID);
			if (strategy == null)
			{
				// A negative local ID with no match is only logged and no strategy is created.
				// Zero or positive IDs fall through and a new strategy is built from the response,
				// despite the zero-ID log message.
				if (response.LocalID < 0)
				{
					_core.Client.LogApp("ServerStrategy not found for local# {0}", response.LocalID);
					return;
				}
				if (response.LocalID == 0)
					_core.Client.LogApp("Ignoring ServerStrategy - no local id {0}", response.Strategy.ToString());

				var param = new ServerStrategyParamList(response.Params, null);
				strategy = new ServerStrategy(response.Strategy.ID, response.Strategy.Type, param);
				Strategies.Add(strategy);
			}
			else
				strategy.SetParams(new ServerStrategyParamList(response.Params, null));
			strategy.State = response.Strategy.State;

			// Keeping the highest ID lets ProcessStrategyLink tell strategies still to come from
			// ones that will never arrive.
			_maxStrategyID = Math.Max(_maxStrategyID, strategy.ID);

			try
			{
				RaiseOnServerStrategyConfirmed(strategy, response.LocalID);
			}
			finally
			{
				// Pending links are replayed in a finally block so they are attached even when a
				// confirmed-event handler throws. The entry is removed before replay, so a link
				// that still finds no strategy is not looped on.
				if (_pendingLinks.ContainsKey(strategy.ID))
				{
					_core.Client.LogApp("Pending links found for {0} - processing", strategy.DumpFields());
					var links = _pendingLinks[strategy.ID];
					_pendingLinks.Remove(strategy.ID);
					foreach (var l in links) ProcessStrategyLink(l);
				}
			}
		}
		private void ProcessStrategyStateChanged(TORLAFEN.Protocol.ServerStrategyMessage.StrategyResponse response)
		{
			var strategy = Strategies[response.Strategy.ID];
			if (strategy == null)
			{
				_core.Client.LogApp("ServerStrategy# {0} not found.", response.Strategy.ID);
				return;
			}
			strategy.State = response.Strategy.State;
			// Only R200_Started and D400_Stopped raise an event; other state changes only update
			// State quietly.
			if (strategy.State == TORLAFEN.Data.ServerStrategyState.R200_Started)
				RaiseOnServerStrategyStarted(strategy);
			else if (strategy.State == TORLAFEN.Data.ServerStrategyState.D400_Stopped)
			{
				RaiseOnServerStrategyStopped(strategy, response.StopReason);
			}
		}
		/// <summary>Custom event raised when strategy has been successfully started.</summary>
		/// <param name="strategy">Informations about this <see cref="TORLAFEN.API.Strategies.ServerStrategy">strategy</see> are contained in the <see cref="TORLAFEN.API.Strategies.ServerStrategyList">list</see> of all Strategies.</param>
		public event OnServerStrategyStartedEvent OnServerStrategyStarted;
		private void RaiseOnServerStrategyStarted(ServerStrategy strategy)
		{
			if (OnServerStrategyStarted != null) OnServerStrategyStarted(strategy);
		}
		/// <summary>Custom event raised when strategy has stopped.</summary>
		/// <param name="strategy">Informations about this <see cref="TORLAFEN.API.Strategies.ServerStrategy">strategy</see> are contained in the <see cref="TORLAFEN.API.Strategies.ServerStrategyList">list</see> of all Strategies.</param>
		/// <param name="reason">Reason for stopping the strategy. Contains more info if the state is Error (TORLAFEN.Data.ServerStrategyState.X500_Error = 500).</param>
		public event OnServerStrategyStoppedEvent OnServerStrategyStopped;
		private void RaiseOnServerStrategyStopped(ServerStrategy strategy, TORLAFEN.Data.ServerStrategyStopReason reason)
		{
			if (OnServerStrategyStopped != null) OnServerStrategyStopped(strategy, reason);
		}
		/// <summary>Custom event raised when strategy was confirmed by the server.</summary>
		/// <param name="strategy">Informations about this <see cref="TORLAFEN.API.Strategies.ServerStrategy">strategy</see> are contained in the <see cref="TORLAFEN.API.Strategies.ServerStrategyList">list</see> of all Strategies.</param>
		/// <param name="localID">If called from 'StartStrategy' the localID is used to find out the ServerStrategy object. Otherwise it is set to 0.</param>
		public event OnServerStrategyConfirmedEvent OnServerStrategyConfirmed;
		private void RaiseOnServerStrategyConfirmed(ServerStrategy strategy, int localID)
		{
			if (OnServerStrategyConfirmed != null) OnServerStrategyConfirmed(strategy, localID);
		}
		/// <summary>Custom event raised when strategy has been modified by the server (typically child orders or other information).</summary>
		/// <param name="strategy">Informations about this <see cref="TORLAFEN.API.Strategies.ServerStrategy">strategy</see> are contained in the <see cref="TORLAFEN.API.Strategies.ServerStrategyList">list</see> of all Strategies.</param>
		public event OnServerStrategyChangedEvent OnServerStrategyChanged;
		private void RaiseOnServerStrategyChanged(ServerStrategy strategy)
		{
			if (OnServerStrategyChanged != null) OnServerStrategyChanged(strategy);
		}
	} // ServerStrategyManager
}
