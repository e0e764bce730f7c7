namespace TORLAFEN.Data
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;

	using ProtoSharp.Core;

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class GtxOrderExtData : ExtendedData
	{
		[Tag( 10 )]
		public int MinQty;

		/// <summary>
		/// Максимальное количество контрактов, которое будет видно в стакане
		/// </summary>
		[Tag( 11 )]
		public int MaxFloor;

		/// <summary>
		/// Если истина, то ордер приоритетнее, чем другие ордера на той же ценовой точке, но зарегистрированные до него   
		/// </summary>
		[Tag( 12 )]
		public bool RightHand;

		[Tag( 13 )]
		public int MatchIncrement;

		/// <summary>
		/// Параметр определяет, в какой паре будет рассчитана цена пег-ордера.    
		/// </summary>
		[Tag( 14 )]
		public PegScope PegScope;
		
		[Tag( 15 )]
		public TriggerPriceType TriggerPriceType;
		
		[Tag( 16 )]
		public AvgPxLimitType AvgPxLimit;




		/// <summary>
		/// Parses "Name=Value;Name=Value" text keyed by public field names; unknown keys and pairs
		/// without '=' are skipped.
		/// </summary>
		public static GtxOrderExtData Parse( string stringParams )
		{
			var extData = new GtxOrderExtData();

			// Null or empty input yields an instance with all defaults.
			if ( string.IsNullOrEmpty( stringParams ) )
			{
				return extData;
			}

			// Keys must match field names exactly, case included.
			var key2Fields = typeof( GtxOrderExtData ).GetFields().ToDictionary( x => x.Name );

			foreach ( var keyValueParts in from p in stringParams.Split( ';' ) select p.Split( '=' ) )
			{
				if ( keyValueParts.Length < 2 )
				{
					continue;
				}

				var key = keyValueParts[0];
				// Text after a second '=' in one pair is dropped.
				var value = keyValueParts[1];

				FieldInfo f;
				if ( key2Fields.TryGetValue( key, out f ) )
				{
					try
					{
						if ( f.FieldType.IsEnum )
						{
							// Enums are read as their integer value, so the text must be numeric,
							// as Serialize writes it.
							f.SetValue( extData, int.Parse( value ) );
						}
						else
						{
							f.SetValue( extData, Convert.ChangeType( value, f.FieldType ) );
						}
					}
					catch ( Exception e )
					{
						// A bad value is logged and leaves that field at its default; parsing goes
						// on with the next pair.
						Log.WriteLine( Severity.Err, "Cannot parse GTX ext data: {0} {1}", stringParams, e );
					}
				}
			}

			return extData;
		}

		/// <summary>
		/// Writes every public field, enums as integers, so Parse can read the result back.
		/// </summary>
		public string Serialize()
		{
			var fields = typeof( GtxOrderExtData ).GetFields();
			return string.Join( ";", fields.Select( f =>
				{
					var value = f.GetValue( this );
					if (f.FieldType.IsEnum)
						value = (int)value;
					return f.Name + "=" + value;
				}).ToArray() );
		}
	}
}
