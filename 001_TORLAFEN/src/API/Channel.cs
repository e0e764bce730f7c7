/*
 * Exposes data-layer channels as named objects carrying only their ID and name.
 */
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
    public class Channel : NamedObject
    {
        internal Channel(Data.Channel ch)
            : base(ch.ID, ch.Name)
        {
        }
    }

    public class ChannelList : NamedList<Channel>
    {
    }
}
