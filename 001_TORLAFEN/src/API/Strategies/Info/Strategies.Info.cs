using System;
using System.Collections.Generic;

namespace TORLAFEN.API.Strategies.Info
{
	/// <summary>Class representing a strategy which belongs to a list of parameters within a strategy. F.e. the parameter ReplaceStrategy of the CancelReplaceStrategy contains a action strategy. (such as placing a limit order)</summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class ServerStrategyParam : MarshalByRefObject
	{
		internal ServerStrategyParam(TORLAFEN.Data.ServerStrategyParamInfo data)
		{
			Name = data.Name;
			Type = data.Type;
			Description = data.Description;
			Category = data.Category;
			DefaultValue = TORLAFEN.Data.ServerStrategyParam.UnformatValue(data.Type, data.DefaultValue);
			Optional = data.Optional;
			// Domain values are converted with the parameter's own type so they compare against
			// Value directly.
			if (data.DomainValues != null)
			{
				var list = new List<object>(data.DomainValues.Count);
				data.DomainValues.ForEachOrNull(val => list.Add(TORLAFEN.Data.ServerStrategyParam.UnformatValue(data.Type, val)));
				DomainValues = list;
			}
			if (data.Children != null)
				Children = new ServerStrategyParamList(data.Children, this);
		}
		/// <summary>
		/// Returns a string containing the parameter informations.
		/// </summary>
		/// <returns>String containing: name, optional/mandatory flag, type, default value and domain values if any.</returns>
		public override string ToString()
		{
			var domainValues = "{ ";
			if (DomainValues != null)
			{
				foreach (var v in DomainValues)
					domainValues += "'" + v + "' ";
			}
			domainValues += "}";
			// A trailing "?" after the name marks an optional parameter, e.g. "Price? : Double =
			// NULL, { }".
			return string.Format("{0}{1} : {2} = {3}, {4}", Name ?? "NULL", Optional ? "?" : "", Type,
				DefaultValue != null ? DefaultValue.ToString() : "NULL", domainValues);
		}
		/// <summary>Name of the parameter in the strategy.</summary>
		public string Name { get; private set; }
		/// <summary>Type of the parameter in the strategy such as TORLAFEN.Data.ServerStrategyParamType.Bool etc.</summary>
		/// <remarks>Use to assign the correct value to the 'Value' property (<see cref="TORLAFEN.Data.ServerStrategyParamType">see list of types</see>).</remarks>
		public TORLAFEN.Data.ServerStrategyParamType Type { get; private set; }
		/// <summary>Description of the parameter in the strategy.</summary>
		public string Description { get; private set; }
		/// <summary>Category of the parameter in the strategy.</summary>
		public string Category { get; private set; }
		/// <summary>Whether the parameter is optional or mandatory?</summary>
		public bool Optional { get; private set; }
		/// <summary>Default value of the parameter. The type depends on the the 'Type' field.</summary>
		public object DefaultValue { get; private set; }
		/// <summary>List of domain values of the parameter</summary>
		public IEnumerable<object> DomainValues { get; private set; }
		/// <summary>The parent strategy parameter.</summary>
		public ServerStrategyParam Parent { get; internal set; }
		/// <summary>List of child parameters.</summary>
		public ServerStrategyParamList Children { get; private set; }
		/// <summary>FullName of the parameter (with dot-separated names of all parameter locations).</summary>
		public string FullName
		{
			get
			{
				var sb = new System.Text.StringBuilder(Name);
				for (var p = Parent; p != null; p = p.Parent)
					sb.Insert(0, p.Name + ".");
				return sb.ToString();
			}
		}
		/// <summary>Constructs a server strategy parameter from a provided information parameter. It recurrently creates children strategy parameters. It is intended to create a strategy parameter which is then set in StartStrategy method.</summary>
		/// <returns>Returns an instance of TORLAFEN::API::Strategies::ServerStrategyParam.</returns>
		public TORLAFEN.API.Strategies.ServerStrategyParam CreateParam()
		{
			var result = new TORLAFEN.API.Strategies.ServerStrategyParam(Type, Name, DefaultValue);
			CreateChildParams(result, Children);
			return result;
		}
		internal static void CreateChildParams(TORLAFEN.API.Strategies.ServerStrategyParam param, ServerStrategyParamList children)
		{
			if (children == null)
				return;

			// An existing child list is reused, so children added earlier stay unless a name
			// matches.
			if (param.Children == null)
				param.Children = new TORLAFEN.API.Strategies.ServerStrategyParamList();

			foreach (var p in children)
			{
				// Each child starts from the server's default value, so an unset optional child is
				// sent with that default.
				var childParam = new TORLAFEN.API.Strategies.ServerStrategyParam(p.Type, p.Name, p.DefaultValue);
				param.Children.SetParam(childParam, param);
				CreateChildParams(childParam, p.Children);
			}
		}
		/// <summary>Checks whether the strategy parameter given is formatted correctly, whether it contains mandatory parameters, valid parameter types etc.</summary>
		/// <param name="param">Strategy parameter to validate.</param>
		/// <exception cref="System.ArgumentException">Thrown if 'param' is incorrect in any way.</exception>
		public void ValidateParam(TORLAFEN.API.Strategies.ServerStrategyParam param)
		{
			ValidateParam(this, param);
		}
		internal static void ValidateParam(ServerStrategyParam info, TORLAFEN.API.Strategies.ServerStrategyParam param)
		{
			// A missing parameter is an error only when the description marks it mandatory.
			if (param == null)
			{
				if (info.Optional)
					return;
				throw new ArgumentException(string.Format("Param '{0}' is missing.", info.FullName));
			}
			// Names are compared case-insensitively, and on a match the parameter takes the
			// server's exact spelling.
			if (TORLAFEN.API.Strategies.ServerStrategyParam.NormalizeName(param.Name) != TORLAFEN.API.Strategies.ServerStrategyParam.NormalizeName(info.Name))
				throw new ArgumentException(string.Format("Invalid param name '{0}'", param.FullName));
			if (param.Type != info.Type)
				throw new ArgumentException(string.Format("Invalid param type '{0}' of param '{1}'", param.Type, param.FullName));
			param.Name = info.Name;
			// Every child the server describes is checked recursively; a child absent on the
			// client passes only when marked Optional. Extra client children are not rejected.
			foreach (var p in info.Children.NotNull())
				ValidateParam(p, param.Children != null ? param.Children[p.Name] : null);
		}
	}

	/// <summary>Provides a container for client-server strategy parameters.</summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class ServerStrategyParamList : MarshalByRefObject, IEnumerable<ServerStrategyParam>
	{
		private readonly Dictionary<string, ServerStrategyParam> _list = new Dictionary<string, ServerStrategyParam>();

		internal ServerStrategyParamList(IEnumerable<TORLAFEN.Data.ServerStrategyParamInfo> data, ServerStrategyParam parent)
		{
			foreach (var p in data.NotNull())
			{
				var param = new ServerStrategyParam(p);
				param.Parent = parent;
				// Names are stored in normalized form, so duplicates differing only in case keep
				// the last one.
				_list[TORLAFEN.API.Strategies.ServerStrategyParam.NormalizeName(param.Name)] = param;
			}
		}
		/// <summary>Convenience method iterating over all client-server strategy parameters, getting only the bottom-most parameter types – i.e. Double, Int, Long, String, Bool, DateTime.</summary>
		public IEnumerable<ServerStrategyParam> ValueParams
		{
			get
			{
				// PARAMS entries are flattened recursively so that only leaf parameters are
				// yielded; one with null Children would throw here.
				foreach (var p in this)
					if (p.Type == TORLAFEN.Data.ServerStrategyParamType.PARAMS)
						foreach (var p2 in p.Children.ValueParams)
							yield return p2;
					else
						yield return p;
			}
		}
		/// <summary>Gets the strategy parameter with specified name – handles nested parameters.</summary>
		/// <param name="fullName">Full name of the strategy parameter to get (parameter names separated by a dot).</param>
		/// <returns>Returns null if the list does not contain parameter with a given name.</returns>
		public ServerStrategyParam ValueParam(string fullName)
		{
			if (string.IsNullOrEmpty(fullName))
				throw new ArgumentNullException("fullName");

			var l = this;
			ServerStrategyParam param = null;
			var names = fullName.Split('.');
			foreach (var name in names)
			{
				if (l == null)
					return null;
				param = l[name];
				if (param == null)
					return null;
				l = param.Children;
			}
			return param;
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
				return _list.TryGetValue(TORLAFEN.API.Strategies.ServerStrategyParam.NormalizeName(paramName), out result) ? result : null;
			}
		}
		/// <summary>Number of parameters in the list.</summary>
		public int Count { get { return _list.Count; } }
		/// <summary>Creates and returns an enumerator of ServerStrategyParam class instances contained in the list.</summary>
		public IEnumerator<ServerStrategyParam> GetEnumerator()
		{
			return _list.Values.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
