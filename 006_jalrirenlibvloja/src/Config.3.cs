/*
 * Reads the terminal types that belong to the current terminal and store, and checks that the
 * database has every stored procedure in the Procedures list before the layer relies on them. Both
 * methods query through the shared _manager. A missing procedure raises an error that names each
 * one absent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
namespace jalriren.libvloja
{
    public partial class Config : IConfig
    {
        private List<entities.TipoTerminal> GetTiposTerminal()
        {
            // Single quotes in Terminal and CodLoja are doubled so that an apostrophe stays inside
            // the literal. A null value formats as an empty string.
            string sql = String.Format(@"SELECT * FROM ACESSO_TERMINAL at
                        INNER JOIN LOJA_ACESSO_TERMINAL lat ON
                            lat.ID_ACESSO_TERMINAL = at.ID
                        INNER JOIN LOJA_TERMINAIS lt ON
                            lt.TIPO_ACESSO_TERMINAL = lat.ID_LOJA_ACESSO_TERMINAL
                        WHERE   lt.TERMINAL = '{0}'
                                AND lt.CODIGO_FILIAL = '{1}'", this.Terminal?.Replace("'", "''"), this.CodLoja?.Replace("'", "''"));
            TableControl tcQuery = _manager.SqlQuery(sql);
            // The TiposTerminal property is reset to an empty list, while the mapped rows are only
            // returned.
            TiposTerminal = new List<entities.TipoTerminal>();
            // Each row's ID is trimmed and converted to a Guid, and NOME and COD are trimmed. When
            // no rows match, an empty list is returned.
            return tcQuery.DataTable.Select().ToList().Select(item => new entities.TipoTerminal
            {
                Codigo = item["ID"].ToString().TrimEnd().ToGuid(),
                Nome = item["NOME"]?.ToString()?.TrimEnd(),
                Cod = item["COD"]?.ToString()?.TrimEnd()
            }).ToList();
        }

        /// <summary>
        /// Procedures da retaguarda que esta camada executa (emissão de notas e geração de vendas e romaneios).
        /// </summary>
        private static readonly string[] Procedures =
        {
            "GERAR_NFE_SEFAZ", "LX_GERAR_NFE_VENDA", "LX_GERAR_NFE_CONSUMIVEL", "LX_CONSUMIVEL_IMPOSTOS",
            "LX_GERAR_NFE_CONSIGNACAO", "LX_GERAR_NFE_CONSIGNACAO_RETORNO", "GERAR_NFE_DEVOLUCAO", "SP_GETNEXTFISCALNUMBER",
            "REENVIAR_NOTA", "LX_PREPARE_NF_COMPLEMENTAR", "LX_GERAR_NF_COMPLEMENTAR"
        };

        /// <summary>
        /// Confere se a base tem as procedures que a camada chama; sem elas a base não é compatível.
        /// </summary>
        private void ValidProcedures()
        {
            // This runs one parameterized query per name, and OBJECT_ID with type 'P' gives null
            // when no such procedure exists, so the CASE yields 0.
            var faltando = Procedures
                .Where(p => _manager.SqlQueryUniq("select case when OBJECT_ID(@NOME_PROCEDURE, 'P') is null then 0 else 1 end", new PairColumnValue("NOME_PROCEDURE", p)).ToInt32(0) == 0)
                .ToList();

            // All missing names are joined into one message, for example "REENVIAR_NOTA,
            // LX_GERAR_NF_COMPLEMENTAR.".
            if (faltando.Any())
                throw new DataAccessLayerException("A base de dados selecionada não possui as procedures necessárias ao JalriRen: " + string.Join(", ", faltando) + ".");
        }
    }
}
