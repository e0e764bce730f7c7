/*
 * Binary records for contracts: single contracts, options, compounds, spreads, and the Exchange
 * entry. Each Read consumes fields in exactly the order its Write emits them. TraderOptions and
 * TraderSpreads shrink their lists by sorting them, splitting them into runs that share header
 * fields, and writing each run as a count, the shared header and then only the per-item fields.
 * Their Read rebuilds every object by copying the run header into each item until the total count
 * written first is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TORLAFEN.Data
{
	public class TraderContract  : ObjectBase, IObjectSerializable
	{
    /// <summary>
    /// One letter per month, indexed by month minus one.
    /// </summary>
    private const string Months = "FGHJKMNQUVXZ";
    public static string GetMonthYear(int ExpirationMonth)
    {
      // The last two digits give the month and the hundreds digit the year: 1907 gives 7, index 6,
      // letter N, and 1907 / 100 = 19, 19 % 10 = 9, so N9. A month part of 0 or above 12 falls
      // outside the 12 letters and throws.
      return Months[(ExpirationMonth % 100)-1] + (ExpirationMonth / 100 % 10).ToString();
    }

    public int ID;
		public int BaseContractID;
		public double TickSize;

    public DateTime ExpirationDate;
    public int ExpirationMonth;

    public string MonthYear
    {
      get { return GetMonthYear(ExpirationMonth); }
    }

		/// <summary>
		/// Virtual so a subclass can extend the record; the expiration travels as raw ticks,
		/// whereas TraderOptionContract uses ToBinary and FromBinary, which keep DateTimeKind.
		/// </summary>
		public virtual void Read(BinaryReader r)
		{
			ID = r.ReadInt32();
			BaseContractID = r.ReadInt32();
			TickSize = r.ReadDouble();

			ExpirationDate = new DateTime( r.ReadInt64() );
		  ExpirationMonth = r.ReadInt32();
		}

		public virtual void Write(BinaryWriter w)
		{
			w.Write(ID);
			w.Write(BaseContractID);
			w.Write(TickSize);

			w.Write(ExpirationDate.Ticks);
    	w.Write(ExpirationMonth);
		}
	}

	class TraderOptionContract : ObjectBase, IObjectSerializable
	{
    public int ID;
    public int BaseContractID;
    public int ParentContractID;
    public float TickSize;
	
    public DateTime ExpirationDate;
		public int ExpirationMonth;
		public float StrikePrice;
		public bool Put;
    public bool EuropeanStyle;

		public void Read(BinaryReader r)
		{
			ID = r.ReadInt32();
			BaseContractID = r.ReadInt32();
			ParentContractID = r.ReadInt32();
			TickSize = r.ReadSingle();

			ExpirationDate = DateTime.FromBinary( r.ReadInt64() );
			ExpirationMonth = r.ReadInt32();
			StrikePrice = r.ReadSingle();
			Put = r.ReadBoolean();
			EuropeanStyle = r.ReadBoolean();
		}

		public void Write(BinaryWriter w)
		{
			w.Write(ID);
			w.Write(BaseContractID);
			w.Write(ParentContractID);
			w.Write((float)TickSize);
			
			w.Write(ExpirationDate.ToBinary());
			w.Write(ExpirationMonth);
			w.Write(StrikePrice);
			w.Write(Put);
			w.Write(EuropeanStyle);
		}
	}

	class TraderOptions : IObjectSerializable
	{
    /// <summary>
    /// Public, and Write sorts it in place, so a caller's list changes order after serializing.
    /// </summary>
    public List<TraderOptionContract> m_list;

    public TraderOptions(List<TraderOptionContract> list)
    {
      m_list = list;
    }

		public void Read(BinaryReader r)
		{
			// Total options across all groups; the loop stops once that many have been read.
			int total_cnt = r.ReadInt32();
			int i = 0;
			m_list = new List<TraderOptionContract>();
			while (i < total_cnt)
			{
				// Group header: item count, then the fields shared by every option in the group.
				int cnt = r.ReadInt32();
				int base_id = r.ReadInt32();
				int parent_id = r.ReadInt32();
				float tick = r.ReadSingle();
				bool eu = r.ReadBoolean();
				DateTime dt = DateTime.FromBinary(r.ReadInt64());
        int em = r.ReadInt32();
        for (int j = 0; j < cnt; j++)
        {
          TraderOptionContract toc = new TraderOptionContract();
          toc.BaseContractID = base_id;
          toc.ParentContractID = parent_id;
          toc.TickSize = tick;
          toc.EuropeanStyle = eu;
          toc.ExpirationDate = dt;
          toc.ExpirationMonth = em;
          toc.ID = r.ReadInt32();
          // The sign carries the put flag: a positive value is a put, a negative one a call whose
          // strike is the magnitude.
          float s = r.ReadSingle();
          if (s < 0)
          {
            toc.Put = false;
            toc.StrikePrice = -s;
          }
        	else
          {
            toc.Put = true;
            toc.StrikePrice = s;
          }
          m_list.Add(toc);
					i++;
        }
			}
		}

		public void Write(BinaryWriter w)
		{
			// The total comes first, and an empty list writes nothing more, which Read takes as
			// zero items.
			w.Write((int)m_list.Count);
			if (m_list.Count == 0)
				return;

			// Sorting puts options with equal header fields next to each other, so each distinct
			// header becomes one group.
			m_list.Sort(new Comparison<TraderOptionContract>(Compare));

			List<TraderOptionContract> list = new List<TraderOptionContract>();
			// These start values serve only the first comparison; if the first option differs, the
			// flush of the still empty list writes nothing.
			int base_id = 0;
			int parent_id = 0;
			float tick = 0;
			bool eu = false;
			DateTime dt = DateTime.MinValue;
			int em = 0;

			foreach(TraderOptionContract toc in m_list)
			{
				// A change in any header field ends the current group and starts a new one.
				if (toc.BaseContractID != base_id || toc.ParentContractID != parent_id || toc.TickSize != tick || toc.EuropeanStyle != eu || toc.ExpirationDate != dt || toc.ExpirationMonth != em)
				{
					WriteList( w, list );
          base_id = toc.BaseContractID;
          parent_id = toc.ParentContractID;
          tick = toc.TickSize;
          eu = toc.EuropeanStyle;
					dt = toc.ExpirationDate;
					em = toc.ExpirationMonth;
					list.Clear();
				}
				list.Add( toc );
			}

			// Flushes the last group, which the loop never reaches.
			WriteList( w, list );
		}

		internal void WriteList(BinaryWriter w, List<TraderOptionContract> list)
		{
			if ( list.Count == 0 )
				return;

      w.Write((int)list.Count);
      w.Write((int)list[0].BaseContractID);
      w.Write((int)list[0].ParentContractID);
			w.Write((float)list[0].TickSize);
      w.Write((bool)list[0].EuropeanStyle);
			w.Write( list[0].ExpirationDate.ToBinary() );
			w.Write( (int)list[0].ExpirationMonth );

      foreach (TraderOptionContract toc in list)
      {
				w.Write((int)toc.ID);
				// A call's strike is negated, e.g. a call at 25 is sent as -25, and Read reverses
				// it.
				w.Write((float)(toc.Put ? toc.StrikePrice : -toc.StrikePrice));
      }
		}

    /// <summary>
    /// Orders by every header field first, then strike and ID, so equal headers are adjacent and
    /// group contents come out in a fixed order.
    /// </summary>
    public int Compare(TraderOptionContract left, TraderOptionContract right)
    {
      int ret = left.BaseContractID.CompareTo(right.BaseContractID);
      if (ret == 0)
        ret = left.ParentContractID.CompareTo(right.ParentContractID);
      if (ret == 0)
        ret = left.TickSize.CompareTo(right.TickSize);
      if (ret == 0)
        ret = left.EuropeanStyle.CompareTo(right.EuropeanStyle);
      if (ret == 0)
        ret = left.ExpirationDate.CompareTo(right.ExpirationDate);
      if (ret == 0)
        ret = left.ExpirationMonth.CompareTo(right.ExpirationMonth);
      if (ret == 0)
        ret = left.StrikePrice.CompareTo(right.StrikePrice);
      if (ret == 0)
        ret = left.ID.CompareTo(right.ID);
      return ret;
    }
  }

	class TraderCompound : ObjectBase, IObjectSerializable
	{
    public int ID;
    public int BaseContractID;
    public CompoundType Type;
    public float TickSize;
    public int[] LegIDs;
    public int[] LegQtys;

		public void Read(BinaryReader r)
		{
			ID = r.ReadInt32();
			BaseContractID = r.ReadInt32();
			Type = (CompoundType)r.ReadInt32();
			TickSize = r.ReadSingle();
			// Leg IDs and quantities alternate after the count; a negative count throws.
			int cnt = r.ReadInt32();
			if (cnt < 0)
				throw new InvalidDataException("Invalid leg count: " + cnt);
			List<int> ids = new List<int>();
			List<int> qtys = new List<int>();
			for (int i = 0; i < cnt; i++)
			{
				ids.Add(r.ReadInt32());
				qtys.Add(r.ReadInt32());
			}
			LegIDs = ids.ToArray();
			LegQtys = qtys.ToArray();
		}

		public void Write(BinaryWriter w)
		{
			w.Write(ID);
			w.Write(BaseContractID);
			w.Write((int)Type);
			w.Write((float)TickSize);
			// LegIDs sets the count, so LegQtys must be at least as long.
			w.Write(LegIDs.Length);
			for (int i = 0; i < LegIDs.Length; i++)
			{
				w.Write(LegIDs[i]);
				w.Write(LegQtys[i]);
			}
		}
	}

  public class TraderSpreadContract : ObjectBase, IObjectSerializable
  {
    public int ID;
    public int BaseContractID;
    public int FirstLeg;
    public int SecondLeg;
    public double TickSize;

    public void Write(BinaryWriter w)
    {
      w.Write(this.ID);
      w.Write(this.BaseContractID);
      w.Write(this.FirstLeg);
      w.Write(this.SecondLeg);
      // Sent as a float here, while TraderSpreads sends the group tick as a double.
      w.Write((float)this.TickSize);
    }

    public void Read(BinaryReader r)
    {
      this.ID = r.ReadInt32();
      this.BaseContractID = r.ReadInt32();
      this.FirstLeg = r.ReadInt32();
      this.SecondLeg = r.ReadInt32();
      this.TickSize = r.ReadSingle();
    }
  }

  public class TraderSpreads : IObjectSerializable
  {
    /// <summary>
    /// Write sorts this list in place.
    /// </summary>
    public List<TraderSpreadContract> m_list;

    public TraderSpreads() { this.m_list = new List<TraderSpreadContract>(); }
    public TraderSpreads(List<TraderSpreadContract> list)
    {
      m_list = list;
    }

    /// <summary>
    /// Each group holds a count, the base contract ID and tick as a double, then ID and both legs
    /// for every spread.
    /// </summary>
    public void Read(BinaryReader r)
    {
      int total_cnt = r.ReadInt32();
      int i = 0;
      m_list = new List<TraderSpreadContract>();
      while (i < total_cnt)
      {
        int cnt = r.ReadInt32();
        int base_id = r.ReadInt32();
        double tick = r.ReadDouble();
        for (int j = 0; j < cnt; j++)
        {
          TraderSpreadContract tsc = new TraderSpreadContract();
          tsc.BaseContractID = base_id;
          tsc.TickSize = tick;
          tsc.ID = r.ReadInt32();
          tsc.FirstLeg = r.ReadInt32();
          tsc.SecondLeg = r.ReadInt32();
          this.m_list.Add(tsc);
          i++;
        }
      }
    }

    public void Write(BinaryWriter w)
    {
      w.Write((int)this.m_list.Count);
      if (this.m_list.Count == 0)
        return;

      // Sorting makes spreads with the same BaseContractID and TickSize adjacent, so each such
      // pair becomes one group.
      this.m_list.Sort(new Comparison<TraderSpreadContract>(Compare));

      List<TraderSpreadContract> list = new List<TraderSpreadContract>();
      int base_id = 0;
      double tick = 0;

      foreach (TraderSpreadContract tsc in this.m_list)
      {
        // The tracked base_id and tick become the header WriteList writes for the group just
        // ended; the start values flush an empty list, which writes nothing.
        if (tsc.BaseContractID != base_id || tsc.TickSize != tick)
        {
          WriteList(w, base_id, tick, list);
          base_id = tsc.BaseContractID;
          tick = tsc.TickSize;
          list.Clear();
        }
        list.Add(tsc);
      }

      // Flushes the last group, which the loop never reaches.
      WriteList(w, base_id, tick, list);
    }

    internal void WriteList(BinaryWriter w, int baseID, double tick, List<TraderSpreadContract> list)
    {
      if (list.Count == 0)
        return;

      w.Write((int)list.Count);
      w.Write((int)baseID);
      w.Write((double)tick);

      foreach (TraderSpreadContract tsc in list)
      {
        w.Write((int)tsc.ID);
        w.Write((int)tsc.FirstLeg);
        w.Write((int)tsc.SecondLeg);
      }
    }

    /// <summary>
    /// Header fields come first so groups stay contiguous, then the legs give a fixed order inside
    /// a group.
    /// </summary>
    public int Compare(TraderSpreadContract left, TraderSpreadContract right)
    {
      int ret = left.BaseContractID.CompareTo(right.BaseContractID);
      if (ret == 0)
        ret = left.TickSize.CompareTo(right.TickSize);
      if (ret == 0)
        ret = left.FirstLeg.CompareTo(right.FirstLeg);
      if (ret == 0)
        ret = left.SecondLeg.CompareTo(right.SecondLeg);
      return ret;
    }
  }

  /// <summary>
  /// Exchange entry keyed by Name, with PaidData under tag 3.
  /// </summary>
  public class Exchange : NamedEntity, INameKey
    {
		/// <summary>
		/// Whether the exchange charges for its prices.
		/// </summary>
		[ProtoSharp.Core.Tag(3)]
		public bool PaidData;

		public string Key
		{
			get { return Name; }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
