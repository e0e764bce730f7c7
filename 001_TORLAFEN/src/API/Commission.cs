/*
 * Pairs a commission amount with its CommissionType. The type is passed to the base as the ID, and
 * Type returns that ID.
 */
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public class Commission : IDObject<CommissionType>
    {
        private readonly double _commissions;

        internal Commission(double commissions, CommissionType type) : base(type)
        {
            _commissions = commissions;
        }

        public double Commissions
        {
            get { return _commissions; }
        }

        public CommissionType Type
        {
            get { return ID; }
        }
    }
}
