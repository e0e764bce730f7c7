/*
 * Callback signature delivering the response of a completed margin calculation.
 */
using TORLAFEN.API.MarginCalculator;

namespace TORLAFEN.API
{
	public delegate void OnMarginCalculationCompletedEvent(MarginCalculatorResponse response);
}
