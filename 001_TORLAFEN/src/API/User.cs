using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    /// <summary>
    /// Information about a User or about a Trader.
    /// </summary>
    public class User : NamedObject
    {

        internal User(UserStatus user)
            : base(user.UserID, user.Name)
        {
            Online = user.Online;
        }

        /// <summary>
        /// Traders carry no presence data, so they start offline.
        /// </summary>
        internal User(Data.Trader user)
            : base((user as Data.IDEntity).ID, user.Name)
        {
            Online = false;
        }

        /// <summary>User onlilne status.</summary>
        public bool Online
        {
            get;
            internal set;
        }
    }

    /// <summary>List of user informations.</summary>
    public class UserList : NamedList<User>
    {
    }
}
