/*
 * Base for objects owned by a ServerStrategy, keeping the owning Parent alongside the ID.
 */
using System.ComponentModel;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API.Strategies
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class ServerStrategyChild : IDObject
    {
        protected ServerStrategyChild(ServerStrategy parent, int id)
            : base(id)
        {
            Parent = parent;
        }

        /// <summary>
        /// Gives a child with no parent and ID 0.
        /// </summary>
        protected ServerStrategyChild()
            : this(null, 0)
        {
        }

        public ServerStrategy Parent { get; internal set; }
    }
}
