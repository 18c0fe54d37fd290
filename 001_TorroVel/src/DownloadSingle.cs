/*
 * Pairs a Download with a flag marking whether it is an update.
 */
namespace TorroVel
{
    public class DownloadSingle
    {
        public bool Update { get; set; }

        public Download Download { get; set; }

        public DownloadSingle() 
        {
        }
    }
}
