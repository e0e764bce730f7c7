/*
 * Plain field records describing a base contract; TraderBaseContract2 adds ContractKind and
 * CompoundType, and ObjectBase.ToString lists every field.
 */
using System;

namespace TORLAFEN.Data
{
	public class TraderBaseContract : ObjectBase
	{
		public int ID;
		public string Symbol;
		public string Description;
		public int CurrencyID;
		public int ExchangeID;
		public int PriceFormat;
		public int PriceMultiplier;
    public int GroupID;
    public ContractType Type;
    public TimeSpan StartTime;
    public TimeSpan StopTime;
    public double ContractSize;
	}
	
	class TraderBaseContract2 : TraderBaseContract
	{
		public ContractKind ContractKind;
		public CompoundType CompoundType;
	}
}
