namespace TORLAFEN.Data
{
    #region Clearing House
    /// <summary>
    /// A clearing house, keyed and displayed by its name.
    /// </summary>
    public class ClearingHouse : BaseID, INameKey
    {
        public string Name;

        public string Key
        {
            get { return Name; }
        }
        
        public override string ToString()
        {
            return Name;
        }
    }
    #endregion Clearing House

    #region UserCategory
    /// <summary>
    /// A named user category, keyed by name.
    /// </summary>
    internal class UserCategory : BaseID, INameKey
    {
        public string Name;

        public string Key
        {
            get { return Name; }
        }

        public UserCategory(int id, string name)
        {
            ID = id;
            Name = name;
        }

    }
    #endregion UserCategory

    #region UserProperty
    /// <summary>
    /// A name/value setting of a user, keyed by name.
    /// </summary>
    internal class UserProperty : ObjectBase, INameKey
    {
        public string Name;
        public string Value;

        public string Key
        {
            get { return Name; }
        }

        public UserProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

    }
    #endregion UserProperty

    #region Margin
    /// <summary>
    /// Initial and maintenance margin for one base contract.
    /// </summary>
    internal class Margin
    {
        #region Data Members
        public int BaseContractID;
        public double Initial;
        public double Maintenance;
        #endregion Data Members
    }
    #endregion Margin
}
