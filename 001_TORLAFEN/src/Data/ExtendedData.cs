/*
 * Extra payloads an order version can carry (trailing stop, volume based stop, iceberg), plus two
 * records keyed by their order: FillExtendedData, which ties a fill id to an order and a child id,
 * and OrderExtendedData, which holds one ExtendedData in Data. Tag attributes number the fields
 * for ProtoSharp. OrderExtendedData exposes its single Data through one typed property per kind,
 * each with its own tag. Only the property that matches the kind held reads as non-null.
 */
using System.IO;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
    #region TrailingStopData
    public class TrailingStopData : ExtendedData
    {
        /// <summary>
        /// Tag numbers identify the fields in the serialized form, so changing one changes the wire
        /// format.
        /// </summary>
        [Tag(1)]
        public double ReferencePrice = 0;
        [Tag(2)]
        public double Delta = 0;

        public TrailingStopData(double reference, double delta)
        {
            ReferencePrice = reference;
            Delta = delta;
        }

        public TrailingStopData() {  }
    }
    #endregion TrailingStopData

    #region VolumeBasedStopData
    public class VolumeBasedStopData : ExtendedData
    {
        [Tag(1)]
        public int TriggerVolume = 0;

        public VolumeBasedStopData(int volume)
        {
            TriggerVolume = volume;
        }

        public VolumeBasedStopData() {}
    }
    #endregion VolumeBasedStopData

    #region IcebergData
    public class IcebergData : ExtendedData
    {
        [Tag(1)]
        public int DripQty = 0;

        public IcebergData(int volume)
        {
            DripQty = volume;
        }

        public IcebergData() {  }
    }
    #endregion IcebergData

    #region DummyExtendedData
    internal class DummyExtendedData : ExtendedData
    {
        public DummyExtendedData() { }
    }
    #endregion DummyExtendedData

    #region FillExtendedData
    public class FillExtendedData : BaseID, IParentIDKey,IObjectSerializable
    {
        /// <summary>
        /// FillID is the inherited ID under another name and has no storage of its own.
        /// </summary>
        public int FillID
        { 
            get { return ID;}
        }
        [Tag(2)]
        public int OrderID = 0;
        [Tag(3)]
        public int OsmChildID = 0;
        

        public FillExtendedData(int orderID, int ID, int osmChildID)
        {
            OrderID = orderID;
            this.ID = ID;
            OsmChildID = osmChildID;
        }

        public FillExtendedData() { }


        public FillExtendedData Clone()
        {
            // A shallow copy is enough here because every field declared in this class is an int.
            return (FillExtendedData)this.MemberwiseClone();
        }

        #region IParentIDKey Members

        /// <summary>
        /// Through the explicit parent key, code that groups by parent sees the order id.
        /// </summary>
        int IParentIDKey.Key
        {
            get { return OrderID; }
        }

        #endregion

        #region IObjectSerializable Members

        /// <summary>
        /// The binary form is three Int32 values in the order ID, OrderID, OsmChildID, and Write
        /// emits them in that same order.
        /// </summary>
        void IObjectSerializable.Read(BinaryReader r)
        {
            ID = r.ReadInt32();
            OrderID = r.ReadInt32();
            OsmChildID = r.ReadInt32();
        }

        void IObjectSerializable.Write(BinaryWriter w)
        {
            w.Write(ID);
            w.Write(OrderID);
            w.Write(OsmChildID);
        }

        #endregion
    }
    #endregion FillExtendedData

    #region OrderExtendedData
    /// <summary>
    /// Extra data attached to an order version; ID is the version id and OrderID the parent key.
    /// On the wire the data travels in the field of its kind (TrailingStopData ... OsmChild).
    /// </summary>
    public class OrderExtendedData : BaseID, IParentIDKey
    {
        public int VersionID
        {
            get { return ID; }
        }
        [Tag(2)]
        public int OrderID = 0;
        public ExtendedData Data = null;

        public OrderExtendedData()
        {
        }

        public OrderExtendedData(int orderID, int ID, ExtendedData data)
        {
            OrderID = orderID;
            this.ID = ID;
            Data = data;
        }

        public OrderExtendedData Clone()
        {
            // The copy is built with a null Data and then given the result of Data.Clone() rather
            // than the original reference. A null Data stays null.
            OrderExtendedData ed = new OrderExtendedData(OrderID, ID, null);
            if (Data != null)
                ed.Data = Data.Clone();
            return ed;
        }

        /// <summary>
        /// These checks and casts give false or null when Data is null or of another kind. Setting
        /// one of the typed properties replaces Data.
        /// </summary>
        internal bool IsOsmRoot { get { return Data is OsmRootOrder; } }
        internal bool IsOsmChild { get { return Data is OsmChildOrder; } }
        internal bool IsTrailingStopData { get { return Data is TrailingStopData; } }
        internal bool IsVolumeBasedStopData { get { return Data is VolumeBasedStopData; } }
        internal bool IsIcebergData { get { return Data is IcebergData; } }

        [Tag(6)]
        public OsmRootOrder OsmRoot { get { return Data as OsmRootOrder; } set { Data = value; } }
        [Tag(7)]
        public OsmChildOrder OsmChild { get { return Data as OsmChildOrder; } set { Data = value; } }
        [Tag(3)]
        public TrailingStopData TrailingStopData { get { return Data as TrailingStopData; } set { Data = value; } }
        [Tag(4)]
        public VolumeBasedStopData VolumeBasedStopData { get { return Data as VolumeBasedStopData; } set { Data = value; } }
        [Tag(5)]
        public IcebergData IcebergData { get { return Data as IcebergData; } set { Data = value; } }

        #region IParentIDKey Members

        int IParentIDKey.Key
        {
            get { return OrderID; }
        }

        #endregion

    }
    #endregion OrderExtendedData
}
