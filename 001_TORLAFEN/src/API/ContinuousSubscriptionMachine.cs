/*
 * Drives continuous-contract subscriptions. Subscribe looks for the product calendar, the
 * back-adjustment offsets and the current month contract, requests any that are missing, and parks
 * the subscription in _pendings under one key per missing item. ProcessProductCalendar,
 * ProcessContract and ProcessOffsets replay the subscriptions parked under their key through
 * Subscribe. Once all three are present, Subscribe subscribes the month, copies its data onto the
 * continuous contract and schedules a switch at the month's stop date, which runs Unsubscribe and
 * then Subscribe again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.Data;
using TORLAFEN.Data.Continuous.Slicers;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
  class ContinuousSubscriptionMachine
  {
    private readonly Core _core;
    private readonly Scheduler _scheduler;
    /// <summary>
    /// Maps an id and kind to the subscriptions waiting on it; ProcessPendings and Reset remove
    /// entries, while Unsubscribe only empties their lists.
    /// </summary>
    private readonly Dictionary<PendingKey, PendingParameters> _pendings = new BaseDictionary<PendingKey, PendingParameters>();

    public ContinuousSubscriptionMachine(Core core, Scheduler scheduler)
    {
      _core = core;
      _scheduler = scheduler;
    }

    public void ProcessProductCalendar(ProductCalendarInfo calendar, BaseContract baseContract)
    {
      ProcessPendings(new PendingKey(baseContract.ID, PendingKeyType.Calendar));
    }

    public void ProcessContract(Contract contract)
    {
      ProcessPendings(new PendingKey(contract.ID, PendingKeyType.Contract));
    }

    public void ProcessOffsets(Contract contract)
    {
      ProcessPendings(new PendingKey(contract.ID, PendingKeyType.Offsets));
    }

    private void ProcessPendings(PendingKey key)
    {
      PendingParameters ds;
      if (!_pendings.TryGetValue(key, out ds)) return;
      // The key is removed first so a replayed Subscribe that still lacks this item re-parks as a
      // fresh entry; the copy keeps the loop off a list that Subscribe could change.
      _pendings.Remove(key);
      var subscriptions = new List<ContinuousSubscription>(ds.Subscriptions);
      ds.Subscriptions.Clear();
      // Every replayed subscription uses the IsPermanent of whichever call created the entry.
      foreach (var subscription in subscriptions)
        Subscribe(subscription, ds.IsPermanent);
    }

    public void Reset()
    {
      _pendings.Clear();
    }

    private enum PendingKeyType
    {
      Calendar,
      Contract,
      Offsets
    }

    /// <summary>
    /// Equality needs both id and kind to match, so a contract id waiting on offsets and the same
    /// id waiting as a month contract are separate entries.
    /// </summary>
    private struct PendingKey : IEquatable<PendingKey>
    {
      private readonly int _id;
      private readonly PendingKeyType _keyType;

      public PendingKey(int id, PendingKeyType keyType)
      {
        _id = id;
        _keyType = keyType;
      }

      public bool Equals(PendingKey other)
      {
        return _id == other._id && _keyType == other._keyType;
      }
    }

    /// <summary>
    /// Although this is a struct, the list is held by reference, so adding to the copy that
    /// TryGetValue returns also updates the stored entry.
    /// </summary>
    private struct PendingParameters
    {
      public readonly bool IsPermanent;
      public readonly List<ContinuousSubscription> Subscriptions;

      public PendingParameters(ContinuousSubscription subscription, bool isPermanent)
      {
        Subscriptions = new List<ContinuousSubscription> { subscription };
        IsPermanent = isPermanent;
      }
    }

    /// <summary>
    /// Runs all three checks before giving up, so one call can park a subscription under several
    /// keys at once. It proceeds to the underlying month only when the calendar is known and, for
    /// back adjustment, the offsets are too.
    /// A replay may park a subscription again under a key it already waits on (the calendar came
    /// before the offsets); it is kept there once, so the month is subscribed once.
    /// </summary>
    public void Subscribe(ContinuousSubscription subscription, bool isPermanent)
    {
      Contract contract;
      Contract subContract;
      Slicer slicer;
      int index;
      ProductCalendar productCalendar;

      var cRequested = true;
      contract = subscription.Contract;
      Debug.Assert(contract, contract != null);
      var baseContract = contract.BaseContract;
      Debug.Assert(baseContract, baseContract != null);
      productCalendar = baseContract.ProductCalendar;
      subscription.IsPermanent = isPermanent;

      subscription.PendingCalendarID = 0;
      if (productCalendar == null)
      {
        subscription.PendingCalendarID = baseContract.ID;
        var key = new PendingKey(subscription.PendingCalendarID, PendingKeyType.Calendar);
        PendingParameters ds;
        if (_pendings.TryGetValue(key, out ds))
        {
          if (!ds.Subscriptions.Contains(subscription)) ds.Subscriptions.Add(subscription);
        }
        else
          _pendings[key] = new PendingParameters(subscription, isPermanent);
        _core.Client.RequestProductCalendar(baseContract);
        cRequested = false;
      }

      var offsets = baseContract.ContinuousOffsets;
      // Offsets are needed only for back adjustment; with any other rule a null ContinuousOffsets
      // does not hold up the subscription.
      if (offsets == null && baseContract.ContinuousContractRule.Adjustment == SplicingRulePriceAdjustment.BackAdjustment)
      {
        subscription.PendingOffsetsID = contract.ID;
        var key = new PendingKey(subscription.PendingOffsetsID, PendingKeyType.Offsets);
        PendingParameters ds;
        if (_pendings.TryGetValue(key, out ds))
        {
          if (!ds.Subscriptions.Contains(subscription)) ds.Subscriptions.Add(subscription);
        }
        else
          _pendings[key] = new PendingParameters(subscription, isPermanent);
        _core.RequestContinuousContractOffsets(contract);
        cRequested = false;
      }

      subContract = null;
      slicer = null;
      index = 0;
      // Skipped when the calendar is missing, because the slicer is built from
      // productCalendar.Source.
      if (cRequested)
      {
        var stopTime = baseContract.StopTime;
        slicer = Slicer.Create(productCalendar.Source, stopTime, baseContract.ContinuousContractRule.Rule);
        // The chunk that holds the current local time picks the month; if GetIndex returns an
        // index past the end, such as 3 with three chunks, the call logs and returns without
        // subscribing or parking.
        index = slicer.GetIndex(DateTime.Now);
        if (index >= slicer.Chunks.Length)
        {
          _core.WriteLog("Continuous Contracts: incorrect index");
          return;
        }
        var chunk = slicer.Chunks[index].ContractMonth;
        subContract = _core.Contracts.GetContract(chunk.ID);
        subscription.PendingContractID = subContract == null ? chunk.ID : 0;
        if (subContract == null)
        {
          var key = new PendingKey(subscription.PendingContractID, PendingKeyType.Contract);
          PendingParameters ds;
          if (_pendings.TryGetValue(key, out ds))
          {
            if (!ds.Subscriptions.Contains(subscription)) ds.Subscriptions.Add(subscription);
          }
          else
            _pendings[key] = new PendingParameters(subscription, isPermanent);
          var regquestSymbol = baseContract.Symbol + Contract.GetMonthYear(chunk.ExpirationMonth);
          _core.Client.SymbolLookup(regquestSymbol);
          cRequested = false;
        }
      }

      if (!cRequested) return;
      // SubContract is set before ParentContract because the subclass setters write through
      // SubContract.
      subscription.SubContract = subContract;
      subscription.ParentContract = contract;
      subscription.Subscribe(subContract, isPermanent);

      var currPrice = subContract.CurrentPrice;
      // The month's price, DOM and histogram are copied onto the continuous contract, each shifted
      // by FinalOffset.
      if (currPrice != null) _core.StoreContractPrice(contract, currPrice, contract.BaseContract.FinalOffset);

      var dom = subContract.DOM;
      if (dom != null) contract.DOM = dom.Clone(contract.BaseContract.FinalOffset);

      var hgm = subContract.Histogram;
      if (hgm != null) contract.Histogram = new Histogram(hgm, contract.BaseContract.FinalOffset);

      var stopDate = slicer.Chunks[index].StopDate;
      // A stop date of DateTime.MaxValue means the month never rolls, so no switch task is
      // scheduled.
      if (stopDate < DateTime.MaxValue)
        // Recalculate offsets on last trade time of current contract and setup the timer
        _scheduler.Add(subscription.MakeSwitchTask(stopDate, () =>
        {
          // This is done to completely recalculate offsets & prices from scracth so that back-adjustment would be redone
          contract.BaseContract.ContinuousOffsets = null;
          // The resubscribe goes to the threading policy instead of running inside the task's
          // action; with offsets cleared, the next Subscribe requests them again under back
          // adjustment.
          _core.ThreadingPolicy.Post(() => UpdateSubscription(subscription, isPermanent));
          return true;
        }));
    }

    public void Unsubscribe(ContinuousSubscription subscription)
    {
      // Stops the switch task and removes this subscription, by ID, from every key it may be
      // parked under before it touches the month.
      subscription.StopTask();
      CleanPendingItem(subscription.ID, new PendingKey(subscription.PendingCalendarID, PendingKeyType.Calendar));
      CleanPendingItem(subscription.ID, new PendingKey(subscription.PendingContractID, PendingKeyType.Contract));
      CleanPendingItem(subscription.ID, new PendingKey(subscription.PendingOffsetsID, PendingKeyType.Offsets));

      var subContract = subscription.SubContract;
      if (subContract == null) return;

      // ParentContract is cleared while SubContract is still set, since the subclass setters need
      // it to reach the month contract.
      subscription.ParentContract = null;
      subscription.Unsubscribe(subContract, false);
      // Cleared so a resubscribe that parks does not leave the old month to be unsubscribed again.
      subscription.SubContract = null;
    }

    private void CleanPendingItem(int subscriptionID, PendingKey key)
    {
      PendingParameters ds;
      if (_pendings.TryGetValue(key, out ds))
        for (var i = ds.Subscriptions.Count - 1; i >= 0; i--)
          if (ds.Subscriptions[i].ID == subscriptionID)
            ds.Subscriptions.RemoveAt(i);
    }

    /// <summary>
    /// Run by the switch task: a full unsubscribe and subscribe, so the month is chosen again and
    /// any missing data is requested again.
    /// </summary>
    public void UpdateSubscription(ContinuousSubscription subscription, bool isPermanent)
    {
      Unsubscribe(subscription);
      Subscribe(subscription, isPermanent);
    }
  }
}
