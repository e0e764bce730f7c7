using System;
using System.Collections;
using TORLAFEN.Transport;

namespace TORLAFEN.Data
{
    #region Relation
    internal class Relation : BaseID
    {
        public string Name;
        public bool Online;

        public Relation(int id, string name, bool online)
        {
            ID = id;
            Name = name;
            Online = online;
        }
    }
    #endregion Relation

    #region Trader
    internal class Trader : BaseID
    {
        #region Data Members
        public string Name;
        public int CategoryID;
        /// <summary>
        /// Untyped list; what it holds is not fixed here.
        /// </summary>
        public ArrayList Accounts;
        #endregion Data Members
    }
    #endregion Trader

    #region Channel
    internal class Channel : BaseID
    {
        #region Data Members

        public string Name;

        #endregion Data Members

        #region ctr
        public Channel()
        {
        }

        public Channel(int ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
        }
        #endregion ctr
    }
    #endregion Channel

	#region PitGroup
	internal class PitGroup : BaseID
	{
		#region Data Members

		public string Name;

		#endregion Data Members

		#region Ctor
		public PitGroup()
		{
		}

		public PitGroup(int id, string name)
		{
			ID = id;
			Name = name;
		}
		#endregion Ctor
    }
    #endregion PitGroup

	#region Commission for an Account
	/// <summary>
	/// A commission rate keyed by a base contract name.
	/// </summary>
	internal class Commission : ObjectBase
	{
		public string BaseContract;
		public CommissionType Type;
		public double Commissions;
	}
	#endregion Commission for an Account

    #region Contract Group
    /// <summary>
    /// A named group of contracts, keyed by its name.
    /// </summary>
    public class ContractGroup : BaseID, INameKey
    {
        #region Data Members

        public string Name;

        #endregion Data Members

        #region INameKey

        public string Key
        {
            get { return Name; }
        }
        #endregion INameKey

    }
    #endregion ContractGroup
}
