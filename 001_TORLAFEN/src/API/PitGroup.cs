/*
 * Named pit groups, built from server data or an ID and name, gathered in a named list.
 */
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    public class PitGroup : NamedObject {
        internal PitGroup(Data.PitGroup pg) : this(pg.ID, pg.Name) { }

        internal PitGroup(int id, string name) : base(id, name) { }
    }

    public class PitGroupList : NamedList<PitGroup> { }
}
