/*
 * Collection of commands by ID, exposing its First entry as the create command and a still-Sent
 * entry as pending.
 */
using System.Collections.Generic;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
    public class CommandList : IDList<Command>
    {
        public Command CreateCommand {
            get { return First; }
        }

        public Command Pending
        {
            get
            {
                return GetPendingCommand();
            }
        }

        /// <summary>
        /// Scans List.Values and returns the first Sent command found, or null if none is found.
        /// </summary>
        private Command GetPendingCommand()
        {            
            foreach (var command in List.Values)
            {
                if (command.State == Data.CommandState.Sent)
                    return command;
            }
            return null;
        }
    }
}
