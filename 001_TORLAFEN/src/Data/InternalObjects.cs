/*
 * Small entity classes: relations, traders, channels, pit groups, per-account commission settings
 * and contract groups. Most get their id and name from NamedEntity or BaseID. Trader carries its
 * category, accounts and settings with ProtoSharp tags, and ContractGroup is keyed by its name
 * through INameKey.
 */
using System;
using System.Collections.Generic;
using ProtoSharp.Core;


namespace TORLAFEN.Data
{
    #region Relation
    /// <summary>
    /// Relation pairs an id and a name with an Online flag, all set through its single constructor.
    /// </summary>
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
    public class Trader : NamedEntity
    {
        #region Data Members
        [Tag(3)]
        public int CategoryID;
        /// <summary>
        /// The trader's accounts.
        /// </summary>
        [Tag(4)]
        public List<Account> Accounts;
        /// <summary>
        /// The trader's own settings (name/value pairs).
        /// </summary>
        [Tag(5)]
        public List<UserProperty> Props;
        #endregion Data Members
    }
    #endregion Trader

    #region Channel
    public class Channel : NamedEntity
    {
        #region ctr
        public Channel()
        {
        }

        /// <summary>
        /// The parameters have the same names as the inherited members, so this. is needed to
        /// assign ID and Name.
        /// </summary>
        public Channel(int ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
        }
        #endregion ctr
    }
    #endregion Channel

	#region PitGroup
	public class PitGroup : NamedEntity
	{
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
	/// A commission setting for one base contract: its CommissionType and amount.
	/// </summary>
	internal class Commission : ObjectBase
	{
		public string BaseContract;
		public CommissionType Type;
		public double Commissions;
	}
	#endregion Commission for an Account

    #region Contract Group
    public class ContractGroup : NamedEntity, INameKey
    {
        #region INameKey

        /// <summary>
        /// The name serves as the key, so the group's Key changes whenever Name does.
        /// </summary>
        public string Key
        {
            get { return Name; }
        }
        #endregion INameKey

    }
    #endregion ContractGroup
}
