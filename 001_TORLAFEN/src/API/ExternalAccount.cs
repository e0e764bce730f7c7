/*
 * Describes an account outside the system by a spec plus a clearing house or a firm ID, and turns
 * it into the data-layer form.
 */
namespace TORLAFEN.API
{
    using TORLAFEN.Data;

    public class ExternalAccount
    {
        public ExternalAccount(string spec, ClearingHouse clearingHouse, string firmID)
        {
            this.Spec = spec;
            this.ClearingHouse = clearingHouse;
            this.FirmID = firmID;
        }

        public string Spec { get; private set; }

        public ClearingHouse ClearingHouse { get; private set; }

        public string FirmID { get; private set; }

        public string FullName
        {
            // The clearing house name wins over the firm ID, e.g. spec A1 with no clearing house
            // and firm F gives "A1 (F)".
            get { return string.Format("{0} ({1})", this.Spec, this.ClearingHouse != null ? this.ClearingHouse.Name : this.FirmID); }
        }

        public bool Valid
        {
            get
            {
                return (!string.IsNullOrEmpty(this.FirmID) || this.ClearingHouse != null) && !string.IsNullOrEmpty(this.Spec);
            }
        }

        internal Data.ExternalAccount Serialize()
        {
            var result = new Data.ExternalAccount
            {
                Spec = Spec,
                FirmID = FirmID
            };

            // Without a clearing house, CHID keeps its default.
            if (this.ClearingHouse != null) result.CHID = this.ClearingHouse.ID;

            return result;
        }
    }
}
