/*
 * Holds a risk limit of one limit type whose properties can be set only through its two internal
 * constructors: one marks the limit undefined with just a type, the other copies type and value
 * from a Data.RiskLimitParameter and marks it defined.
 */
using System;
using System.Windows.Forms;
using TORLAFEN.API;

namespace TORLAFEN.API
{
    public class RiskLimitParameter
    {
        private bool _isDefined;
        private TORLAFEN.Data.LimitType _type;
        private int _value;

        public bool IsDefined
        {
            get { return this._isDefined; }
            private set { this._isDefined = value; }
        }

        public TORLAFEN.Data.LimitType Type
        {
            get { return this._type; }
            private set { this._type = value; }
        }

        public Int32 Value
        {
            get { return this._value; }
            private set { this._value = value; }
        }

        /// <summary>
        /// Value keeps its default of 0 here, so IsDefined being false is what tells callers that
        /// no limit is set.
        /// </summary>
        internal RiskLimitParameter(TORLAFEN.Data.LimitType type)
        {
            this.Type = type;
            this.IsDefined = false;
        }

        /// <summary>
        /// A null data argument throws a NullReferenceException on its first member access.
        /// </summary>
        internal RiskLimitParameter(Data.RiskLimitParameter data)
        {
            this.Type = data.Type;
            this.Value = data.Value;
            this.IsDefined = true;
        }
    }
}
