/*
 * Declares saving and listing ContatoEndereco records, with listing done per Cliente.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IContato
    {
        void Save(ContatoEndereco contatoEndereco);
        List<ContatoEndereco> GetAll(Cliente cliente);
    }
}
