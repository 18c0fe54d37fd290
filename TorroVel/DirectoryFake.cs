/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using TorroVel;

namespace TorroVel
{
	public class DirectoryFake
	{
		public DirectoryFake()
		{
			
		}
	}
}
