/*
 * Plain data holder with identifying strings, linked Telefone and Endereco objects and a list of
 * Vendedor entries; it has no behaviour of its own.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
   public class Filial
    {
       /// <summary>
       /// Defaults to Guid.Empty when never assigned.
       /// </summary>
       public System.Guid ID { get; set; }
       public string Codigo { get; set; }
       public string Matriz { get; set; }
       public string Nome { get; set; }
       public string NomeCompleto { get; set; }
       public string CNPJ { get; set; }
       public string IE { get; set; }
       public string InscricaoEstadual { get; set; }
       public string InscricaoMunicipal { get; set; }
       /// <summary>
       /// Virtual, as are the two members below, so a derived class can override them.
       /// </summary>
       public virtual Telefone Telefone { get; set; }
       public virtual Endereco Endereco { get; set; }
       /// <summary>
       /// Null until assigned, since nothing here creates the list.
       /// </summary>
       public virtual System.Collections.Generic.List<Vendedor> Gerentes { get; set; }
   }
}
