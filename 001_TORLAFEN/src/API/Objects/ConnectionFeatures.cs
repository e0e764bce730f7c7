/*
 * Holds two connection options, forced login (on by default) and automatic reconnect (off by
 * default), which are set only through a nested builder. The builder starts from the defaults or
 * from an existing instance, and its setters return the builder so calls can be chained before
 * Build. Each Build makes a new instance, so later builder changes don't affect one already built.
 */
using System.Runtime.CompilerServices;

namespace TORLAFEN.API.Objects
{
    public class ConnectionFeatures
    {
        public bool ForceLogin { get; private set; }
        public bool AutoReconnect { get; private set; }

        public ConnectionFeatures()
        {
            ForceLogin = true;
            AutoReconnect = false;
        }

        /// <summary>
        /// Builder for ConnectionFeatures
        /// </summary>
        public class Builder
        {
            private bool _force;
            private bool _auto;

            public Builder() : this(new ConnectionFeatures()) { }

            public Builder(ConnectionFeatures features)
            {
                _force = features.ForceLogin;
                _auto = features.AutoReconnect;
            }

            /// <summary>
            /// Whether to do login after connect
            /// </summary>
            public Builder SetForceLogin(bool forceLogin)
            {
                _force = forceLogin;
                return this;
            }

            /// <summary>
            /// Whether to do automatic connection retry after disconnect (temp. unavailable)
            /// </summary>
            public Builder SetAutoReconnect(bool autoReconnect)
            {
                _auto = autoReconnect;
                return this;
            }

            public ConnectionFeatures Build()
            {
                // The object initializer can use the private setters because Builder is nested
                // inside ConnectionFeatures.
                return new ConnectionFeatures
                {
                    ForceLogin = _force,
                    AutoReconnect = _auto,
                };
            }
        }
    }
}
