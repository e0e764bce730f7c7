/*
 * Defines risk monitoring messages: a list of frozen account IDs, and three requests that each
 * carry a list of risk limit details along with a detail type, upload and equality flags, or
 * IsLock and IsLiq flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Protocol {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FrozenRiskAccountList {
        /// <summary>
        /// The list of account IDs.
        /// </summary>
        [Tag(1)]
        public List<int> Items;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RiskDetailRequest {
        [Tag(1)]
        public RiskDetailRequestType Type;

        [Tag(2)]
        public List<RiskLimitDetail> Data;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RiskProviderRequest {
        [Tag(1)]
        public bool IsUpload;

        [Tag(2)]
        public List<RiskLimitDetail> Data;

        [Tag(3)]
        public bool IsEqualRiskData;

        /// <summary>
        /// Unlike every other field in this file, this one has no Tag attribute.
        /// </summary>
        public int ProviderId;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RiskAdminRequest {
        [Tag(1)]
        public bool IsLock;

        [Tag(2)]
        public bool IsLiq;

        [Tag(3)]
        public List<RiskLimitDetail> Data;
    }

}
