/*
 * Pairs the lookup criteria with lists of contracts and base contracts, each field under its own
 * tag number.
 */
using System.Collections.Generic;
using ProtoSharp.Core;
using System.ComponentModel;
using TORLAFEN.Data;

namespace TORLAFEN.Protocol {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SymbolLookupResponse {
        [Tag(1)]
        public SymbolLookupCriteria Request;
        [Tag(2)]
        public List<Contract> Contracts;
        [Tag(3)]
        public List<BaseContract> BaseContracts;
    }
}
