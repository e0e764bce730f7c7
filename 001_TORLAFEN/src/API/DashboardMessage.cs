/*
 * Converts dashboard data to and from editable messages. AddNewBoard replaces the list's contents
 * with messages built from a Data.Dashboard, and Serialize turns them back, carrying each
 * message's server ID through the round trip. Messages order by text ignoring case, then by
 * expiration.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public class DashboardMessages : BasicList<DashboardMessage> {
        public DashboardMessages(IEnumerable<DashboardMessage> list) : base(list) { }

        internal void AddNewBoard(Data.Dashboard dashboard) {
            // Clearing first means a board without messages leaves the list empty rather than
            // keeping old entries.
            Clear();

            if (dashboard.Messages != null)
                AddRange(Tools.Convert(dashboard.Messages, msg => new DashboardMessage(msg)));
        }

        internal Data.Dashboard Serialize() {
            return new Data.Dashboard {
                Messages = Tools.ToList(Tools.Convert(this, msg => msg.Serialize())),
            };
        }
    }

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public class DashboardMessage : IComparable<DashboardMessage> {
        private readonly int _ID;

        /// <summary>
        /// Messages made with this constructor keep ID 0 when serialized.
        /// </summary>
        public DashboardMessage() { }

        internal DashboardMessage(Data.DashboardMessage msg) {
            _ID = msg.ID;

            Message = msg.Message;
            Expiration = msg.Expiration;
        }

        public string Message { get; set; }

        public DateTime Expiration { get; set; }

        internal Data.DashboardMessage Serialize() {
            return new Data.DashboardMessage {
                ID = _ID,
                Expiration = Expiration,
                Message = Message,
            };
        }

        public int CompareTo(DashboardMessage other) {
            // A null other sorts before this one; e.g. "alert" and "Alert" tie on text, so the
            // earlier expiration comes first.
            if (other == null)
                return 1;

            var compare = string.Compare(Message, other.Message, StringComparison.InvariantCultureIgnoreCase);
            return compare == 0 ? DateTime.Compare(Expiration, other.Expiration) : compare;
        }
    }
}
