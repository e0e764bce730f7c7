/*
 * A market price snapshot for one contract, marked as pit or not, whose Fields mask records which
 * values are present or changed. Update copies selected values from another Price and sets a
 * field's bit only when the value differs, beyond eps for doubles. Clone builds a fresh Price
 * holding just the chosen fields. Read and Write send only the masked fields, in one fixed order.
 * Prices travel as float and most volumes as 16-bit unsigned, and the pit flag rides in the sign
 * of the contract id.
 */
using System;
using System.Text;
using System.IO;

namespace TORLAFEN.Data
{
	public class Price : ObjectBase, IObjectSerializable
	{
		#region Data Members

        /// <summary>
        /// Tolerance for comparing doubles: values closer than 0.000001 are treated as the same.
        /// </summary>
        public const double eps = 0.000001;
        /// <summary>
        /// TickFields and DayFields name the masks for last-trade and daily-summary values, and
        /// HasTickFields and HasDayFields test the same sets of bits.
        /// </summary>
        public const PriceFields TickFields = PriceFields.LastPrice | PriceFields.LastDateTime;
        public const PriceFields DayFields = PriceFields.TotalVol | PriceFields.OpenPrice | 
            PriceFields.HighPrice | PriceFields.LowPrice | PriceFields.Settlement;

        public int ContractID;                              // R
        /// <summary>
        /// Pit is not a separate value on the wire; Write encodes it as a negative ContractID.
        /// </summary>
        public bool Pit = false;

        /// <summary>
        /// This mask decides which values Read, Write and ToString handle. Update only ORs bits in,
        /// and nothing in this class clears a single bit.
        /// </summary>
        public PriceFields Fields;

		public double LastPrice;							// RWT
		public int LastVol;				                    // RWT
		public DateTime LastDateTime;				        // RWT 
		
		public int TotalVol;									// RWD

		public double AskPrice;								// RWT
		public int AskVol;				                    // RWT
		
		public double BidPrice;								// RWT
		public int BidVol;				                    // RWT

		public double OpenPrice;                            // RWD

        public double HighPrice;                            // RWD
		public double LowPrice;                             // RWD
        
        public double Change;                               // RWD
        public double ChangePercent;                        // RWD
        public double Settlement;							// RWD
        public int OpenInterest;			                // RWD
        #endregion Data Members

        #region Ctor
        public Price(int contractID, bool pit)
        {
            ContractID = contractID;
            Pit = pit;
        }
        #endregion



        #region IObjectSerializable Members

        public void Read(BinaryReader r)
        {
            ContractID = r.ReadInt32();
            // A negative id on the wire marks a pit price, so -42 reads as ContractID 42 with Pit
            // true. A non-negative id leaves Pit at whatever it already was.
            if (ContractID < 0)
            {
                Pit = true;
                ContractID = -ContractID;
            }
            Fields = (PriceFields)r.ReadInt32();
            // Each value is read only if its bit is set, in exactly the order Write emits them;
            // reading out of that order would misplace every later value. Fields whose bit is
            // clear keep their previous values.
            if ((Fields & PriceFields.LastPrice) > 0)
                LastPrice = r.ReadSingle();
            if ((Fields & PriceFields.LastVol) > 0)
              LastVol = r.ReadUInt16();
            if ((Fields & PriceFields.LastDateTime) > 0)
                LastDateTime = new DateTime(r.ReadInt64());
            if ((Fields & PriceFields.TotalVol) > 0)
              TotalVol = r.ReadInt32();
            if ((Fields & PriceFields.AskPrice) > 0)
                AskPrice = r.ReadSingle();
            if ((Fields & PriceFields.AskVol) > 0)
              AskVol = r.ReadUInt16();
            if ((Fields & PriceFields.BidPrice) > 0)
                BidPrice = r.ReadSingle();
            if ((Fields & PriceFields.BidVol) > 0)
              BidVol = r.ReadUInt16();
            if ((Fields & PriceFields.OpenPrice) > 0)
                OpenPrice = r.ReadSingle();
            if ((Fields & PriceFields.HighPrice) > 0)
                HighPrice = r.ReadSingle();
            if ((Fields & PriceFields.LowPrice) > 0)
                LowPrice = r.ReadSingle();
            if ((Fields & PriceFields.Change) > 0)
                Change = r.ReadSingle();
            if ((Fields & PriceFields.ChangePercent) > 0)
                ChangePercent = r.ReadSingle();
            if ((Fields & PriceFields.Settlement) > 0)
                Settlement = r.ReadSingle();
            if ((Fields & PriceFields.OpenInterest) > 0)
                OpenInterest = r.ReadInt32();
        }

        public void Write(BinaryWriter w)
        {
            // A pit price goes out with a negated id, so contract 42 is written as -42. Contract 0
            // cannot carry the pit flag, since -0 is 0.
            w.Write(ContractID * (Pit ? -1 : 1));
            w.Write((int) Fields);
            if ((Fields & PriceFields.LastPrice) > 0)
                w.Write((float)LastPrice);
            if ((Fields & PriceFields.LastVol) > 0)
                w.Write((ushort)LastVol);
            if ((Fields & PriceFields.LastDateTime) > 0)
                w.Write(LastDateTime.Ticks);
            // TotalVol and OpenInterest are written as full Int32 values, unlike the other
            // volumes.
            if ((Fields & PriceFields.TotalVol) > 0)
                w.Write(TotalVol);
            if ((Fields & PriceFields.AskPrice) > 0)
                w.Write((float)AskPrice);
            if ((Fields & PriceFields.AskVol) > 0)
                w.Write((ushort)AskVol);
            if ((Fields & PriceFields.BidPrice) > 0)
                w.Write((float)BidPrice);
            if ((Fields & PriceFields.BidVol) > 0)
                w.Write((ushort)BidVol);
            if ((Fields & PriceFields.OpenPrice) > 0)
                w.Write((float)OpenPrice);
            if ((Fields & PriceFields.HighPrice) > 0)
                w.Write((float)HighPrice);
            if ((Fields & PriceFields.LowPrice) > 0)
                w.Write((float)LowPrice);
            if ((Fields & PriceFields.Change) > 0)
                w.Write((float)Change);
            if ((Fields & PriceFields.ChangePercent) > 0)
                w.Write((float)ChangePercent);
            if ((Fields & PriceFields.Settlement) > 0)
                w.Write((float)Settlement);
            if ((Fields & PriceFields.OpenInterest) > 0)
                w.Write(OpenInterest);
        }

        #endregion IObjectSerializable Members

        /// <summary>
        /// Prints only the fields whose bits are currently set in Fields.
        /// </summary>
        public override string ToString()
        {
            return ToString(Fields);
        }

        /// <summary>
        /// The fields argument lets a caller print any subset without touching Fields. The output
        /// looks like &lt;Price ContractID=42 Pit  LastPrice=1.5 /&gt;.
        /// </summary>
        public string ToString(PriceFields fields)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<Price ContractID={0}{1} ", ContractID, Pit ? " Pit " : "");
            if ((fields & PriceFields.LastPrice) > 0)
                sb.AppendFormat("LastPrice={0} ", LastPrice);
            if ((fields & PriceFields.LastVol) > 0)
                sb.AppendFormat("LastVol={0} ", LastVol);
            if ((fields & PriceFields.LastDateTime) > 0)
                sb.AppendFormat("LastDateTime={0} ", LastDateTime);
            if ((fields & PriceFields.TotalVol) > 0)
                sb.AppendFormat("TotalVol={0} ", TotalVol);
            if ((fields & PriceFields.AskPrice) > 0)
                sb.AppendFormat("AskPrice={0} ", AskPrice);
            if ((fields & PriceFields.AskVol) > 0)
                sb.AppendFormat("AskVol={0} ", AskVol);
            if ((fields & PriceFields.BidPrice) > 0)
                sb.AppendFormat("BidPrice={0} ", BidPrice);
            if ((fields & PriceFields.BidVol) > 0)
                sb.AppendFormat("BidVol={0} ", BidVol);
            if ((fields & PriceFields.OpenPrice) > 0)
                sb.AppendFormat("OpenPrice={0} ", OpenPrice);
            if ((fields & PriceFields.HighPrice) > 0)
                sb.AppendFormat("HighPrice={0} ", HighPrice);
            if ((fields & PriceFields.LowPrice) > 0)
                sb.AppendFormat("LowPrice={0} ", LowPrice);
            if ((fields & PriceFields.Change) > 0)
                sb.AppendFormat("Change={0} ", Change);
            if ((fields & PriceFields.ChangePercent) > 0)
                sb.AppendFormat("ChangePercent={0} ", ChangePercent);
            if ((fields & PriceFields.Settlement) > 0)
                sb.AppendFormat("Settlement={0} ", Settlement);
            if ((fields & PriceFields.OpenInterest) > 0)
                sb.AppendFormat("OpenInterest={0} ", OpenInterest);
            sb.Append("/>");
            return sb.ToString();
        }

        /// <summary>
        /// The new Price starts with all values at their defaults, so Update flags only the
        /// selected fields whose source value is non-zero. The mask is then replaced by exactly the
        /// requested fields, so a field whose source value was zero still counts as present.
        /// </summary>
        public Price Clone(PriceFields fields)
        {
            Price p = new Price(ContractID, Pit);
            p.Update(this, fields);
            p.Fields = fields;
            return p;
        }


        /// <summary>
        /// Only the fields selected in the argument are copied, and each one adds its bit to this
        /// price's mask only when the value changes. Example: with LastPrice selected, current 10.0
        /// and incoming 10.0000005, the difference is under eps, so nothing is copied and the bit
        /// is not added.
        /// </summary>
        public void Update(Price value, PriceFields fields)
        {
            if ((fields & PriceFields.LastPrice) > 0)
                Update(ref LastPrice, value.LastPrice, PriceFields.LastPrice);

            if ((fields & PriceFields.LastVol) > 0)
                Update(ref LastVol, value.LastVol, PriceFields.LastVol);
            
            // DateTime has no ref overload of Update here, so it is compared and flagged inline
            // using exact equality.
            if ((fields & PriceFields.LastDateTime) > 0)
                if(LastDateTime != value.LastDateTime)
                {
                    LastDateTime = value.LastDateTime;
                    Fields |= PriceFields.LastDateTime;
                }


            if ((fields & PriceFields.TotalVol) > 0)
                Update(ref TotalVol, value.TotalVol, PriceFields.TotalVol);

            if ((fields & PriceFields.AskPrice) > 0)
                Update(ref AskPrice, value.AskPrice, PriceFields.AskPrice);

            if ((fields & PriceFields.AskVol) > 0)
                Update(ref AskVol, value.AskVol, PriceFields.AskVol);

            if ((fields & PriceFields.BidPrice) > 0)
                Update(ref BidPrice, value.BidPrice, PriceFields.BidPrice);

            if ((fields & PriceFields.BidVol) > 0)
                Update(ref BidVol, value.BidVol, PriceFields.BidVol);

            if ((fields & PriceFields.OpenPrice) > 0)
                Update(ref OpenPrice, value.OpenPrice, PriceFields.OpenPrice);

            if ((fields & PriceFields.HighPrice) > 0)
                Update(ref HighPrice, value.HighPrice, PriceFields.HighPrice);

            if ((fields & PriceFields.LowPrice) > 0)
                Update(ref LowPrice, value.LowPrice, PriceFields.LowPrice);

            if ((fields & PriceFields.Change) > 0)
                Update(ref Change, value.Change, PriceFields.Change);

            if ((fields & PriceFields.ChangePercent) > 0)
                Update(ref ChangePercent, value.ChangePercent, PriceFields.ChangePercent);

            if ((fields & PriceFields.Settlement) > 0)
                Update(ref Settlement, value.Settlement, PriceFields.Settlement);

            if ((fields & PriceFields.OpenInterest) > 0)
                Update(ref OpenInterest, value.OpenInterest, PriceFields.OpenInterest);


        }

        internal void Update(ref double target, double value, PriceFields flag)
        {
            // A change smaller than eps is ignored entirely, so the stored value keeps its old
            // figure and no bit is set.
            if (IsDifferent(target,value))
            {
                target = value;
                Fields |= flag;
            }
        }
        /// <summary>
        /// Integer values compare exactly: any difference, even 1, replaces the value and sets the
        /// bit.
        /// </summary>
        internal void Update(ref int target, int value, PriceFields flag)
        {
            if (target != value)
            {
                target = value;
                Fields |= flag;
            }
        }

        public static bool IsDifferent(double v1, double v2)
        {
            // The test is strictly greater than eps, so a difference at or below 0.000001 counts
            // as no change.
            return Math.Abs(v1-v2) > eps;
        }

        public bool HasTickFields
        {
            get
            {
                // Both LastPrice and LastDateTime must be set, the same pair TickFields names.
                return (Fields & (PriceFields.LastPrice | PriceFields.LastDateTime)) ==
                    (PriceFields.LastPrice | PriceFields.LastDateTime);
            }
        }

        public bool HasDayFields
        {
            get
            {
                // Any one of the five day fields is enough, unlike HasTickFields, which needs
                // every one of its bits.
                return (Fields & (PriceFields.TotalVol | PriceFields.OpenPrice | PriceFields.HighPrice | PriceFields.LowPrice | PriceFields.Settlement)) > 0;
            }
        }
    }
}
