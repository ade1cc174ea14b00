/*
 * Plain data holder with three string properties and no behaviour.
 */
namespace jalriren.entities
{
   public class Estado
    {
       public string CodigoIBGE { get; set; }
       public string Sigla { get; set; }
       public string Nome { get; set; }
   }
}
