/*
 * Declares saving and reading ValeProduto records. Get takes no key, while ConsultarCartaoLocal
 * and AtualizarCartaoLocal address a record by an identifier plus codigoCartao; the update also
 * takes a decimal Valor.
 */
using jalriren.entities;

namespace jalriren.data
{
    public interface IValeProduto
    {
        ValeProduto Save(ValeProduto valeProduto);
        ValeProduto Get();
        ValeProduto ConsultarCartaoLocal(string identificador, string codigoCartao);
        ValeProduto AtualizarCartaoLocal(string identificadorCartao, string codigoCartao, decimal Valor);
    }
}
