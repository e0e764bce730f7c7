/*
 * Wraps a server chat record as a read-only message tied to a user, and ChatMessages can sort such
 * messages oldest first.
 */
using System;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    public class ChatMessage {
        private readonly bool _incoming;
        private readonly string _message;
        private readonly DateTime _timestamp;
        private readonly User _user;

        internal ChatMessage(User user, Data.ChatMessage res) {
            _user = user;
            _message = res.Message;
            _timestamp = res.Timestamp;
            // Incoming is true when no user is given or the sender ID equals that user's ID; e.g.
            // FromUserID 7 with user 7 gives true.
            _incoming = user == null || res.FromUserID == user.ID;
        }

        public User User => _user;

        public string Message => _message;

        public DateTime Timestamp => _timestamp;

        public bool Incoming => _incoming;
    }

    public class ChatMessages : BasicList<ChatMessage> {
        internal void Sort() {
            Sort(((left, right) => left.Timestamp.CompareTo(right.Timestamp)));
        }
    }
}
