/*
 * Post-allocation message types: a PostAllocationInstructions entity, whose ID doubles as the
 * order ID, holds instructions per contract, each with a block of account/weight pairs and an
 * allocation rule. CreateAllocationBlock turns such a block into an AllocationBlock.
 */
namespace TORLAFEN.Data
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	using ProtoSharp.Core;

	public class ExternalAccount
	{
		[Tag( 1 )]
		public string Spec;

		[Tag( 2 )]
		public int CHID;

		[Tag( 3 )]
		public string FirmID;
	}

	public class PostAllocationPair
	{
		[Tag( 1 )]
		public int AccountID;

		[Tag( 2 )]
		public int Weight;

		[Tag( 3 )]
		public int ChildOrderID;

		[Tag( 4 )]
		public double AllocationPrice;

		[Tag( 5 )]
		public ExternalAccount ExternalAccount;
	}

	public class PostAllocationRequest
	{
		[Tag( 1 )]
		public int OrderID;

		[Tag( 2 )]
		public PostAllocationInstruction Instruction;

		[Tag( 3 )]
		public PostAllocationCheckResult CheckResult;
	}

	public class PostAllocationBlock
	{
		[Tag( 1 )]
		public List<PostAllocationPair> AllocationMap;

		[Tag( 2 )]
		public AllocationRule AllocationRule;

		/// <summary>
		/// Copies only AccountID, ChildOrderID and Weight of each pair; AllocationPrice and
		/// ExternalAccount are dropped from the result.
		/// </summary>
		public AllocationBlock CreateAllocationBlock()
		{
			// The map is built into a new List, so later edits to it leave AllocationMap
			// untouched; the name is always "PostAllocation".
			return new AllocationBlock
				       {
							Name = "PostAllocation",
							AllocationRule = this.AllocationRule,
							AllocationMap = new List< AllocationPair >( Tools.Convert( AllocationMap, am => new AllocationPair
								                                                                        {
									                                                                        AccountID = am.AccountID,
									                                                                        ChildOrderID = am.ChildOrderID,
									                                                                        Weight = am.Weight
								                                                                        } ) )
				       };
		}
	}

	public class PostAllocationInstruction
	{
		[Tag( 1 )]
		public int ContractID;

		[Tag( 2 )]
		public PostAllocationBlock AllocationBlock;
	}

	public class PostAllocationInstructions : IDEntity
	{
		[Tag( 2 )]
		public List< PostAllocationInstruction > Instructions;

		/// <summary>
		/// Read-only alias for the inherited ID with no field of its own.
		/// </summary>
		public int OrderID
		{
			get
			{
				return ID;
			}
		}
	}
}
