/*
 * Reference entities: clearing houses and user categories, both keyed by name through INameKey,
 * and a margin record that holds initial and maintenance amounts for a base contract with
 * ProtoSharp tags.
 */
namespace TORLAFEN.Data
{
    #region Clearing House
    public class ClearingHouse : NamedEntity, INameKey
    {
        public string Key
        {
            get { return Name; }
        }
        
        /// <summary>
        /// Returns only the name, so a clearing house is shown as its name wherever it is turned
        /// into text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
    #endregion Clearing House

    #region UserCategory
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

    #region Margin
    public class Margin
    {
        #region Data Members
        [ProtoSharp.Core.Tag(1)]
        public int BaseContractID;
        [ProtoSharp.Core.Tag(2)]
        public double Initial;
        [ProtoSharp.Core.Tag(3)]
        public double Maintenance;
        #endregion Data Members
    }
    #endregion Margin
}
