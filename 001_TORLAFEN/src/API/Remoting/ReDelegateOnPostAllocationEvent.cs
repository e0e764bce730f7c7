/*
 * Packs order, contract, allocation block and check result, in that order, into one object array
 * for the inherited execute.
 */
namespace TORLAFEN.API.Remoting
{
   internal class ReDelegateOnPostAllocationEvent : ReDelegate
	{
      public void Slot(TORLAFEN.API.Order order, TORLAFEN.API.Contract contract, 
         TORLAFEN.API.OSM.PostAllocationBlock allocationBlock, 
         TORLAFEN.Data.PostAllocationCheckResult result)
      {
         this.execute(new object[] { order, contract, allocationBlock, result });
      }
	}
}
