/*
 * Models a named order route and the set of contract kinds it accepts, along with a list type for
 * routes and COM-visible sets of contract kinds. A route built from data copies that data's kinds,
 * or every ContractKind value when none are given. ReadonlyContractKindList exposes the count,
 * membership checks and a marshaled enumerator publicly, but can be filled only internally.
 * ContractKindList makes adding and removing public.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class Route : NamedObject
    {
        internal Route(Data.Route route) : this(route.ID, route.Name)
        {
            // A null or empty kind list from the data is read as every ContractKind.
            if (route.ContractKinds != null && route.ContractKinds.Count > 0)
                _contractKinds.AddRange(route.ContractKinds);
            else
                foreach (ContractKind contractKind in Enum.GetValues(typeof(ContractKind)))
                    _contractKinds.Add(contractKind);
        }

        private readonly ReadonlyContractKindList _contractKinds = new ReadonlyContractKindList();
        private Route(int id, string name) : base(id, name)
        {
        }

        public ReadonlyContractKindList ContractKinds { get { return _contractKinds; } }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Built through the private constructor, so its kind set stays empty and Has returns false
        /// for every kind.
        /// </summary>
        internal static Route Default = new Route(0, "Default");
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RouteList : NamedList<Route>
    {
        public RouteList(): base()
        {
        }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ReadonlyContractKindList : MarshalByRefObject, IEnumerable<ContractKind>
    {
        public int Count { get { return Set.Count; } }

        public IEnumerator<ContractKind> GetEnumerator()
        {
            // The set's keys are enumerated through a MarshaledEnumerator wrapper; the non-generic
            // overload below does the same.
            return new MarshaledEnumerator<ContractKind>(Set.Keys.GetEnumerator());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new MarshaledEnumerator<ContractKind>(Set.Keys.GetEnumerator());
        }

        internal void AddRange(IEnumerable<ContractKind> contractKinds)
        {
            foreach (ContractKind contractKind in contractKinds)
                Add(contractKind);
        }

        internal readonly Set<ContractKind> Set = new Set<ContractKind>();
        internal void Add(ContractKind contractKind)
        {
            // Assigns through the indexer keyed by the kind, so repeated adds of one kind address
            // the same key.
            Set[contractKind] = contractKind;
        }
        public bool Has(ContractKind contractKind)
        {
            // IndexOfKey gives -1 for a kind that is not in the set.
            return Set.IndexOfKey(contractKind) > -1;
        }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ContractKindList : ReadonlyContractKindList
    {
        public void AddRange(IEnumerable<ContractKind> contractKinds)
        {
            base.AddRange(contractKinds);
        }
        /// <summary>
        /// new hides the internal base Add so that this subclass can expose it publicly.
        /// </summary>
        new public void Add(ContractKind contractKind)
        {
            base.Add(contractKind);
        }
        public void Remove(ContractKind contractKind)
        {
            Set.Remove(contractKind);
        }
    }
}
