/*
 * Keyed list mapping string keys to string values.
 */
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    public class PropertyList : KeyedList<string, string> { }
}
