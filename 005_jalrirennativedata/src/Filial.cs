/*
 * Reads store (branch) records from CFilial rows flagged indicaloja = 1 and maps them into Filial
 * entities with phone, address, city and state. The Query property renames the columns to
 * lower-case names such as codigo_filial, and every public reader wraps it as a derived table and
 * filters on those names. ConvertData then reads them back by upper-case names, which works
 * because DataRow column lookup ignores case. Separate readers find the store named in the
 * parameter table, the store in the Manager's Config, managers of a business unit, a name search
 * done in memory, and the stores allowed as transfer targets.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    /// <summary>
    /// Implements IFilial using a Manager for the SQL and for the current store settings.
    /// </summary>
    public class Filial : IFilial
    {
        private Manager _manager;

        public Filial()
            : this(new Manager())
        {
        }
        public Filial(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles single quotes so the value can be placed inside a '...' literal, and turns null
        /// into an empty literal.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// One entity per row. The same UF and IBGE state code fill both Cidade.Estado and
        /// Endereco.Estado, and the state's Nome also receives the abbreviation. Bairro and city
        /// name come from the billing address columns, and the rest of the address comes from the
        /// delivery address columns.
        /// </summary>
        private List<jalriren.entities.Filial> ConvertData(TableControl source)
        {
            List<entities.Filial> retorno = source.DataTable.Select()
                .ToList()
                .Select(item => new entities.Filial
                {
                    ID = item["ID"].ToGuid(),
                    Codigo = item["CODIGO_FILIAL"]?.ToString().TrimEnd(),
                    Nome = item["FILIAL"]?.ToString().TrimEnd(),
                    NomeCompleto = item["RAZAO_SOCIAL"]?.ToString().TrimEnd(),
                    CNPJ = item["CGC_CPF"]?.ToString().TrimEnd(),
                    InscricaoEstadual = item["RG_IE"]?.ToString().TrimEnd(),
                    Telefone = new entities.Telefone
                    {
                        DDD = item["DDD1"]?.ToString().TrimEnd(),
                        Numero = item["TELEFONE1"]?.ToString().TrimEnd()
                    },
                    Endereco = new entities.Endereco
                    {
                        Linha1 = item["ENDERECO"]?.ToString().TrimEnd(),
                        Linha2 = item["NUMERO"]?.ToString().TrimEnd(),
                        Linha3 = item["COMPLEMENTO"]?.ToString().TrimEnd(),
                        Bairro = item["BAIRRO"]?.ToString().TrimEnd(),
                        Cidade = new entities.Cidade
                        {
                            Nome = item["CIDADE"]?.ToString().TrimEnd(),
                            CodigoIBGE = item["COD_MUNICIPIO_IBGE"]?.ToString().TrimEnd(),
                            Estado = new entities.Estado
                            {
                                Sigla = item["UF"]?.ToString().TrimEnd(),
                                Nome = item["UF"]?.ToString().TrimEnd(),
                                CodigoIBGE = item["COD_UF_IBGE"]?.ToString().TrimEnd()
                            }
                        },
                        Estado = new entities.Estado
                        {
                            Sigla = item["UF"]?.ToString().TrimEnd(),
                            Nome = item["UF"]?.ToString().TrimEnd(),
                            CodigoIBGE = item["COD_UF_IBGE"]?.ToString().TrimEnd()
                        },
                        CEP = item["CEP"]?.ToString().TrimEnd(),

                    }
                }).ToList();

            return retorno;
        }

        /// <summary>
        /// Single source projection for every reader. The isnull wrappers turn a missing IBGE code
        /// or UF into an empty string instead of NULL. The matriz column is projected only so that
        /// GetAllTransferencia can filter on it.
        /// </summary>
        private string Query
        {
            get
            {
                return @"
					select * from (
					select 
                            [Empresa.ID] as ID,
							[Empresa.Codigo] as codigo_filial,
							[Empresa.Nome] as filial,
							[Empresa.RazaoSocial] as razao_social,
							[Empresa.CNPJ] as cgc_cpf,
		                    [Empresa.Matriz.Nome] as matriz,
							[Empresa.InscricaoEstadual] as rg_ie,
							[Empresa.Telefones.Telefone.DDD] as ddd1, 
							[Empresa.Telefones.Telefone.Numero] as telefone1,
							[Empresa.EnderecoEntrega.Linha1] as endereco,
							[Empresa.EnderecoEntrega.Linha2] as numero,
							[Empresa.EnderecoEntrega.Linha3] as complemento,
							[Empresa.EnderecoCobranca.Bairro] as bairro,
							[Empresa.EnderecoCobranca.Cidade.Nome] as cidade,
							isnull([Empresa.EnderecoEntrega.Cidade.CodigoIBGE], '') as cod_municipio_ibge,
							isnull([Empresa.EnderecoEntrega.Estado.Sigla], '') as uf,
							isnull([Empresa.EnderecoEntrega.Estado.CodigoIBGE], '') as cod_uf_ibge,
							[Empresa.EnderecoEntrega.CEP] as cep
						from  CFilial
                             where indicaloja = 1
					) as filiais
					";
            }
        }

        public string GetQueryAll()
        {
            return Query;
        }

        /// <summary>
        /// The current store code is looked up in the parameter table under pos.filial.codigo and
        /// not taken from Config. Returns null when no store matches.
        /// </summary>
        public entities.Filial GetFilialCorrente()
        {
            string query = string.Format(@"select * from ({0}) as sub where codigo_filial = (
			select value from parameter where name = 'pos.filial.codigo')", Query);

            entities.Filial retorno = this.ConvertData(this._manager.SqlQuery(query)).FirstOrDefault();

            return retorno;
        }

        /// <summary>
        /// Exact code match. FirstOrDefault returns null for an unknown code.
        /// </summary>
        public entities.Filial Get(string codigoFilial)
        {
            string query = string.Format(@"select * from ({0}) as sub where codigo_filial = '{1}'", Query, EscapeSql(codigoFilial));

            entities.Filial retorno = this.ConvertData(this._manager.SqlQuery(query)).FirstOrDefault();

            return retorno;
        }

        public List<jalriren.entities.Filial> GetAll()
        {
            string query = string.Format(@"select * from ({0}) as sub", Query);

            List<entities.Filial> retorno = ConvertData(this._manager.SqlQuery(query));

            return retorno;
        }

        /// <summary>
        /// Managers are the sellers with no ManagerID in the business unit whose object code equals
        /// codigoFilial. Only code and name are read, and the name fills both Nome and
        /// NomeCompleto.
        /// </summary>
        public List<entities.Vendedor> GetGerentes(string codigoFilial)
        {
            string query = string.Format(@"select a1.code, a1.name 
									from Seller a
									join object a1 on a1.id = a.id
									join BusinessUnit b on b.id = a.BusinessUnitID
									join object b1 on b1.id = b.id
									where a.ManagerID is null and b1.code = '{0}'", EscapeSql(codigoFilial));

            TableControl source = this._manager.SqlQuery(query);

            List<entities.Vendedor> retorno = source.DataTable.Select()
                .ToList()
                .Select(item => new entities.Vendedor
                {
                    Codigo = item["code"]?.ToString().TrimEnd(),
                    Nome = item["name"]?.ToString().TrimEnd(),
                    NomeCompleto = item["name"]?.ToString().TrimEnd()
                }).ToList();

            return retorno;
        }

        /// <summary>
        /// Loads every store and then filters in memory with string.Contains, which is
        /// case-sensitive. It keeps the first 10 matches in the order GetAll returned them.
        /// </summary>
        public List<jalriren.entities.Filial> GetTopFilial(string chave)
        {
            return this.GetAll().Where(a => a.Nome.Contains(chave)).Take(10).ToList();
        }

        /// <summary>
        /// Shortcut for Get with the store code from the Manager's Config.
        /// </summary>
        public entities.Filial Get()
        {
            return this.Get(this._manager.Config.CodLoja);
        }
    

        /// <summary>
        /// With TransferenciaPorRedeLoja on, only stores whose matriz equals the configured
        /// NomeLoja are returned. The where clause is placed after the Query text and so filters
        /// its inner derived table: select * from (select ... as filiais where matriz = '...') as
        /// sub. With the flag off, every store is returned.
        /// </summary>
        public List<jalriren.entities.Filial> GetAllTransferencia()
        {
            string loja = "";

            if (this._manager.Config.TransferenciaPorRedeLoja)
            {
                loja = " where matriz = '" + EscapeSql(this._manager.Config.NomeLoja) + "'";
            }

            string query = string.Format(@"select * from ({0} {1}) as sub", Query, loja);

            List<entities.Filial> retorno = ConvertData(this._manager.SqlQuery(query));

            return retorno;
        }
    }
}
