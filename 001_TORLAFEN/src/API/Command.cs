using System;
using TORLAFEN.Data;

namespace TORLAFEN.API {
    public class Command : OrderChild {
        internal Command(OrderCommand command, Order order)
            : base(command.ID, order) {
            Timestamp = command.Timestamp;
            _type = command.Type;
            State = command.State;
            ResultComments = command.ResultComments ?? string.Empty;
            ResultTimestamp = command.ResultTimestamp;
            ExchangeOrderID = command.ExchangeOrderID;
            AppSoftware = command.AppSoftware ?? string.Empty;
            IsManual = command.IsManual;
        }

        /// <summary>
        /// Links the version back to this command so the two can be reached from each other.
        /// </summary>
        internal Command(OrderCommand command, Version version, Order order)
            : this(command, order) {
            Version = version;
            if (Version != null)
                Version.Command = this;
        }

        internal Command(int id, DateTime timestamp, CommandType type, CommandState state,
                       Order order, bool? isManual, Location senderLocation)
            : base(id, order) {
            Timestamp = timestamp;
            _type = type;
            State = state;
            IsManual = isManual;
            SenderLocation = senderLocation;
        }

        /// <summary>
        /// Gets the timestamp of the command.
        /// </summary>
        public DateTime Timestamp { get; internal set; }

        private readonly CommandType _type;

        /// <summary>
        /// Gets the type of the command.
        /// </summary>
        public CommandType Type {
            get { return _type; }
        }

        /// <summary>
        /// Gets the state of the command.
        /// </summary>
        /// <value>The state.</value>
        public CommandState State { get; private set; }

        /// <summary>
        /// Gets the result comments.
        /// </summary>
        /// <value>The result comments.</value>
        public string ResultComments { get; private set; }

        /// <summary>
        /// Gets the timestamp when the command was processed (accepted or rejected).
        /// </summary>
        public DateTime ResultTimestamp { get; internal set; }

        /// <summary>
        /// Gets the order version linked to this command.
        /// </summary>
        public Version Version { get; internal set; }

        /// <summary>
        /// Gets the exchange order ID.
        /// </summary>
        public string ExchangeOrderID { get; private set; }

        /// <summary>
        /// Gets the Application software that was used to send the command to the exchange
        /// </summary>
        public string AppSoftware { get; private set; }

        /// <summary>
        /// Gets whether the command was sent manually.
        /// </summary>
        public bool? IsManual { get; private set; }

        /// <summary>
        /// Gets the location of the sender of this command.
        /// </summary>
        public Location SenderLocation { get; private set; }

        /// <summary>
        /// Gives readable text for common type and state pairs. Create reads "Created" whatever its
        /// state. Any other pair falls back to "&lt;Type&gt; &lt;State&gt;".
        /// </summary>
        public string TypeState {
            get {
                switch (Type) {
                    case CommandType.Create:
                        return "Created";
                    case CommandType.Modify:
                        switch (State) {
                            case CommandState.Sent:
                                return "Modifying";
                            case CommandState.Accepted:
                                return "Modified";
                        }
                        break;
                    case CommandType.Cancel:
                        switch (State) {
                            case CommandState.Sent:
                                return "Cancelling";
                            case CommandState.Accepted:
                                return "Cancel succeeded";
                        }
                        break;
                }
                return Type + " " + State;
            }
        }

        /// <summary>
        /// A null ResultComments becomes empty. AppSoftware is set only while it is still empty and
        /// is then kept.
        /// </summary>
        internal void Update(OrderCommand command) {
            State = command.State;
            ResultComments = command.ResultComments ?? string.Empty;
            ResultTimestamp = command.ResultTimestamp;
            ExchangeOrderID = command.ExchangeOrderID;
            if (string.IsNullOrEmpty(AppSoftware)) AppSoftware = command.AppSoftware;
        }

        /// <summary>
        /// Only identity, type, time, state and sender are sent. SenderLocation is sent as its
        /// string form, or null.
        /// </summary>
        internal OrderCommand Serialize() {
            return new OrderCommand {
                ID = ID,
                OrderID = Order.ID,
                Type = Type,
                Timestamp = Timestamp,
                State = State,
                IsManual = IsManual,
                SenderLocation = SenderLocation == null ? null : SenderLocation.ToString()
            };
        }

        public override string ToString() {
            return String.Format("#{0} {1}", ID, Type);
        }
    }
}
