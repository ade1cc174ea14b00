/*
 * Plain data holder for a carrier: ID, code, short and full names, CNPJ and IE, address, phone and
 * email, with no checks of its own.
 */
using System;

namespace jalriren.entities
{
    public class Transportadora
    {
        public Guid ID { get; set; }
        public String Codigo { get; set; }
        public String Nome { get; set; }
        public String NomeCompleto { get; set; }
        public String CNPJ { get; set; }
        public String IE { get; set; }
        public Endereco Endereco { get; set; }
        public Telefone Telefone { get; set; }
        public String Email { get; set; }
    }
}
