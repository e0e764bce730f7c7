/*
 * Keeps client-side copies of monitoring rules and signals and sends rule and signal requests to
 * the server through Core.MonitoringRequest. Adding or updating a rule tags the request with a new
 * GUID and stores the caller's completion callback under it. The callback fires with success when
 * a rule carrying that GUID comes back, or with failure when a FailedOperation names it. Incoming
 * MonitoringData goes through ProcessMonitoringMessage, which either reloads everything silently
 * as a snapshot or applies changes and raises the rule and signal events. The remaining classes
 * describe rules, scopes, exit methods and signals, and convert them to and from the Data protocol
 * types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using TORLAFEN.API.Bases;
using RiskMessage = TORLAFEN.Protocol.RiskMessage;

namespace TORLAFEN.API.Monitoring
{
	using Data = TORLAFEN.Data.Monitoring;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Monitor
	{
		readonly TORLAFENClient _client;
		readonly Core _core;
		/// <summary>
		/// Completion callbacks keyed by request GUID. An entry is removed when a rule with that
		/// GUID arrives while events are on, or when a failure for that GUID arrives.
		/// </summary>
		readonly Dictionary<string, Action<CompletionResult>> _pendingRuleChanges = new Dictionary<string, Action<CompletionResult>>();

		internal Monitor(TORLAFENClient client, Core core)
		{
			_client = client;
			_core = core;
		}

		// Collections
		public readonly RuleList Rules = new RuleList();
		public readonly SignalList Signals = new SignalList();

		// Triggered when new or replaced rule is transferred by server
		public event OnRuleEvent OnRuleAdded;
		public event OnRuleEvent OnRuleReplaced;

		// Triggered when a rule is removed
		public event OnRuleEvent OnRuleRemoved;

		// Triggered when server adds new signal
		public event OnSignalEvent OnSignalAdded;

		// Triggered when updated is received for signal deleted, completed, taken by another user etc
		public event OnSignalEvent OnSignalChanged;

		// Methods for building queries

		// Adds new rule on server
		public void AddRule(Rule newRule, Action<CompletionResult> onCompletion)
		{
			// Only an unsent rule (ID 0) may be added; it gets its ID from the rule the server
			// returns.
			if (newRule.ID != 0) throw new ArgumentOutOfRangeException("newRule");
			SendRule(newRule, 0, onCompletion);
		}

		/// <summary>
		/// A ruleID of 0 asks for a new rule, and a nonzero ruleID asks to replace that rule. Each
		/// request carries just this one rule.
		/// </summary>
		void SendRule(Rule newRule, int ruleID, Action<CompletionResult> onCompletion)
		{
			var serialized = newRule.Serialize();
			serialized.GUID = Guid.NewGuid().ToString();
			// The callback is stored before the request goes out, so that a reply to this GUID
			// finds its entry.
			_pendingRuleChanges[serialized.GUID] = onCompletion;
			serialized.ID = ruleID; // 0 for new rule
			_core.MonitoringRequest(new RiskMessage.MonitoringData { Rules = new List<Data.Rule>(Tools.Single(serialized)) });
		}

		// Deletes a rule
		public void DeleteRule(Rule rule)
		{
			// No callback is kept here: Rules loses the entry only when a message with this
			// RemoveRuleID is processed.
			if (!Rules.ContainsKey(rule.ID)) throw new ArgumentOutOfRangeException("rule");
			_core.MonitoringRequest(new RiskMessage.MonitoringData { RemoveRuleID = rule.ID });
		}

		// Replace existing rule
		public void UpdateRule(Rule oldRule, Rule newRule, Action<CompletionResult> onCompletion)
		{
			// oldRule must be one known locally, and newRule must be unsent; newRule's settings
			// are sent under oldRule's ID.
			if (!Rules.ContainsKey(oldRule.ID)) throw new ArgumentOutOfRangeException("oldRule");
			if (newRule.ID != 0) throw new ArgumentOutOfRangeException("newRule");

			SendRule(newRule, oldRule.ID, onCompletion);
		}

		// Sends a signal to server
		public void SendSignal(Signal signal)
		{
			// The signal needs a rule that already has a server ID, a non-empty balance group, and
			// an ID of 0. It is not added to Signals here; SignalAdded does that when a message
			// lists it.
			if (signal.Rule == null || signal.Rule.ID == 0) throw new ArgumentNullException("signal");
			if (signal.BalanceGroup.Items.Count == 0) throw new ArgumentOutOfRangeException("signal");
			if (signal.ID != 0) throw new InvalidOperationException("Signal cannot be sent twice");
			var serialized = signal.Serialize();
			_core.MonitoringRequest(new RiskMessage.MonitoringData { Signals = new List<Data.Signal>(Tools.Single(serialized)) });
		}

		// User methods for manipulating existing signals
		public void TakeOwnership(Signal signal)
		{
			// These methods only request a status change; the local Signal changes when a matching
			// SignalStatusChange is processed.
			if (!Signals.ContainsKey(signal.ID)) throw new ArgumentOutOfRangeException("signal");
			SendSignalChange(signal, Data.SignalStatus.InProgress);
		}

		public void Complete(Signal signal)
		{
			if (!Signals.ContainsKey(signal.ID)) throw new ArgumentOutOfRangeException("signal");
			SendSignalChange(signal, Data.SignalStatus.Complete);
		}

		public void Ignore(Signal signal)
		{
			if (!Signals.ContainsKey(signal.ID)) throw new ArgumentOutOfRangeException("signal");
			SendSignalChange(signal, Data.SignalStatus.Ignored);
		}

		void SendSignalChange(Signal signal, Data.SignalStatus newStatus)
		{
			var signalStatusChange = new Data.SignalStatusChange { ID = signal.ID, Status = newStatus };
			_core.MonitoringRequest(new RiskMessage.MonitoringData { SignalStatusChange = signalStatusChange });
		}

		// Internal methods to collect incoming data about monitoring
		// Would be called at the very beginning of execution
		internal void ProcessMonitoringMessage(RiskMessage.MonitoringData monitoringMessage, bool raiseEvents)
		{
			// With raiseEvents false the message is treated as a full snapshot: both collections
			// are cleared and reloaded without add events or success callbacks.
			if (!raiseEvents)
			{
				Rules.Clear();
				Signals.Clear();
			}
			// Rules are applied before signals because SignalAdded resolves each signal's RuleID
			// against Rules and throws when it is missing.
			monitoringMessage.Rules.ForEachOrNull(x => RuleAdded(x, raiseEvents));
			monitoringMessage.Signals.ForEachOrNull(x => SignalAdded(x, raiseEvents));
			// A RemoveRuleID of 0 means no removal was requested.
			if (monitoringMessage.RemoveRuleID != 0) RuleRemoved(monitoringMessage.RemoveRuleID);
			if (monitoringMessage.FailedOperation != null)
			{
				Action<CompletionResult> pendingChange;
				var failedGUID = monitoringMessage.FailedOperation.GUID;
				// A failure for a GUID with no stored callback is ignored. Failure callbacks run
				// whether or not events are on.
				if (_pendingRuleChanges.TryGetValue(failedGUID, out pendingChange))
				{
					_pendingRuleChanges.Remove(failedGUID);
					pendingChange(new CompletionResult { Success = false, FailureMessage = monitoringMessage.FailedOperation.FailureMessage });
				}
			}
			if (monitoringMessage.SignalStatusChange != null)
			{
				// A status change for a signal ID not held locally is skipped.
				var existingSignal = Signals[monitoringMessage.SignalStatusChange.ID];
				if (existingSignal != null)
				{
					SignalChanged(existingSignal, monitoringMessage.SignalStatusChange);
				}
			}
		}

		/// <summary>
		/// A new Rule object replaces the old one under the same ID, so code still holding the old
		/// Rule keeps its old settings.
		/// </summary>
		void RuleReplaced(Rule existedRule, Data.Rule rule)
		{
			if (existedRule != null)
			{
				var newRule = Deserialize(rule);
				Rules.Remove(rule.ID);
				Rules.Add(newRule);
				OnRuleReplaced?.Invoke(newRule);
			}
			else throw new UnknownServerResponseException("Attempt to update unknown monitoring rule: " + rule.ID);
		}

		void SignalChanged(Signal existingSignal, Data.SignalStatusChange signalStatusChange)
		{
			if (existingSignal != null)
			{
				// The existing Signal is changed in place, so references held by callers see the
				// new owner, status and timestamp.
				existingSignal.Update(signalStatusChange.Owner, signalStatusChange.Status, signalStatusChange.StatusChangeTimestamp);
				OnSignalChanged?.Invoke(existingSignal);
			}
			else throw new UnknownServerResponseException("Attempt to update unknown monitoring signal: " + signalStatusChange.ID);
		}

		/// <summary>
		/// When a known signal is sent again, none of its fields are copied from the data; only
		/// OnSignalChanged is raised.
		/// </summary>
		void SignalChanged(Signal existingSignal, Data.Signal signal)
		{
			if (existingSignal != null)
			{
				OnSignalChanged?.Invoke(existingSignal);
			}
			else throw new UnknownServerResponseException("Attempt to update unknown monitoring signal: " + signal.ID);
		}

		/// <summary>
		/// Removing an ID that is not held locally does nothing and raises no event.
		/// </summary>
		void RuleRemoved(int ruleID)
		{
			var existedRule = Rules[ruleID];
			if (existedRule != null)
			{
				Rules.Remove(ruleID);
				OnRuleRemoved?.Invoke(existedRule);
			}
		}

		void SignalAdded(Data.Signal signalData, bool raiseEvents)
		{
			var existedSignal = Signals[signalData.ID];
			if (existedSignal != null)
			{
				SignalChanged(existedSignal, signalData);
			}
			else
			{
				// A signal whose rule is unknown throws UnknownServerResponseException instead of
				// being stored.
				var rule = Rules[signalData.RuleID];
				if (rule == null) throw new UnknownServerResponseException("Monitoring signal for unknown rule: " + signalData.RuleID);
				// The balance group is rebuilt from its text against the client's traders and
				// accounts; unresolved parts leave it marked incomplete rather than failing.
				var signal = new Signal(
					signalData.ID,
					rule,
					signalData.Level,
					BalanceGroup.Deserialize(_client, signalData.BalanceGroup),
					signalData.Reason,
					signalData.Comment,
					signalData.Status,
					signalData.StatusChangeTimestamp,
					signalData.CreationTimestamp,
					signalData.Owner
				);
				Signals.Add(signal);
				if (OnSignalAdded != null & raiseEvents) OnSignalAdded(signal);
			}
		}

		void RuleAdded(Data.Rule ruleData, bool raiseEvents)
		{
			var existedRule = Rules[ruleData.ID];
			if (existedRule != null)
			{
				RuleReplaced(existedRule, ruleData);
			}
			else
			{
				var rule = Deserialize(ruleData);
				Rules.Add(rule);
				if (OnRuleAdded != null & raiseEvents) OnRuleAdded(rule);
			}
			// The success callback runs only after the rule has been stored, so the callback sees
			// the updated Rules.
			if (raiseEvents && !string.IsNullOrEmpty(ruleData.GUID))
			{
				Action<CompletionResult> pendingChange;
				if (_pendingRuleChanges.TryGetValue(ruleData.GUID, out pendingChange))
				{
					_pendingRuleChanges.Remove(ruleData.GUID);
					pendingChange(new CompletionResult { Success = true });
				}
			}
		}

		/// <summary>
		/// A nonzero OwnerUserID becomes Personal = true. SelectedAccounts is parsed into a
		/// BalanceGroupList, and an exit strategy is attached only when StrategyName is non-null.
		/// </summary>
		Rule Deserialize(Data.Rule rule)
		{
			return Rule.Create(
				rule.ID,
				rule.Name,
				rule.Enabled,
				rule.Exemption,
				new RuleScope(rule.Scope, rule.PreFilterAccount, rule.PreFilterTrader, BalanceGroupList.Deserialize(_client, rule.SelectedAccounts)),
				new ExitMethodDescription(rule.ExitMethod, rule.StepByStep, rule.StrategyName, rule.StrategyParameters),
				 rule.OwnerUserID != 0,
				 rule.Automatic,
				 rule.AutomaticClear,
				 rule.OwnerUserCategoryID,
				TriggerCondition.Create(rule.WarningCondition),
				TriggerCondition.Create(rule.LiquidationOnlyCondition),
				TriggerCondition.Create(rule.AutoLiquidationCondition)
			);
		}
	}

	// Represents a monitoring rule
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Rule : NamedObject
	{
		/// <summary>
		/// Used by the internal Create to build rules with a server-assigned ID.
		/// </summary>
		private Rule(int id, string name) : base(id, name)
		{
		}

		/// <summary>
		/// Produces an unsent rule with ID 0 and an empty name.
		/// </summary>
		public Rule() : base(0, string.Empty)
		{
		}

		// Whether the rule is enabled
		public bool Enabled { get; private set; }

		// Exempted from limit updates
		public bool Exemption { get; private set; }

		// Created by administrator
		public bool Personal { get; private set; }

		// User category for personal rules
		public int UserCategoryID { get; private set; }

		// Automatic rule (not monitoring-based)
		public bool Automatic { get; private set; }

		// Automatic reset of exit back to normal
		public bool AutomaticClear { get; private set; }

		// Specify rule scope
		public RuleScope Scope { get; private set; }

		// Method of exit when warning is triggered
		public ExitMethodDescription ExitMethod { get; private set; }

		// Conditions for triggers
		public TriggerCondition WarningCondition { get; private set; }
		public TriggerCondition LiquidationOnlyCondition { get; private set; }
		public TriggerCondition AutoLiquidationCondition { get; private set; }

		/// <summary>
		/// Passes 0 as the ID, so the result meets the ID-0 check in AddRule and UpdateRule.
		/// </summary>
		public static Rule Create(string name, bool enabled, bool exemption, RuleScope scope, ExitMethodDescription exitMethod, bool personal, bool automatic, bool automaticClear, int userCategoryID, TriggerCondition warningCondition, TriggerCondition liquidationOnlyCondition, TriggerCondition autoLiquidationCondition)
		{
			return Create(0, name, enabled, exemption, scope, exitMethod, personal, automatic, automaticClear, 0, warningCondition, liquidationOnlyCondition, autoLiquidationCondition);
		}

		internal static Rule Create(int id, string name, bool enabled, bool exemption, RuleScope scope, ExitMethodDescription exitMethod, bool personal, bool automatic, bool automaticClear, int userCategoryID, TriggerCondition warningCondition, TriggerCondition liquidationOnlyCondition, TriggerCondition autoLiquidationCondition)
		{
			return new Rule(id, name)
			{
				Enabled = enabled,
				Exemption = exemption,
				Scope = scope,
				ExitMethod = exitMethod,
				Personal = personal,
				Automatic = automatic,
				AutomaticClear = automaticClear,
				WarningCondition = warningCondition,
				LiquidationOnlyCondition = liquidationOnlyCondition,
				AutoLiquidationCondition = autoLiquidationCondition,
				UserCategoryID = userCategoryID
			};
		}

		/// <summary>
		/// Scope and ExitMethod are read without null checks, so both must be set; missing
		/// conditions or strategy become null fields. SendRule then fills in the ID and GUID it
		/// needs.
		/// </summary>
		internal Data.Rule Serialize()
		{
			return new Data.Rule
			{
				AutoLiquidationCondition = AutoLiquidationCondition?.Text,
				Enabled = Enabled,
				Exemption = Exemption,
				ExitMethod = ExitMethod.Method,
				ID = ID,
				LiquidationOnlyCondition = LiquidationOnlyCondition?.Text,
				Name = Name,
				Personal = Personal,
				PreFilterAccount = Scope.PreFilterAccount,
				PreFilterTrader = Scope.PreFilterTrader,
				Scope = Scope.Scope,
				SelectedAccounts = Scope.SelectedBalances?.Serialize(),
				StepByStep = ExitMethod.StepByStep,
				StrategyName = ExitMethod.ExitStrategy?.Name,
				StrategyParameters = ExitMethod.ExitStrategy?.Parameters,
				WarningCondition = WarningCondition?.Text,
				Automatic = Automatic,
				AutomaticClear = AutomaticClear
			};
		}

		public override string ToString()
		{
			// Falls back to the numeric ID when Name is null; an empty name is still returned as
			// is.
			return Name ?? ID.ToString();
		}
	}

	// List of monitoring rules
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RuleList : NamedList<Rule>
	{
	}

	// Represents a condition for monitoring rule
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class TriggerCondition
	{
		public string Text { get; private set; }

		/// <summary>
		/// Holds the expression text as given; nothing here parses or validates it.
		/// </summary>
		public static TriggerCondition Create(string expressionText)
		{
			return new TriggerCondition { Text = expressionText };
		}
	}

	// Represents description of scope for monitoring rule
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RuleScope
	{
		internal RuleScope(Data.Scope scope, string preFilterAccount, string preFilterTrader, BalanceGroupList selectedBalances)
		{
			Scope = scope;
			PreFilterAccount = preFilterAccount;
			PreFilterTrader = preFilterTrader;
			SelectedBalances = selectedBalances;
		}
		public Data.Scope Scope { get; private set; }
		public string PreFilterAccount { get; private set; }
		public string PreFilterTrader { get; private set; }
		public BalanceGroupList SelectedBalances { get; private set; }

		/// <summary>
		/// Sets only the account pre-filter, with an empty selection, so the scope is Accounts with
		/// the given expression.
		/// </summary>
		public static RuleScope CreateAnyAccount(string expression)
		{
			return new RuleScope(Data.Scope.Accounts, expression, null, new BalanceGroupList());
		}

		public static RuleScope CreateAnyTrader(string expression)
		{
			// Mirror of CreateAnyAccount: only the trader pre-filter is set.
			return new RuleScope(Data.Scope.Traders, null, expression, new BalanceGroupList());
		}

		public static RuleScope CreateSelectedAccounts(IEnumerable<BalanceGroup> balanceGroups)
		{
			// The listed groups are copied into a new list, and both pre-filters stay null for a
			// Selection scope.
			var group = new BalanceGroupList();
			group.AddRange(balanceGroups);
			return new RuleScope(Data.Scope.Selection, null, null, group);
		}
	}

	// Represents description of exit "method" that will be applied to warned accounts. Could be "simle" or "strategy"
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ExitMethodDescription
	{
		internal ExitMethodDescription(Data.ExitMethod method, bool stepByStep, string strategyName, string strategyParameters)
		{
			Method = method;
			StepByStep = stepByStep;
			// With a null strategy name no ExitStrategy is created, which is how CreateBasicExit
			// yields a basic exit with none.
			if (strategyName != null) ExitStrategy = new ExitStrategyDescription(strategyName, strategyParameters);
		}

		public Data.ExitMethod Method { get; private set; }
		public bool StepByStep { get; private set; }
		public ExitStrategyDescription ExitStrategy { get; private set; }

		public static ExitMethodDescription CreateBasicExit(bool stepByStep)
		{
			return new ExitMethodDescription(Data.ExitMethod.Basic, stepByStep, null, null);
		}

		public static ExitMethodDescription CreateStrategyExit(bool stepByStep, string strategyName, string strategyParameters)
		{
			return new ExitMethodDescription(Data.ExitMethod.Strategy, stepByStep, strategyName, strategyParameters);
		}
	}

	// Represents description of Exit Strategy to use
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ExitStrategyDescription
	{
		internal ExitStrategyDescription(string name, string parameters)
		{
			Name = name;
			Parameters = parameters;
		}

		public string Name { get; private set; }
		public string Parameters { get; private set; }
	}

	// Represents a monitoring signal on server
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Signal : IDObject
	{
		internal Signal(
			int id,
			Rule rule,
			Data.Level level,
			BalanceGroup balanceGroup,
			string reason,
			string comment,
			Data.SignalStatus status,
			DateTime statusChangeTimestamp,
			DateTime creationTimestamp,
			string owner
		) : base(id)
		{
			BalanceGroup = balanceGroup;
			Rule = rule;
			Reason = reason;
			Level = level;
			Comment = comment;
			Status = status;
			StatusChangeTimestamp = statusChangeTimestamp;
			CreationTimestamp = creationTimestamp;
			Owner = owner;
		}

		// Rule that triggered this violation
		public Rule Rule { get; private set; }

		// Identification of trigger
		public Data.Level Level { get; private set; }

		// Description of account(s) in violation
		public BalanceGroup BalanceGroup { get; private set; }

		// Reason for limit update
		public string Reason { get; private set; }

		// Description of operation (I.e. 'liquidate part of account') - system
		public string Comment { get; private set; }

		// Status of work with violation
		public string Owner { get; private set; }
		public Data.SignalStatus Status { get; private set; }
		public DateTime StatusChangeTimestamp { get; private set; }
		public DateTime CreationTimestamp { get; private set; }

		// Methods

		public override string ToString() => $"{BalanceGroup} ({Reason})";

		internal Data.Signal Serialize()
		{
			// The ID and Owner are not sent, and both timestamps are replaced by the current UTC
			// time rather than the stored values.
			return new Data.Signal { BalanceGroup = BalanceGroup.Serialize(), Comment = Comment, CreationTimestamp = DateTime.UtcNow, Level = Level, Reason = Reason, RuleID = Rule.ID, Status = Status, StatusChangeTimestamp = DateTime.UtcNow };
		}

		public static Signal CreateNew(Rule rule, Data.Level level, BalanceGroup balanceGroup, string reason, string comment)
		{
			// A new signal starts with ID 0, status JustTriggered, no owner and both timestamps at
			// now, which meets SendSignal's checks once its rule has an ID.
			return new Signal(0, rule, level, balanceGroup, reason, comment, Data.SignalStatus.JustTriggered, DateTime.UtcNow, DateTime.UtcNow, null);
		}

		/// <summary>
		/// Called from Monitor when a SignalStatusChange for this signal's ID is processed.
		/// </summary>
		internal void Update(string owner, Data.SignalStatus signalStatus, DateTime statusChangeTimestamp)
		{
			Owner = owner;
			Status = signalStatus;
			StatusChangeTimestamp = statusChangeTimestamp;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class SignalList : IDList<Signal>
	{
	}
}
