using System.Xml.Linq;

namespace TorroVel
{
	/// <summary>
	/// The page object of a appFunc tag. The host acts on the tag; nothing of it is read here.
	/// </summary>
	public class AppFunc
	{
		public AppFunc (XElement node)
		{
		}
	}
}
