/*
 * Reads store and sales configuration from the database through _manager and copies the results
 * into Config's properties. Every lookup builds its SQL text by inserting values as literals, with
 * single quotes doubled by EscapeSql first. GetSqlParam reads a parameter's current value, and for
 * some parameter names runs follow-up queries that fill in seller, store, head-office or
 * sales-operation properties as a side effect. GetTabPreco depends on CodOperacao already being
 * set. CheckConfig then throws on the first required setting that is still blank.
 */
using System;
using System.Linq;
using jalriren.entities;
using jalriren.libvloja;
using jalriren.data;
using jalriren.data.Data;
using System.Configuration;
using DSK;
using Newtonsoft.Json;

namespace jalriren.libvloja
{
    public partial class Config : IConfig
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL string literal; a
        /// null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// sys.columns covers every table in the current database, so this is true once any table
        /// has a TP_NF_CREDITO column; a blank or null result gives false.
        /// </summary>
        public bool getBancoAtualiadoReforma()
        {
            var strSql = "select 1 from sys.columns where [name] = 'TP_NF_CREDITO' ";
            var strRetorno =  _manager.SqlQueryUniq(strSql);
            return !string.IsNullOrWhiteSpace(strRetorno);
        }
        public string GetSqlParam(string strParam)
        {
            var strRetorno = "";
            // Only the exact string "1" in the ServicoEmissaoSAT app setting switches lookups to
            // the ParametrosCalvoZa table; a missing key or any other value keeps Parametros.
            bool blnMigrationFarm = ConfigurationManager.AppSettings["ServicoEmissaoSAT"] == "1";
            var strNomeTabelaParametros = !blnMigrationFarm ? "Parametros" : "ParametrosCalvoZa";
            var strSql = $"SELECT VALOR_ATUAL FROM {strNomeTabelaParametros} WHERE PARAMETRO = '{EscapeSql(strParam)}'";
            strRetorno = _manager.SqlQueryUniq(strSql);
            // The parameter's value is a seller code, which is resolved to the seller's nickname;
            // a missing seller leaves NomeVendedor empty rather than null.
            if (strParam == "PKT_LOJA_VENDEDOR" )
            {
                strSql = "SELECT VENDEDOR_APELIDO FROM LOJA_VENDEDORES WHERE VENDEDOR = '" + EscapeSql(strRetorno) + "'";
                NomeVendedor = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
            }
            if (strParam == "PKT_TIPO_COD_CLIENTE")
            {
                strSql = "SELECT VENDEDOR_APELIDO FROM LOJA_VENDEDORES WHERE VENDEDOR = '" + EscapeSql(strRetorno) + "'";
                NomeVendedor = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
            }
            // These four queries must run in this order because each feeds the next: the store
            // code gives NomeLoja and CNPJLoja, NomeLoja gives NomeMatriz, and NomeMatriz gives
            // CodMatriz. If any step finds no row, its property becomes empty and the later
            // lookups search for an empty name.
            if (strParam == "PKT_LOJA_VENDA")
            {
                strSql = "Select FILIAL FROM LOJAS_VAREJO WHERE CODIGO_FILIAL = '" + EscapeSql(strRetorno) + "'";
                NomeLoja = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
                strSql = "Select B.CGC_CPF FROM LOJAS_VAREJO A JOIN FILIAIS B ON A.FILIAL = B.FILIAL WHERE A.CODIGO_FILIAL = '" + EscapeSql(strRetorno) + "'";
                CNPJLoja = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
                strSql = "SELECT MATRIZ FROM FILIAIS WHERE FILIAL = '" + EscapeSql(NomeLoja) + "'";
                NomeMatriz = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
                strSql = "SELECT COD_FILIAL FROM FILIAIS WHERE FILIAL = '" + EscapeSql(NomeMatriz) + "'";
                CodMatriz = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
            
            }
            if (strParam == "PKT_LOJA_OPERACAO")//#Dados da Operação de Venda
            {
                strSql = "SELECT * FROM LOJA_OPERACOES_VENDA LO WHERE OPERACAO_VENDA = '" + EscapeSql(strRetorno) + "' ";
                var _dtStrOperVenda = _manager.SqlQuery(strSql);
                // When no operation row matches, the operation properties are not touched and keep
                // whatever values they had before.
                if (_dtStrOperVenda.RecCount > 0)
                {
                    NomeOperacao = _dtStrOperVenda.GetColumn("Desc_operacao_venda")?.TrimEnd();
                    AltDesc = _dtStrOperVenda.GetColumn("Altera_desconto").ToBoolean();
                    AltPreco = _dtStrOperVenda.GetColumn("Altera_Preco").ToBoolean();
                    AltTabela = _dtStrOperVenda.GetColumn("Altera_Tabela").ToBoolean();
                    AltPrecoBruto = _dtStrOperVenda.GetColumn("Altera_Preco_bruto").ToBoolean();
                    PegaCliente = _dtStrOperVenda.GetColumn("Cadastra_cliente").ToBoolean();
                    DescOperacao = _dtStrOperVenda.GetColumn("Desconto_operacao").ToDouble(0);
                    DescLimite = _dtStrOperVenda.GetColumn("Limite_desconto").ToDouble(0);
                    DescLimiteItem = _dtStrOperVenda.GetColumn("Limite_Desconto_Item").ToDouble(0);
                    DescLimiteGerente = _dtStrOperVenda.GetColumn("Limite_Desconto_Gerente").ToDouble(0);
                    DescLimiteItemGerente = _dtStrOperVenda.GetColumn("Limite_Desconto_Item_Gerente").ToDouble(0);
                }
            }
            // For these names the VALOR_ATUAL result read above is discarded and NOTA_PROGRAMADOR
            // is returned instead. It is always read from Parametros, whatever the migration
            // setting says.
            if (strParam == "Migrate.SAT.SignAC"|| strParam == "AdministradorasDePara" || strParam == "InfoAdicional" || strParam == "PDV.Licenca")
            {
                strSql = "SELECT P.NOTA_PROGRAMADOR AS VALOR_ATUAL FROM PARAMETROS P WHERE P.PARAMETRO = '" + EscapeSql(strParam) + "'" ;
                strRetorno = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
            }
            // B2uLicenca always reads NOTA_PROGRAMADOR from ParametrosCalvoZa, even when the
            // migration setting selected Parametros.
            if (strParam == "B2uLicenca")
            {
                strSql = "SELECT P.NOTA_PROGRAMADOR AS VALOR_ATUAL FROM ParametrosCalvoZa P WHERE P.PARAMETRO = '" + EscapeSql(strParam) + "'";
                strRetorno = _manager.SqlQueryUniq(strSql)?.TrimEnd() ?? string.Empty;
            }
            return strRetorno;
        }
        public string GetExtendedProperty(string nome)
        {
            // In SQL Server, class = 0 limits the search to properties set on the database itself.
            // The value is converted to varchar(4096), so longer values come back cut off at that
            // length.
            string strSql = "select convert(varchar(4096), value) from sys.extended_properties where name = '{0}' and class = 0";


            return _manager.SqlQueryUniq(string.Format(strSql, EscapeSql(nome)));
        }
        public void SetExtendedProperty(string nome, object valor)
        {
            // The EXISTS check picks update or add, because sp_addextendedproperty fails when the
            // name already exists and sp_updateextendedproperty fails when it does not.
            var strSql = @"  IF(EXISTS(SELECT null FROM sys.extended_properties WHERE name = '{0}' and class = 0)) 
                        EXEC sp_updateextendedproperty @name = '{0}', @value = '{1}' 
                    ELSE 
                        EXEC sp_addextendedproperty @name = '{0}', @value = '{1}'";
            _manager.SqlQueryUniq(string.Format(strSql, EscapeSql(nome), EscapeSql(valor?.ToString())));
            // The text just written is also copied into _manager.Config.License, so the in-memory
            // value matches the database without reading it again. A null valor sets License to
            // null.
            _manager.Config.License = valor != null ? valor.ToString() : null;
        }


        [Obsolete]
        public void ChangeParam(string strParam, string strValue)
        {
        }
        /// <summary>
        /// Finds the price table linked to the current sales operation. When nothing matches, the
        /// returned object keeps its default, unset fields.
        /// </summary>
        public entities.TabelaPreco GetTabPreco()
        {
            var tabPreco = new entities.TabelaPreco();
            var strSql = string.Format(@"SELECT 
                    B.* 
                    FROM LOJA_OPERACOES_VENDA A
                        JOIN TABELAS_PRECO B ON A.CODIGO_TAB_PRECO = B.CODIGO_TAB_PRECO
                    WHERE OPERACAO_VENDA = '{0}'", EscapeSql(CodOperacao));
            var _dtTblPreco = _manager.SqlQuery(strSql);
            if (_dtTblPreco.RecCount > 0)
            {
                // Only the first row is read, even if more than one row came back.
                tabPreco.Codigo = _dtTblPreco.DataTable.Rows[0]["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd();
                tabPreco.Nome = _dtTblPreco.DataTable.Rows[0]["TABELA"]?.ToString()?.TrimEnd();
                tabPreco.Moeda = _dtTblPreco.DataTable.Rows[0]["MOEDA"]?.ToString()?.TrimEnd();
            }

            return tabPreco;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first blank value. CodOperacao is checked
        /// before the price table because the price-table message includes CodOperacao.
        /// </summary>
        public void CheckConfig()
        {
            if (string.IsNullOrWhiteSpace(UserId))
                throw new DataAccessLayerException("Não foi possível encontrar o usuário.");
            if (string.IsNullOrWhiteSpace(CodOperacao))
                throw new DataAccessLayerException("A operação de vendas padrão não ainda não foi configurada.");
            if (string.IsNullOrWhiteSpace(TabPreco.Codigo))
                throw new DataAccessLayerException($"A tabela de preços padrão da operação de vendas '{CodOperacao}' ainda não foi configurada.");
            if (string.IsNullOrWhiteSpace(CodVendedor))
                throw new DataAccessLayerException("O vendedor padrão para vendas desta loja ainda não foi configurado.");
            if (string.IsNullOrWhiteSpace(CodLoja))
                throw new DataAccessLayerException("O código da loja ainda não foi definido para esta loja.");
        }
    }
}
