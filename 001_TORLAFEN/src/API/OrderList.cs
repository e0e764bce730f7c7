/*
 * Holds orders by ID; ChangeOrderID removes an order, renumbers it and re-adds it so lookups use
 * the new ID.
 */
using System.Runtime.InteropServices;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class OrderList : IDList<Order> {
        internal void ChangeOrderID(Order order, int newID) {
            Remove(order.ID);
            order.ID = newID;
            Add(order);
        }
    }
}
