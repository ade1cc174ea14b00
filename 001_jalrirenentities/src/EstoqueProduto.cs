/*
 * Plain data holder with identifying strings, two optional timestamps, an integer count and a list
 * of EstoqueTamanho entries; it has no behaviour of its own.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
   public class EstoqueProduto
    {
       public string Produto { get; set; }
       public string CorProduto { get; set; }
       /// <summary>Cor.</summary>
       public string Cor { get; set; }
       /// <summary>UltimaEntrada.</summary>
       public System.Nullable<System.DateTime> UltimaEntrada { get; set; }
       /// <summary>
       /// Nullable, so an unset date stays null.
       /// </summary>
       public System.Nullable<System.DateTime> UltimaSaida { get; set; }
       public int Quantidade { get; set; }
       /// <summary>
       /// Null until a caller assigns it, so check before iterating.
       /// </summary>
       public System.Collections.Generic.List<EstoqueTamanho> EstoqueTamanhos { get; set; }

   }
}
