using TORLAFEN.Data;
using System.Collections.Generic;
using ProtoSharp.Core;

namespace TORLAFEN.Protocol {
    /// <summary>
    /// A container for all the contract definition data.
    /// </summary>
    public class ContractData {
        /// <summary>
        /// Exchanges defined in the contract data.
        /// </summary>
        [Tag(101)]
        public List<Exchange> Exchanges;
        /// <summary>
        /// Currencies defined in the contract data.
        /// </summary>
        [Tag(102)]
        public List<Currency> Currencies;
        /// <summary>
        /// The base contracts defined in the contract data
        /// </summary>
        [Tag(103)]
        public List<BaseContract> BaseContracts;
        /// <summary>
        /// The contracts defined in the contract data. 
        /// </summary>
        [Tag(104)]
        public List<Contract> Contracts;
        /// <summary>
        /// The contract groups defined in the contract data.
        /// </summary>
        [Tag(105)]
        public List<ContractGroup> ContractGroups;

        /// <summary>
        /// Clearing houses defined in the contract data. Tag 106 is not used by any field in this
        /// class.
        /// </summary>
        [Tag(107)]
        public List<ClearingHouse> ClearingHouses;

        /// <summary>
        /// The maximum contract ID defined in the contract data.
        /// </summary>
        [Tag(108)]
        public int MaxContractID;
        /// <summary>
        /// The maximum base contract ID defined in the contract data.
        /// </summary>
        [Tag(109)]
        public int MaxBaseContractID;

        /// <summary>
        /// Mapping between provider identifiers and contracts, carried alongside the contract
        /// definitions.
        /// </summary>
        [Tag(110)]
        public ProviderContractMapping ProviderMapping;

        /// <summary>
        /// Extended parameters attached to base contracts in this contract data.
        /// </summary>
        [Tag(111)]
        public List<BaseContractExtendedParameter> ExtendedParameters;
    }
}
