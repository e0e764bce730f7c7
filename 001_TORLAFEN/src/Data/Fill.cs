/*
 * A fill against an order: quantity, price, commission, timestamp and the contract that filled,
 * plus a spread variant that also records the fill type and leg. Match compares order, quantity
 * and price within 0.000001, and PartialMatch compares price only. SpreadFill narrows both to
 * other SpreadFills with the same type and leg. The binary Read/Write form carries only some of
 * the fields, and SpreadFill appends its two extra values after the base layout.
 */
using System;
using System.IO;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	public class Fill : OrderChild, IObjectSerializable
	{
		#region Data Members

		[Tag(3)]
		public int Quantity;
		[Tag(4)]
		public double Price;
        [Tag(5)]
        public bool Active;
		[Tag(6)]
		public DateTime Timestamp;
		[Tag(7)]
		public int ExternalID;
		[Tag(8)]
		public double Commission;
		[Tag(9)]
		public string Comments = "";
		/// <summary>
		/// Contract of the fill; for a compound order, the leg that filled.
		/// </summary>
		[Tag(10)]
		public int ContractID;
		[Tag(11)]
		public int CommissionCurrencyID;
		[Tag(12)]
		public FillType FillType;

		#endregion Data Members

		#region ctr
		public Fill()
		{
			// A new fill is stamped with the current UTC time and starts active; Read overwrites
			// both values.
			Timestamp = DateTime.UtcNow;
            Active = true;
		}

        public virtual bool Match(Fill other)
        {
            // Prices count as equal when they differ by less than 0.000001, so 1.2500000 and
            // 1.2500004 match. ID, Timestamp and Commission are not compared.
            return OrderID == other.OrderID
                && Quantity == other.Quantity
                && Math.Abs(Price - other.Price) < 0.000001;
        }
        public virtual bool PartialMatch(Fill other)
        {
            return Math.Abs(Price - other.Price) < 0.000001;
        }


        public Fill(int OrderID, int Quantity, double Price, double Commission) : this()
        {
            this.OrderID = OrderID;
            this.Quantity = Quantity;
            this.Price = Price;
            this.Commission = Commission;
        }

        public virtual Fill Clone()
        {
            // The clone keeps order, quantity, price, commission, comments and Active. It leaves
            // out ID, ExternalID, ContractID, CommissionCurrencyID and FillType, and its Timestamp
            // is the constructor's current time.
            Fill t = new Fill(OrderID, Quantity, Price, Commission);
            t.Comments = Comments;
            t.Active = Active;
            return t;
        }

		
		#endregion ctr

		#region IObjectSerializable Members

		/// <summary>
		/// ExternalID, ContractID, CommissionCurrencyID and FillType are not part of this binary
		/// form.
		/// </summary>
		public virtual void Read(BinaryReader r)
		{
			ID = r.ReadInt32();			
			OrderID = r.ReadInt32();			
			Quantity = r.ReadInt32();
			Price = r.ReadDouble();
			Comments = r.ReadString();
			Timestamp = new DateTime(r.ReadInt64());
			Active = r.ReadBoolean();
			Commission = r.ReadDouble();
		}

		public virtual void Write(BinaryWriter w)
		{
			w.Write(ID);
			w.Write(OrderID);
			w.Write(Quantity);
			w.Write(Price);
			// Comments goes through ObjectBase.NullStr before BinaryWriter.Write, which does not
			// accept a null string.
			w.Write(ObjectBase.NullStr(Comments));
			w.Write(Timestamp.Ticks);
			w.Write(Active);
			w.Write(Commission);
		}
        #endregion IObjectSerializable Members
    }

    internal class SpreadFill : Fill
    {

        public SpreadFill() { }

        public SpreadFill(int OrderID, int Quantity, double Price, double Commission, FillType SpreadFillType, int ContractID)
            : base(OrderID, Quantity, Price, Commission)
        {
            FillType = SpreadFillType;
            this.ContractID = ContractID;
        }

        public override bool Match(Fill other)
        {
            // A SpreadFill never matches a plain Fill. Both must be spread fills with equal
            // FillType and ContractID, on top of the base checks.
            if (other is SpreadFill && base.Match(other))
                return FillType == (other as SpreadFill).FillType && ContractID == (other as SpreadFill).ContractID;
            else
                return false;
        }

        public override bool PartialMatch(Fill other)
        {
            if (other is SpreadFill && base.PartialMatch(other))
                return FillType == (other as SpreadFill).FillType && ContractID == (other as SpreadFill).ContractID;
            else
                return false;
        }

        public override Fill Clone()
        {
            Fill fill = new SpreadFill(OrderID, Quantity, Price, Commission, FillType, ContractID);
            fill.Comments = Comments;
            fill.Active = Active;
            return fill;
        }

        public override void Read(BinaryReader r)
        {
            // Base fields come first, then FillType as an Int32 and then ContractID, the same
            // order Write uses.
            base.Read(r);
            FillType = (FillType) r.ReadInt32();
            ContractID = r.ReadInt32();
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            w.Write((int) FillType);
            w.Write(ContractID);
        }
    }
}
