/*
 * Builds read-only news entries from server data, keeping the channel's name rather than the
 * channel itself; NewsMessages sorts them oldest first.
 */
using System;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    public class NewsMessage {
        private readonly string _channel;
        private readonly string _message;
        private readonly DateTime _timestamp;

        internal NewsMessage(Data.NewsMessage response, Channel ch) {
            // A null channel throws here, since its Name is read.
            _channel = ch.Name;
            _message = response.Message;
            _timestamp = response.Timestamp;
        }

        public string Channel => _channel;

        public string Message => _message;

        public DateTime Timestamp => _timestamp;
    }

    public class NewsMessages : BasicList<NewsMessage> {
        internal void Sort() {
            Sort(((left, right) => left.Timestamp.CompareTo(right.Timestamp)));
        }
    }
}
