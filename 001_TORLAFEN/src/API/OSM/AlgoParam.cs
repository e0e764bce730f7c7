using System;

namespace TORLAFEN.API.OSM
{
   /// <summary>
   /// Implementation of <see cref="IAlgoParam"/>.
   /// </summary>
   /// <seealso cref="AlgoParams"/>
   public class AlgoParam : IAlgoParam
   {
      /// <summary>
      /// Every typed value is kept as one string. The typed getters parse it again, so reading it
      /// as a different type than it was written can throw.
      /// </summary>
      string _value;

      internal AlgoParam(string name)
      {
         // Rejects a null or empty name before anything else runs, so every instance has a usable
         // key for AlgoParams.
         Strings.CheckStringArgNotEmpty(name, "name");
         Name = name;
      }

      /// <summary>
      /// Instantiates an algorithm param with integer value.
      /// </summary>
      /// <param name="name">Param name.</param>
      /// <param name="value">Param value.</param>
      public AlgoParam(string name, int value)
         : this(name)
      {
         IntValue = value;
      }

      /// <summary>
      /// Instantiates an algorithm param with long value.
      /// </summary>
      /// <param name="name">Param name.</param>
      /// <param name="value">Param value.</param>
      public AlgoParam(string name, long value)
         : this(name)
      {
         LongValue = value;
      }

      /// <summary>
      /// Instantiates an algorithm param with double value.
      /// </summary>
      /// <param name="name">Param name.</param>
      /// <param name="value">Param value.</param>
      public AlgoParam(string name, double value)
         : this(name)
      {
         DoubleValue = value;
      }

      /// <summary>
      /// Instantiates an algorithm param with boolean value.
      /// </summary>
      /// <param name="name">Param name.</param>
      /// <param name="value">Param value.</param>
      public AlgoParam(string name, bool value)
         : this(name)
      {
         BoolValue = value;
      }

      /// <summary>
      /// Instantiates an algorithm param with string value.
      /// </summary>
      /// <param name="name">Param name.</param>
      /// <param name="value">Param value.</param>
      public AlgoParam(string name, string value)
         : this(name)
      {
         StringValue = value;
      }

      /// <summary>
      /// Instantiates an algorithm param with datetime value.
      /// </summary>
      /// <param name="name">Param name.</param>
      /// <param name="value">Param value.</param>
      public AlgoParam(string name, DateTime value)
         : this(name)
      {
         DateTimeValue = value;
      }

      /// <summary>
      /// Param name.
      /// </summary>
      public string Name
      {
         get;
         internal set;
      }

      /// <summary>
      /// Param integer value.
      /// </summary>
      public int IntValue
      {
         // int.Parse throws on a null _value, for example on an instance that was created by name
         // only and never given a value.
         get { return Info.DataDomain.UnformatIntValue(_value); }
         set { _value = Info.DataDomain.FormatIntValue(value); }
      }

      /// <summary>
      /// Param long value.
      /// </summary>
      public long LongValue
      {
         get { return Info.DataDomain.UnformatLongValue(_value); }
         set { _value = Info.DataDomain.FormatLongValue(value); }
      }

      /// <summary>
      /// Param double value.
      /// </summary>
      public double DoubleValue
      {
         get { return Info.DataDomain.UnformatDoubleValue(_value); }
         set { _value = Info.DataDomain.FormatDoubleValue(value); }
      }

      /// <summary>
      /// Param boolean value.
      /// </summary>
      public bool BoolValue
      {
         get { return Info.DataDomain.UnformatBoolValue(_value); }
         set { _value = Info.DataDomain.FormatBoolValue(value); }
      }

      /// <summary>
      /// Param string value.
      /// </summary>
      public string StringValue
      {
         get { return Info.DataDomain.UnformatStringValue(_value); }
         set { _value = Info.DataDomain.FormatStringValue(value); }
      }

      /// <summary>
      /// Param datetime value.
      /// </summary>
      public DateTime DateTimeValue
      {
         get { return Info.DataDomain.UnformatDateTimeValue(_value); }
         // DateTime values are stored as their tick count. For example, 0001-01-02 00:00 is stored
         // as "864000000000". The DateTimeKind is not kept.
         set { _value = Info.DataDomain.FormatDateTimeValue(value); }
      }

      /// <summary>
      /// Clones this instance. The cloned instance may be freely modified without affecting
      /// the original instance.
      /// </summary>
      public AlgoParam Clone()
      {
         // The clone copies the stored string; strings are immutable, so changing the clone never
         // affects the original.
         AlgoParam clone = new AlgoParam(Name) { _value = _value };
         return clone;
      }

      /// <summary>
      /// Returns the param as name=value.
      /// </summary>
      public override string ToString()
      {
         // The raw stored form is shown, so DateTime values appear as ticks.
         return Name + "=" + _value;
      }
   }
}
