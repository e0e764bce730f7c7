/*
 * Packs an account whose portfolio margin changed for inherited execute.
 */
namespace TORLAFEN.API.Remoting
{
   internal class ReDelegateOnPortfolioMarginChangedEvent : ReDelegate
	{
      public void Slot(TORLAFEN.API.Account account)
      {
         this.execute(new object[] { account });
      }
	}
}
