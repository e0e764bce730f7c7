/*
 * Pairs its own ID with the order it refers to, fixed at construction.
 */
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    public class OrderChild : IDObject {
        internal OrderChild(int pID, Order order) : base(pID) {
            Order = order;
        }

        public Order Order { get;  }
    }
}
