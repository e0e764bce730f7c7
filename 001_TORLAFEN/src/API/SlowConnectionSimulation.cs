/*
 * Settings that PriceStreamOnNewMessage reads to pause after price messages when enabled.
 */
using System;
namespace TORLAFEN.API
{
  class SlowConnectionSimulation
  {
    public bool Enabled = false;
    public TimeSpan Timeout = TimeSpan.FromMilliseconds(1000);
  }
}
