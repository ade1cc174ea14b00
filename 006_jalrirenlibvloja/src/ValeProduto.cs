/*
 * Stores, reads and debits rows of LJ_VALE_PRODUTO, each identified by Chave_Retaguarda and
 * Numero_Titulo. Save tries an UPDATE of the open amount first and runs the INSERT only when the
 * Manager reports zero for it. Lookups and debits are limited to the store code in the Manager's
 * config. Each row read back goes through ConvertData into entities.ValeProduto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.entities;
using jalriren.data.Data;
using System.Globalization;

namespace jalriren.libvloja
{
    public class ValeProduto : IValeProduto
    {
        private readonly Manager _manager;

        /// <summary>
        /// Builds its Manager from the current HTTP context, so this constructor needs a live
        /// request.
        /// </summary>
        public ValeProduto() : this(new Manager(System.Web.HttpContext.Current)) { }

        public ValeProduto(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles single quotes so a value such as D'Avila is written as D''Avila inside the
        /// quoted literal. Null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        private List<jalriren.entities.ValeProduto> ConvertData(TableControl source)
        {
            List<jalriren.entities.ValeProduto> result = source.DataTable.Select().ToList().Select(item => new jalriren.entities.ValeProduto
            {
                Id = item["Chave_Retaguarda"]?.ToString()?.TrimEnd()
                , Identificador = item["Chave_Retaguarda"]?.ToString()?.TrimEnd()
                , NumeroCartao = item["Numero_Titulo"]?.ToString()?.TrimEnd()
                , Filial = new entities.Filial() 
                    { 
                        Codigo = item["Codigo_Filial"]?.ToString()?.TrimEnd(),
                        Nome = item["Filial"]?.ToString()?.TrimEnd()
                    }
                , Cliente = new entities.Cliente()
                {
                    Codigo = item["Codigo_Cliente"]?.ToString()?.TrimEnd()
                }
                , Emissao = item["Emissao"].ToDateTime()
                , Vencimento = item["Vencimento"].ToDateTime()
                , ValorOriginal = Convert.ToDouble(item["Valor_Original"])
                , ValorEmAberto = Convert.ToDouble(item["Valor_Em_Aberto"])
        }).ToList();

            return result;
        }

        /// <summary>
        /// Works as an update-or-insert. Only Valor_Em_Aberto is overwritten when a row with the
        /// same card number and key exists. Otherwise a new row is inserted with Emissao set to
        /// today and Vencimento to today plus 30 days, whatever the entity holds. Amounts use the
        /// en-US culture so the decimal separator is a point on any server. The entity passed in is
        /// returned unchanged, not re-read.
        /// </summary>
        public jalriren.entities.ValeProduto Save(jalriren.entities.ValeProduto valeProduto)
        {
            string qry = string.Format(@"INSERT INTO LJ_VALE_PRODUTO (Chave_Retaguarda, Numero_Titulo, Filial, Codigo_Cliente, Emissao, Vencimento, Valor_Original, Valor_Em_Aberto,  Codigo_Filial, Data_Para_Transferencia) VALUES 
                                                                        ('{0}',            '{1}',        '{2}',   '{3}',          '{4}',   '{5}',      '{6}',         '{7}',           '{8}'          , GETDATE())"
                                                                        , EscapeSql(valeProduto.Identificador)
                                                                        , EscapeSql(valeProduto.NumeroCartao)
                                                                        , EscapeSql(valeProduto.Filial.Nome)
                                                                        , EscapeSql(valeProduto.Cliente.Codigo)
                                                                        , DateTime.Today.ToSqlString()
                                                                        , DateTime.Today.AddDays(30).ToSqlString()
                                                                        , valeProduto.ValorOriginal.ToString("N", new CultureInfo("en-US"))
                                                                        , valeProduto.ValorEmAberto.ToString("N", new CultureInfo("en-US"))
                                                                        , EscapeSql(valeProduto.Filial.Codigo)
                                                                        );

            string qry2 = string.Format(@"UPDATE LJ_VALE_PRODUTO SET VALOR_EM_ABERTO = " + valeProduto.ValorEmAberto.ToString(new CultureInfo("en-US")) + " WHERE NUMERO_TITULO = '{0}' AND CHAVE_RETAGUARDA = '{1}'",
                                                                          EscapeSql(valeProduto.NumeroCartao)
                                                                        , EscapeSql(valeProduto.Identificador));

            var retorno = this._manager.SqlExecute(qry2);

            // Insert only when the UPDATE matched nothing, which avoids a duplicate row for an
            // existing card.
            if (retorno == 0)
                this._manager.SqlExecute(qry);

            return valeProduto;
        }

        public jalriren.entities.ValeProduto Get()
        {
            return null;
        }


        /// <summary>
        /// Matches either the card number or the key, but only within the configured store. If both
        /// parameters match different rows, the first one read is returned; with no match the
        /// result is null.
        /// </summary>
        public jalriren.entities.ValeProduto ConsultarCartaoLocal(string identificador, string codigoCartao)
        {
            string qry = string.Format(@"
                SELECT	
	                 Chave_Retaguarda
	                ,Numero_Titulo
	                ,Filial
	                ,Codigo_Cliente
	                ,Emissao
	                ,Vencimento
	                ,Valor_Original
	                ,Valor_Em_Aberto
	                ,Codigo_Filial
	                ,Data_Para_Transferencia
                FROM LJ_VALE_PRODUTO
                WHERE (Numero_Titulo = '{0}' OR Chave_Retaguarda = '{1}')
                AND Codigo_Filial = '{2}'
            ", EscapeSql(codigoCartao), EscapeSql(identificador), _manager.Config.CodLoja);

            var lstDados = ConvertData(_manager.SqlQuery(qry));

            var cartao = lstDados.FirstOrDefault();

            return cartao;
        }

        /// <summary>
        /// Subtracts Valor from the stored open amount inside SQL, formatted "F2" en-US, so 10.5
        /// becomes "10.50". The row is found by key and store only, not by card number. The card is
        /// then re-read through ConsultarCartaoLocal, so the returned entity carries the new
        /// balance.
        /// </summary>
        public jalriren.entities.ValeProduto AtualizarCartaoLocal(string identificadorCartao, string codigoCartao, decimal Valor)
        {
            string qry = string.Format(@"
                UPDATE LJ_VALE_PRODUTO
                SET Valor_Em_Aberto = Valor_Em_Aberto - {1}                 
                FROM LJ_VALE_PRODUTO
                WHERE Chave_Retaguarda = '{0}'
                AND Codigo_Filial = '{2}'
            ", EscapeSql(identificadorCartao), Valor.ToString("F2", new CultureInfo("en-US")), _manager.Config.CodLoja);

            _manager.SqlExecute(qry);

            return ConsultarCartaoLocal(identificadorCartao, codigoCartao);
        }
    }
}
