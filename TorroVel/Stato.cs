namespace TorroVel
{
	/// <summary>
	/// One state of a multi-state gallery.
	/// </summary>
	public class Stato
	{
		/// <summary>
		/// Path
		/// </summary>
		/// <value>The path.</value>
		public string Path { get; set; }
		/// <summary>
		/// Nome
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set;}
		/// <summary>
		/// Path zoom
		/// </summary>
		/// <value>The zoom path.</value>
		public string ZoomPath { get; set;}
	}
}
