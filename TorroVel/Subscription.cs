/*
 * Plain data holder describing a purchasable item: name, id, price, description.
 */
namespace TorroVel
{
	public class Subscription
	{
		public string Nome;
		public string IapID;
		public string Prezzo;
		public string Descrizione;
	}
}
