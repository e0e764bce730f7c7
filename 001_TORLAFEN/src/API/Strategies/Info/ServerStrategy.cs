/*
 * Wraps strategy descriptions received from the server; each strategy has a type, a description
 * and parameters, and can build a new parameter list or check one against its parameters. The list
 * indexes strategies by a name passed through ServerStrategyParam.NormalizeName, both when storing
 * and when looking up, so callers match the stored form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using TORLAFEN.Data;

namespace TORLAFEN.API.Strategies.Info
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ServerStrategy : MarshalByRefObject
    {
        internal ServerStrategy(ServerStrategyInfo data)
        {
            Type = data.Type;
            Description = data.Description;
            Params = new ServerStrategyParamList(data.Params, null);
        }

        public string Type { get; private set; }
        public string Description { get; private set; }
        public ServerStrategyParamList Params { get; private set; }

        public TORLAFEN.API.Strategies.ServerStrategyParamList CreateParamList()
        {
            // Starts empty and adds the result of CreateParam for each described parameter.
            var list = new TORLAFEN.API.Strategies.ServerStrategyParamList(new TORLAFEN.API.Strategies.ServerStrategyParam[0]);
            foreach (var param in Params)
                list.SetParam(param.CreateParam(), null);
            return list;
        }

        public void ValidateParamList(TORLAFEN.API.Strategies.ServerStrategyParamList list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // Only the parameters this strategy describes are checked, each against the list entry
            // with the same name.
            foreach (var param in Params)
                param.ValidateParam(list[param.Name]);
        }

        public override string ToString()
        {
            var result = new StringBuilder(string.Format("{0} {1}\n", Type, Description));
            foreach (var param in Params)
                result.AppendLine(param.ToString());
            return result.ToString();
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ServerStrategyList : MarshalByRefObject, IEnumerable<ServerStrategy>
    {
        readonly Dictionary<string, ServerStrategy> _list = new Dictionary<string, ServerStrategy>();

        internal ServerStrategyList(IEnumerable<ServerStrategyInfo> data)
        {
            // When two types have the same normalized name, only the later one is kept.
            foreach (var type in Tools.NotNull(data))
                _list[TORLAFEN.API.Strategies.ServerStrategyParam.NormalizeName(type.Type)] = new ServerStrategy(type);
        }

        public ServerStrategy this[string strategyType]
        {
            get
            {
                ServerStrategy result;
                // An unknown type gives null rather than throwing.
                return _list.TryGetValue(TORLAFEN.API.Strategies.ServerStrategyParam.NormalizeName(strategyType), out result) ? result : null;
            }
        }

        public int Count { get { return _list.Count; } }

        public IEnumerator<ServerStrategy> GetEnumerator()
        {
            return _list.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
