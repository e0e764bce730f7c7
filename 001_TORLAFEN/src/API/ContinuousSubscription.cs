/*
 * Holds the state that ContinuousSubscriptionMachine reads and writes while a continuous contract
 * follows its monthly contracts: the month now subscribed, the ids it is parked under, and one
 * pending switch task. Subclasses decide what subscribing to a month means. Making a new switch
 * task disarms the earlier one, so each subscription keeps at most one live switch.
 */
using System;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
  internal abstract class ContinuousSubscription : Subscription
  {
    private Task _switchTask;

    public abstract Contract ParentContract { get; set; }
    public abstract void Subscribe(Contract contract, bool isPermanent);
    public abstract void Unsubscribe(Contract contract, bool isPermanent);
    public bool IsPermanent { get; set; }
    public Contract SubContract { get; set; }
    protected Core Core { get; private set; }
    public int PendingCalendarID { get; set; }
    public int PendingContractID { get; set; }
    public int PendingOffsetsID { get; set; }

    protected ContinuousSubscription(Core core, Contract contract, SubscriptionType subscriptionType)
      : base(contract, DateTime.MaxValue, DateTime.MaxValue, 0, true, subscriptionType)
    {
      Core = core;
    }

    public ScheduledTask MakeSwitchTask(DateTime executionDate, MyFunc<bool> action)
    {
      // Disarms the earlier task by pushing its Next to DateTime.MaxValue rather than removing it.
      if (_switchTask != null) _switchTask.Stop();
      return _switchTask = new Task(executionDate, action);
    }

    public bool StopTask()
    {
      if (_switchTask != null) _switchTask.Stop();
      return true;
    }

    private class Task : ScheduledTask
    {
      private DateTime _execDate;

      public Task(DateTime executionDate, MyFunc<bool> action)
        : base("switch continuous subscription", TimeSpan.Zero, action)
      {
        _execDate = executionDate;
      }

      public override DateTime Next
      {
        get { return _execDate; }
      }

      public void Stop()
      {
        _execDate = DateTime.MaxValue;
      }
    }
  }
}
