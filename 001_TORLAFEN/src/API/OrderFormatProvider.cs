/*
 * Formats an order draft as text: the format string picks one field (side, quantity, contract,
 * fill amounts, order type, prices or a flag), and an optional trailing letter changes its case.
 * GetFormat returns this object when asked for an ICustomFormatter, so string formatting calls
 * Format with each placeholder's format text.
 */
using System;
using System.Globalization;

namespace TORLAFEN.API
{
	#region format helpers

	internal class OrderFormatProvider : IFormatProvider, ICustomFormatter {
		public string Format(string format, object arg, IFormatProvider formatProvider) {
			OrderDraft o = arg as OrderDraft;
			if(o == null)
				throw new ArgumentException();

			// A null or empty format falls back to G, the order's own text.
			if(string.IsNullOrEmpty(format))
				format = "G";

			format = format.ToUpper();
			string res;

			char? opt = null;

			// Only a three-letter form such as "FGU" takes its third letter as the case option.
			if(format.StartsWith("FG")) {
				res = o.Version.GetFlag();
				if(format.Length == 3) {
					opt = format[2];
				}
			} else {
				char f = format[0];

				// For other codes the second letter is the case option, so "QU" gives the quantity
				// in upper case.
				opt = (format.Length > 1 ? (char?) format[1] : null);

				switch(f) {
					case 'G':
						// G returns the order's own general text.
						return o.ToString();
					case 'S':
						res = o.Contract != null ? Strings.FormatSide(o.Contract, o.Side) : o.Side.ToString();
						break;
					case 'Q':
						res = Strings.FormatQuantity(o.Contract, o.Quantity);
						break;
					case 'C':
						Contract c = o.Contract != null || o.CustomCompound == null ? o.Contract : o.CustomCompound.ToContract();
						res = c != null ? c.ToString() : string.Empty;
						break;
					case 'E':
						res = o.Version.GetTypePriceString();
						break;
					case 'F':
						res = Strings.FormatQuantity(o.Contract, o.Order.Fills.TotalQuantity);
						break;
					case 'L':
						// Remaining quantity is the ordered quantity minus the total filled so
						// far.
						res = Strings.FormatQuantity(o.Contract, o.Quantity - o.Order.Fills.TotalQuantity);
						break;
					case 'T':
						res = o.Version.GetOrderType();
						break;
					case 'P':
						// For P the second letter picks the price: "P" or "P1" gives the first,
						// "P2" the second, and any other letter, including U, L or T, throws.
						if(opt == null || opt.Value == '1') {
							res = o.Version.GetFirstPrice();
						} else if(opt.Value == '2') {
							res = o.Version.GetSecondPrice();
						} else {
							throw new FormatException(String.Format("The {0} format string is not supported.",format));
						}
						break;
					case '2':
						res = o.Version.GetSecondPrice();
						break;
					default:
						throw new FormatException(String.Format("The {0} format string is not supported.",format));
				}
			}

			// Letters other than U, L and T leave the text unchanged.
			if(opt != null) {
				switch(opt.Value) {
					case 'U':
						res = res.ToUpper();
						break;
					case 'L':
						res = res.ToLower();
						break;
					case 'T':
						TextInfo tf = CultureInfo.CurrentCulture.TextInfo;
						res = tf.ToTitleCase(res);
						break;
				}
			}
			
			return res;
		}

		public object GetFormat(Type formatType) {
			return formatType == typeof (ICustomFormatter) ? this : null;
		}
	}

	#endregion
}
