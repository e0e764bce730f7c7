/*
 * Holds a signed volume with a price and timestamp. From a position it nets long minus short, so
 * long 5 and short 2 give 3. It takes the long average price when net long, the short average when
 * net short, and zero when flat. Set(int, double) forces a zero price for zero volume and leaves
 * TimeStamp untouched.
 */
using System;

namespace TORLAFEN.API
{
  public class VolPrice : MarshalByRefObject
  {
    internal VolPrice()
    {
    }

    public VolPrice(int volume, double price)
    {
      Set(volume, price);
    }

    public int Volume { get; private set; }
    public double Price { get; private set; }
    public DateTime TimeStamp { get; private set; }

    internal void Set(int volume, double price)
    {
      Volume = volume;
      Price = Volume != 0 ? price : 0;
    }

    internal void Set(Data.Position position)
    {
      Volume = position.LongPosition - position.ShortPosition;
      Price = Volume > 0 ? position.AvgPriceLong : Volume < 0 ? position.AvgPriceShort : 0;
      TimeStamp = position.Timestamp;
    }

    internal void Clear()
    {
      Volume = 0;
      Price = 0;
      TimeStamp = DateTime.MinValue;
    }
  }
}
