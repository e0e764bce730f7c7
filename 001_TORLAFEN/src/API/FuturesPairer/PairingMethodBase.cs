/*
 * Holds the container and contract shared by the pairing methods and creates new open positions
 * for them.
 */
using DALLANIX.FuturesPairer;

namespace TORLAFEN.API.FuturesPairer
{
    class PairingMethodBase
    {
        protected readonly Contract Contract;
        protected readonly DetailedPositionList Container;
        protected Account Account { get { return Container.Account; } }

        protected PairingMethodBase(DetailedPositionList Container, Contract Contract)
        {
            this.Container = Container;
            this.Contract = Contract;
        }

        /// <summary>
        /// Creates a position for the position contract and appends it to that contract's list in
        /// the container, creating the list on first use. It then makes the new position the
        /// contract's open position.
        /// </summary>
        protected Position OpenPosition()
        {
            var pos = new Position(Account, Contract.PositionContract, true);
            var list = Container[pos.Contract];
            if (list == null)
            {
                list = new PositionList();
                Container.Add(pos.Contract, list);
            }
            list.Add(pos);
            Container.OpenPositions.Update(pos.Contract, pos);
            return pos;
        }
    }
}
