/*
 * Reads and writes a client's contact addresses in CONTATO_ENDERECO through a Manager built from
 * the current HTTP context. GetAll first checks whether the client has a contact code. If it has
 * none, GetAll builds a main address from the client's own address and passes it to Save, which
 * updates or inserts the row and links the client record. GetAll then selects the client's address
 * rows and maps them with ConvertData. Every text value is placed inside quoted SQL literals after
 * Escape doubles its single quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class Contato : IContato
    {
        private readonly Manager _manager;
        /// <summary>
        /// Used by GetAll as a derived table filtered by codigo_contato, so its columns must
        /// include everything ConvertData reads.
        /// </summary>
        private string queryAll = "select * from CONTATO_ENDERECO";

        /// <summary>
        /// Passes HttpContext.Current to Manager, and that value is null when no web request is
        /// running.
        /// </summary>
        public Contato()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public List<ContatoEndereco> GetAll(entities.Cliente cliente)
        {

            if (cliente.CodigoContato == null)
            {
                // Address lines map by position: Linha1 becomes Logradouro, Linha2 Numero and
                // Linha3 Complemento. Endereco, Cidade and Estado must be non-null here or this
                // initializer throws.
                var c = new ContatoEndereco
                {
                    Bairro = cliente.Endereco.Bairro,
                    CEP = cliente.Endereco.CEP,
                    Cidade = cliente.Endereco.Cidade.Nome,
                    CodigoContato = cliente.Codigo,
                    Complemento = cliente.Endereco.Linha3,
                    Descricao = "Principal",
                    IDEndereco = 1,
                    Logradouro = cliente.Endereco.Linha1,
                    Numero = cliente.Endereco.Linha2,
                    Pais = "BR",
                    Principal = true,
                    UF = cliente.Endereco.Estado.Sigla
                };
                // Besides the address, Save sets CLIENTES_VAREJO.CODIGO_CONTATO to the first 8
                // characters of cliente.Codigo.
                Save(c);
            }

            // Filters by cliente.Codigo rather than CodigoContato, which matches the code under
            // which the main address was just saved.
            var query = $@"select * from 
                            ({queryAll}) as sub where codigo_contato = '{Escape(cliente.Codigo)}'";

            return ConvertData(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Maps each DataRow by column name. ID_Endereco must parse as an int or int.Parse throws.
        /// Pais is always BR whatever the table holds, and Principal is not read from the row.
        /// </summary>
        public List<ContatoEndereco> ConvertData(TableControl data)
        {
            var list = data.DataTable.Select().ToList().Select(item => new ContatoEndereco
            {
                Bairro = item["Bairro"].ToString(),
                CEP = item["CEP"].ToString(),
                Cidade = item["Cidade"].ToString(),
                CodigoContato = item["Codigo_Contato"].ToString(),
                Complemento = item["Complemento"].ToString(),
                Descricao = item["Desc_Endereco"].ToString(),
                IDEndereco = int.Parse(item["ID_Endereco"].ToString()),
                Logradouro = item["Logradouro"].ToString(),
                Numero = item["Numero"].ToString(),
                Pais = "BR",
                UF = item["UF"].ToString()
            }).ToList();
            return list;
        }

        /// <summary>
        /// One SQL batch. It first updates the row matching CODIGO_CONTATO and ID_ENDERECO. If that
        /// changed nothing and the contact has no rows at all, it inserts one. Last, it updates
        /// CLIENTES_VAREJO. Because the insert only runs when no rows exist for the contact, the
        /// isnull subquery yields 0 and the new ID_ENDERECO is 1. A miss on a contact that already
        /// has other rows inserts nothing.
        /// </summary>
        public void Save(ContatoEndereco contatoEndereco)
        {
            // CodigoContato fills {9}, {11}, {12}, {23} and {24}. {10} takes IDEndereco unescaped,
            // and {22} takes 1 or 0 for Principal.
            var update = string.Format(@"update contato_endereco set
		                [DESC_ENDERECO] = '{0}',[PAIS] = '{1}',[CEP] = '{2}'
                        ,[BAIRRO] = '{3}',[CIDADE] = '{4}',[COMPLEMENTO] = '{5}',[NUMERO] = '{6}'
		                ,[LOGRADOURO] = '{7}' ,[UF] = '{8}'
		                where CODIGO_CONTATO = '{9}' and ID_ENDERECO = '{10}'
		                if(@@ROWCOUNT = 0 AND NOT EXISTS (SELECT 1 FROM CONTATO_ENDERECO WHERE Codigo_Contato = '{11}' ))
		                begin 
		                INSERT INTO [CONTATO_ENDERECO]
                           (
                               [CODIGO_CONTATO],[DESC_ENDERECO],[PAIS],
                               [CEP],[BAIRRO],[CIDADE],[COMPLEMENTO],
                               [NUMERO],[LOGRADOURO] ,[UF],[PRINCIPAL],
                                [ID_ENDERECO]
                            )
                            VALUES
                            (
                               '{12}','{13}','{14}',
                               '{15}','{16}','{17}','{18}',
                               '{19}','{20}','{21}','{22}',
                                isnull( (select top 1 id_endereco from CONTATO_ENDERECO where CODIGO_CONTATO = '{11}' order by ID_ENDERECO desc), 0) + 1
                            )
                            end
                            update CLIENTES_VAREJO set CODIGO_CONTATO = substring( '{23}', 1, 8 ) where CODIGO_CLIENTE = '{24}'
                            ", Escape(contatoEndereco.Descricao), Escape(contatoEndereco.Pais), Escape(contatoEndereco.CEP),Escape(contatoEndereco.Bairro), Escape(contatoEndereco.Cidade), Escape(contatoEndereco.Complemento), Escape(contatoEndereco.Numero),
                             Escape(contatoEndereco.Logradouro), Escape(contatoEndereco.UF), Escape(contatoEndereco.CodigoContato), contatoEndereco.IDEndereco, Escape(contatoEndereco.CodigoContato), Escape(contatoEndereco.CodigoContato),
                              Escape(contatoEndereco.Descricao), Escape(contatoEndereco.Pais), Escape(contatoEndereco.CEP),Escape(contatoEndereco.Bairro), Escape(contatoEndereco.Cidade), Escape(contatoEndereco.Complemento), Escape(contatoEndereco.Numero),
                             Escape(contatoEndereco.Logradouro), Escape(contatoEndereco.UF), contatoEndereco.Principal ? "1" : "0", Escape(contatoEndereco.CodigoContato),Escape(contatoEndereco.CodigoContato));

            _manager.SqlExecute(update);
        }

        /// <summary>
        /// Doubles single quotes so O'Hara becomes O''Hara inside a quoted literal. Null input
        /// returns null, which string.Format writes as empty text.
        /// </summary>
        private static string Escape(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
    }
}
