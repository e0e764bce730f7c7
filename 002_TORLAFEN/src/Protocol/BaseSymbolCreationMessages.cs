/*
 * Pairs a request ID with a contract for creation; the response subclass adds nothing, so it
 * carries the same two tagged fields back.
 */
using System.ComponentModel;
using ProtoSharp.Core;
using TORLAFEN.Data;

namespace TORLAFEN.Protocol {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class CreateContractRequest {
        [Tag(1)]
        public int RequestID;

        [Tag(2)]
        public Contract Contract;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class CreateContractResponse : CreateContractRequest {
    }
}
