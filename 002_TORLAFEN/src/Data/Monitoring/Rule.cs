/*
 * Holds one monitoring rule as tagged fields with no behavior of its own: ownership and priority,
 * a filter choosing which accounts it covers, the exit action and strategy to run, and three
 * condition strings for warning, liquidation-only and automatic liquidation.
 */
namespace TORLAFEN.Data.Monitoring
{
	using System;
	using System.ComponentModel;

	using ProtoSharp.Core;

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class Rule : IDEntity
	{
		[Tag( 2 )]
		public string Name;

		[Tag(10)]
		public bool Enabled;

		[Tag(11)]
		public bool Exemption;

		[Tag(12)]
		public int Priority;

		[Tag(13)]
		public int OwnerUserID;

		[Tag( 14 )]
		public int OwnerUserCategoryID;

		[Tag( 15 )]
		public bool Personal;

		#region Filter

		[Tag(20)]
		public Scope Scope;

		[Tag(21)]
		public string PreFilterAccount;

		[Tag(22)]
		public string PreFilterTrader;

		/// <summary>
		/// IDs of the accounts seperated by semicolon
		/// </summary>
		[Tag(23)]
		public string SelectedAccounts;

		#endregion

		#region Actions

		[Tag(30)]
		public ExitMethod ExitMethod;

		[Tag(31)]
		public bool StepByStep;

		#region Strategies

		[Tag(40)]
		public string StrategyName;

		[Tag(41)]
		public string StrategyParameters;

		#endregion

		#endregion

		#region Conditions

		[Tag(50)]
		public string WarningCondition;

		[Tag(51)]
		public string LiquidationOnlyCondition;

		[Tag(52)]
		public string AutoLiquidationCondition;

		#endregion Conditions

		/// <summary>
		/// Tag numbers are grouped by section in bands (10s, 20s, 30s and so on) with gaps between
		/// them; a new field needs a number not used here, since each Tag number names one field.
		/// </summary>
		[Tag(60)]
		public DateTime ChangeTimestamp;

		[Tag(61)]
		public string GUID;

		[Tag( 62 )]
		public bool Automatic;

		/// <summary>
		/// Signals of the rule are cleared automatically once its conditions no longer hold.
		/// </summary>
		[Tag( 63 )]
		public bool AutomaticClear;
	}
}
