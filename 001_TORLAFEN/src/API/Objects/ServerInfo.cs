/*
 * Holds a server host and port, set at construction without checks.
 */
using System;

namespace TORLAFEN.API.Objects
{
    public class ServerInfo
    {
        public String Host { get; private set; }
        public int Port { get; private set; }

        public ServerInfo(string host, int port)
        {
            Host = host;
            Port = port;
        }
    }
}
