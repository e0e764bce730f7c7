/*
 * Holds one signed quantity-and-price lot of a position, made from an order fill, a pairer
 * transaction, a futures pairer transaction or a previous position's volume and price.
 * Constructors take ID, active flag and timestamp from a source fill when one is given and
 * otherwise leave the defaults. Split and AdjustQty change the quantity in place so a lot can be
 * partly matched.
 */
namespace TORLAFEN.API
{
    using System;

    using TORLAFEN.API.Bases;

    using DALLANIX;

    using DFP = DALLANIX.FuturesPairer;
    using Pairer = TORLAFEN.Data.Pairer;

    public class PositionFill
    {
        internal readonly DateTime Timestamp;
        /// <summary>
        /// Active stays true and ID stays 0 unless a source fill supplies them.
        /// </summary>
        internal readonly bool Active = true;
        internal readonly int ID = 0;
        internal readonly DFP.Transaction Transaction = null;

        internal PositionFill(int pQuantity, double pPrice, Fill pSource)
        {
            this.Quantity = pQuantity;
            this.Price = pPrice;

            this.SourceFill = pSource;
            if (this.SourceFill != null)
            {
                this.ID = this.SourceFill.ID;
                this.Active = this.SourceFill.Active;

                this.Timestamp = this.SourceFill.Timestamp;
            }
        }

        /// <summary>
        /// A pairer transaction sets ID and timestamp but no source fill, so Active stays true.
        /// </summary>
        internal PositionFill(Pairer.Transaction openTrade)
        {
            this.Quantity = openTrade.Quantity;
            this.Price = openTrade.Price;
            this.ID = openTrade.FillID;
            this.Timestamp = openTrade.Timestamp;
        }

        internal PositionFill(int pQuantity, Fill pSource, DFP.Transaction transaction)
        {
            this.Quantity = pQuantity;
            // Price comes from the transaction, not the fill, and the timestamp is not set on this
            // path.
            this.Price = (double)transaction.Price;

            this.SourceFill = pSource;
            this.Transaction = transaction;
            if (SourceFill != null)
            {
                this.ID = SourceFill.ID;
                this.Active = SourceFill.Active;
            }            
        }

        internal PositionFill(int pQuantity, double pPrice, VolPrice pSource)
        {
            this.Quantity = pQuantity;
            this.Price = pPrice;

            this.SourcePreviousPosition = pSource;

            // pSource is read here, so it must not be null.
            this.Timestamp = this.SourcePreviousPosition.TimeStamp;
        }        

        /// <summary>
        /// Buys count positive and sells negative, and the sign flips again for FillPosition fills;
        /// e.g. a sell FillPosition fill of 5 gives -1 * -1 * 5 = 5.
        /// </summary>
        internal PositionFill(Fill fillSrc)
            : this((fillSrc.Order.IsBuySide ? 1 : -1) * (fillSrc.Type == TORLAFEN.Data.FillType.FillPosition ? -1 : 1) * fillSrc.Quantity, fillSrc.Price, fillSrc, null)
        {
        }

        internal PositionFill(VolPrice prev)
            : this(prev.Volume, prev.Price, null, prev)
        {
        }

        private PositionFill(int pQuantity, double pPrice, Fill fillSrc, VolPrice posSrc)        
        {
            this.Quantity = pQuantity;
            this.Price = pPrice;

            this.SourcePreviousPosition = posSrc;
            this.SourceFill = fillSrc;

            if (this.SourceFill != null)
            {
                this.ID = this.SourceFill.ID;
                this.Active = this.SourceFill.Active;

                // A source fill's timestamp takes precedence over a previous position's.
                this.Timestamp = this.SourceFill.Timestamp;
            }
            else if (this.SourcePreviousPosition != null)
            {
                this.Timestamp = this.SourcePreviousPosition.TimeStamp;
            }
        } 

        public int Quantity
        {
            get; 
            
            private set;
        }   

        public double Price
        {
            get;
            
            internal set;
        }

        public int AbsQuantity
        {
            get { return Math.Abs(this.Quantity); }
        }

        public Fill SourceFill
        {
            get; 
            
            private set;
        }

        public VolPrice SourcePreviousPosition
        {
            get; 
            
            private set;
        }

        internal PositionFill Split(int newQty)
        {
            // newQty is an absolute size that takes the lot's sign: with Quantity -10, Split(3)
            // keeps -3 here and returns a new lot of -7 with the same price and sources.
            newQty *= Math.Sign(this.Quantity);
            var fillNew = new PositionFill(this.Quantity - newQty, this.Price, this.SourceFill, this.SourcePreviousPosition);
            this.Quantity = newQty;
            return fillNew;
        }

        // this is equivalent of Split but does not create a new instance of the PositionFill
        internal void AdjustQty(int qty)
        {
            // Unlike Split, qty is stored as given, sign included.
            this.Quantity = qty;
        }
    }
}
