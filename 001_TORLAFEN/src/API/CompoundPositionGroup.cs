/*
 * Turns server data for a compound position group into API objects. The group builds a
 * CompoundLegPositionList, and the list builds one CompoundLegPosition per incoming leg, looking
 * up each leg's contract by its ID in the ContractList. Update later applies a newer data
 * snapshot: it refreshes the close time, then finds each leg by contract ID and re-applies its
 * figures. A leg's Set splits the data into previous, net, long and short positions. After any
 * update that leaves a leg with zero net volume, the group is marked Broken.
 */
using System;
using System.ComponentModel;
using Tools = TORLAFEN.API.Bases.Tools;
using TORLAFEN.Data;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class CompoundPositionGroup : NamedObject
  {
    internal CompoundPositionGroup(Account account, ContractList contracts, Data.CompoundPositionGroup group)
      : base(group.ID, group.Name)
    {
      Account = account;
      Positions = new CompoundLegPositionList(this, contracts, group.Legs);
      Name = group.Name;
      Type = group.Type;
      Timestamp = group.Timestamp;
      CloseTimestamp = group.CloseTimestamp;
    }

    public Account Account { get; private set; }
    public CompoundLegPositionList Positions { get; private set; }
    public string Name { get; private set; }
    public CompoundType Type { get; private set; }
    public DateTime Timestamp { get; private set; }
    public DateTime CloseTimestamp { get; private set; }
    public bool Broken { get; private set; }

    internal void Update(Data.CompoundPositionGroup group)
    {
      CloseTimestamp = group.CloseTimestamp;
      foreach (var leg in group.Legs)
      {
        // Incoming legs carry only a contract ID, so matching goes through GetByContractID; a leg
        // not found in the list is only logged.
        var cpl = Positions.GetByContractID(leg.ContractID);
        if (cpl != null)
        {
          cpl.Set(leg);
          // Broken is only ever set to true, never cleared, so a group stays broken once any
          // updated leg reaches zero net volume. The constructor does not run this check.
          if (cpl.Net.Volume == 0) Broken = true;
        }
        else Log.WriteLine("Unknown leg contract {0} in group {1}", leg.ContractID, ID);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class CompoundLegPosition : Position
  {

    internal CompoundLegPosition(CompoundPositionGroup group, Contract contract, Data.CompoundLegPosition legPosition)
      : base(group.Account, contract, false)
    {
      LegNo = legPosition.LegNo;
      Ratio = legPosition.Ratio;
      Group = group;
      Date = legPosition.Timestamp;
      // Set runs after the base constructor and reads the Prev, Net, Long and Short objects that
      // Position provides.
      Set(legPosition);
    }

    public CompoundPositionGroup Group { get; private set; }
    public int LegNo { get; private set; }
    public int Ratio { get; private set; }

    internal void Set(Data.CompoundLegPosition legPosition)
    {
      // Prev must be set first, because the Long and Short lines below read Prev.Volume.
      Prev.Set(legPosition.PrevPosition, legPosition.AvgPricePrev);
      var netPosition = legPosition.NetPosition;
      // A positive net position takes the long average price, and zero or negative takes the short
      // one. For example, net 3 uses AvgPriceLong, while net 0 or -2 uses AvgPriceShort.
      var avgPrice = netPosition > 0 ? legPosition.AvgPriceLong : legPosition.AvgPriceShort;
      Net.Set(netPosition, avgPrice);
      // Removes a positive previous volume from the long side. For example, LongPosition 10 with
      // Prev.Volume 4 gives Long volume 6, and a negative Prev.Volume leaves it at 10.
      Long.Set(legPosition.LongPosition - (Prev.Volume > 0 ? Prev.Volume : 0), legPosition.AvgPriceLong);
      // Adds a negative previous volume to the short side. For example, ShortPosition 5 with
      // Prev.Volume -2 gives 3, and a positive Prev.Volume is not applied.
      Short.Set(legPosition.ShortPosition + (Prev.Volume < 0 ? Prev.Volume : 0), legPosition.AvgPriceShort);
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class CompoundLegPositionList : BasicList<CompoundLegPosition>
  {
    internal CompoundLegPositionList(CompoundPositionGroup group, ContractList contracts, System.Collections.Generic.List<Data.CompoundLegPosition> legs)
    {
      // Legs are kept in the order the data lists them, so First is the first leg of the incoming
      // data.
      foreach (var leg in legs) Add(new CompoundLegPosition(group, contracts.GetContract(leg.ContractID), leg));
    }

    public CompoundLegPosition First
    {
      get { return this[0]; }
    }

    public CompoundLegPosition this[Contract contract]
    {
      get
      {
        return this.FirstOrNull(leg => leg.Contract == contract);
      }
    }

    internal CompoundLegPosition GetByContractID(int contractID)
    {
      // Matches by numeric contract ID, not by Contract object. This is the form Update needs.
      return this.FirstOrNull(leg => leg.Contract.ID == contractID);
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class CompoundPositionGroupList : NamedList<CompoundPositionGroup>
  {
  }

}
