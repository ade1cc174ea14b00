namespace jalriren.entities.support
{
    /// <summary>
    /// Página de um resultado paginado: número da página, tamanho e total de registros.
    /// </summary>
    public class Paging
    {
        public Paging(int page, int pageSize, int total)
        {
            Page = page;
            PageSize = pageSize;
            Total = total;
        }

        public int Page { get; set; }
        public int PageSize { get; set; }
        public int Total { get; set; }
    }
}
