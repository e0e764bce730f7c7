/*
 * Packs a completed margin calculation response into a one-element array for execute.
 */
namespace TORLAFEN.API.Remoting
{
   internal class ReDelegateOnMarginCalculationCompletedEvent : ReDelegate
	{
      public void Slot(TORLAFEN.API.MarginCalculator.MarginCalculatorResponse response)
      {
         this.execute(new object[] { response });
      }
	}
}
