using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    /// <summary>
    /// The versions of one order, keyed by ID (the ID of the command that made each version).
    /// </summary>
    public class VersionList : IDList<Version>
    {
        private Version _current;

        /// <summary>
        /// The version in effect: the newest one that created the order or whose command was
        /// accepted or executed. Pending and failed modifications do not replace it.
        /// </summary>
        public Version Current
        {
            get { return _current; }
        }

        internal new void Add(Version version)
        {
            base.Add(version);
            ReloadCurrent();
        }

        internal new void Update(Version version)
        {
            base.Update(version);
            ReloadCurrent();
        }

        internal new Version UpdateID(int oldID, int newID)
        {
            var version = base.UpdateID(oldID, newID);
            ReloadCurrent();
            return version;
        }

        /// <summary>
        /// Recomputes <see cref="Current"/> after a command changed state. Versions are visited in
        /// ID order, so server IDs (positive, growing) win over local ones (negative). A version
        /// without a known command counts as in effect. With no candidate the newest version is
        /// taken.
        /// </summary>
        internal void ReloadCurrent()
        {
            Version current = null;
            foreach (var version in Values)
            {
                var command = version.Command;
                if (command == null || command.Type == CommandType.Create
                    || command.State == CommandState.Accepted || command.State == CommandState.Executed)
                    current = version;
            }
            _current = current ?? Last;
        }
    }
}
