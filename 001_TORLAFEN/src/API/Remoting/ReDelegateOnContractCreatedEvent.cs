/*
 * Packs request ID and contract into an object array for the inherited execute.
 */
using System;

namespace TORLAFEN.API.Remoting
{
   internal class ReDelegateOnContractCreatedEvent : ReDelegate
	{
      public void Slot(System.Int32 requestID, TORLAFEN.API.Contract contract)
      {
         this.execute(new object[] { requestID, contract });
      }
	}
}
