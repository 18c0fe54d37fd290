/*
 * Holds one in-document search hit: an article, its match count and page numbers.
 */
namespace TorroVel
{
	public class SearchDocResult
	{
		public Articolo Articolo { get; set; }
		public int Count { get; set; }
		public int Pagina { get; set; }
		public string PaginaAbs { get; set; }

		public SearchDocResult ()
		{
		}
	}
}
