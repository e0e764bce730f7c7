/*
 * Currency entry whose Name serves both as its INameKey key and as its ToString text.
 */
namespace TORLAFEN.Data
{
	public class Currency : NamedEntity, INameKey
	{
		public string Key
		{
			get { return Name; }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
