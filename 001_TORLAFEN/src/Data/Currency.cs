namespace TORLAFEN.Data
{
	public class Currency : BaseID, INameKey
	{
		public string Name;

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
