/*
 * Packs a deal quote update into an array for execute.
 */
namespace TORLAFEN.API.Remoting
{
   internal class ReDelegateOnDealQuoteUpdatedEvent : ReDelegate
	{
      public void Slot(TORLAFEN.API.DealQuote dealQuote)
      {
         this.execute(new object[] { dealQuote });
      }
	}
}
