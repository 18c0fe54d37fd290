using System.Xml.Linq;

namespace TorroVel
{
	/// <summary>
	/// The page object of a animazione tag. The host acts on the tag; nothing of it is read here.
	/// </summary>
	public class Animazione
	{
		public Animazione (XElement node)
		{
		}
	}
}
