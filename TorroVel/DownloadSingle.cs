namespace TorroVel
{
	/// <summary>
	/// Wraps one download, with a flag telling whether its state should be updated.
	/// </summary>
	public class DownloadSingle
	{
		/// <summary>
		/// Se true aggiorna lo stato del download
		/// </summary>
		public bool Update { get; set; }
		/// <summary>
		/// Download singolo del vw_download_getone
		/// </summary>
		public Download Download { get; set; }

		public DownloadSingle ()
		{
		}
	}
}
