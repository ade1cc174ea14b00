/*
 * Plain data holder; both lists stay null until assigned, as no constructor creates them.
 */
using System.Collections.Generic;

namespace jalriren.entities
{
    public class RetornoMotorPromocao
    {
        public List<string> Descricoes { get; set; }

        /// <summary>
        /// Stored as strings, so callers must parse DescontoPedido and Acrescimo before any
        /// arithmetic.
        /// </summary>
        public string DescontoPedido { get; set; }

        public string idPromocao { get; set; }

        public string Brinde { get; set; }

        public string Acrescimo { get; set; }

        public List<RetornoMotorPromocaoProdutos> DescontoProdutos { get; set; }
    }
}
