/*
 * Two internal constants: a client events timer interval and the text "USD".
 */
namespace TORLAFEN.API
{
  internal class Consts
  {
    internal const int TORLAFENClientEventsTimerInterval = 10;
    internal const string TORLAFENClientUsdName = "USD";
  }
}
