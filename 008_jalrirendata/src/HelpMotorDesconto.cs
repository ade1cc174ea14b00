/*
 * Turns the DataTables read from the discount engine's tables into entity lists, one entity per
 * row, in the order DataTable.Select() returns them. Every converter reads its columns by name, so
 * a required column missing from the table throws instead of yielding a default; only
 * ConvertRegrasPromocao checks for an optional column first. Rules come back with an empty benefit
 * list, and benefits are converted separately against a rule id the caller passes, so linking the
 * two is up to whoever calls both.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace jalriren.data
{
    /// <summary>
    /// Conversão das linhas das tabelas do motor de descontos (MotorPromocao*) nas entidades.
    /// </summary>
    public static class HelpMotorDesconto
    {
        public static List<string> ConvertDataPromocoesAtivas(DataTable dt)
        {
            // The row indexer gives DBNull rather than null for a present column, so a DBNull ID
            // becomes "" through ToString and is then dropped by the whitespace filter; the list
            // holds only non-blank IDs.
            return dt.Select().Select(item => item["ID"]?.ToString()).Where(id => !string.IsNullOrWhiteSpace(id)).ToList();
        }

        public static List<MotorPromocaoRegras> ConvertRegrasPromocao(DataTable dt)
        {
            // When the query carries MotorPromocaoID, each rule takes its own parent id from its
            // row; otherwise every rule gets Guid.Empty.
            return dt.Select().Select(item => ConvertRegra(item, item.Table.Columns.Contains("MotorPromocaoID") ? item["MotorPromocaoID"].ToGuid() : Guid.Empty)).ToList();
        }

        public static List<MotorPromocaoRegras> ConvertMotorPromocaoRegras(DataTable dt, string motorpromocaoid)
        {
            // The caller's id string is converted for each row, so every rule in the table is tied
            // to the same promotion.
            return dt.Select().Select(item => ConvertRegra(item, motorpromocaoid.ToGuid())).ToList();
        }

        /// <summary>
        /// Shared by both rule converters; the parent id comes in as an argument so one mapping
        /// serves tables with and without a MotorPromocaoID column.
        /// </summary>
        private static MotorPromocaoRegras ConvertRegra(DataRow item, Guid motorPromocaoId)
        {
            // Quantity columns are tested against DBNull so an empty quantity stays null instead
            // of becoming a number, while name and value columns that are DBNull become "" through
            // ToString.
            return new MotorPromocaoRegras
            {
                ID = item["ID"].ToGuid(),
                MotorPromocaoID = motorPromocaoId,
                Descricao = item["Descricao"]?.ToString(),
                NomeAtributo1 = item["NomeAtributo1"]?.ToString(),
                ValorAtributo1 = item["ValorAtributo1"]?.ToString(),
                QuantidadeAtributo1 = item["QuantidadeAtributo1"] == DBNull.Value ? (int?)null : item["QuantidadeAtributo1"].ToInt32(),
                NomeAtributo2 = item["NomeAtributo2"]?.ToString(),
                ValorAtributo2 = item["ValorAtributo2"]?.ToString(),
                QuantidadeAtributo2 = item["QuantidadeAtributo2"] == DBNull.Value ? (int?)null : item["QuantidadeAtributo2"].ToInt32(),
                NomeAtributo3 = item["NomeAtributo3"]?.ToString(),
                ValorAtributo3 = item["ValorAtributo3"]?.ToString(),
                QuantidadeAtributo3 = item["QuantidadeAtributo3"] == DBNull.Value ? (int?)null : item["QuantidadeAtributo3"].ToInt32(),
                NomeAtributo4 = item["NomeAtributo4"]?.ToString(),
                ValorAtributo4 = item["ValorAtributo4"]?.ToString(),
                QuantidadeAtributo4 = item["QuantidadeAtributo4"] == DBNull.Value ? (int?)null : item["QuantidadeAtributo4"].ToInt32(),
                NomeAtributo5 = item["NomeAtributo5"]?.ToString(),
                ValorAtributo5 = item["ValorAtributo5"]?.ToString(),
                QuantidadeAtributo5 = item["QuantidadeAtributo5"] == DBNull.Value ? (int?)null : item["QuantidadeAtributo5"].ToInt32(),
                TipoRegra = item["TipoRegra"].ToInt32(0),
                MotorPromocaoBeneficios = new List<MotorPromocaoBeneficios>()
            };
        }

        public static List<MotorPromocaoFormaPgto> ConvertListaMotorPromocaoFormaPgto(DataTable dt)
        {
            // Code and name lose their trailing spaces; a DBNull value comes through as "".
            return dt.Select().Select(item => new MotorPromocaoFormaPgto
            {
                ID = item["ID"].ToGuid(),
                Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                Nome = item["Nome"]?.ToString()?.TrimEnd()
            }).ToList();
        }

        public static List<MotorPromocaoConsumidor> ConvertMotorPromocaoConsumidor(DataTable dt)
        {
            return dt.Select().Select(item => new MotorPromocaoConsumidor
            {
                ID = item["ID"].ToGuid(),
                ClienteID = item["ClienteID"].ToGuid(),
                Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                Nome = item["Nome"]?.ToString()?.TrimEnd(),
                CPF = item["CPF"]?.ToString()?.TrimEnd(),
                Email = item["Email"]?.ToString()?.TrimEnd()
            }).ToList();
        }

        public static List<MotorPromocaoBeneficios> ConvertMotorPromocaoBeneficios(DataTable dt, Guid motorpromocaoregraid)
        {
            // Each benefit is stamped with the rule id given by the caller, not one read from the
            // table; its gift column is read as "brinde", which still finds a column whose name
            // differs only in case because DataTable name lookup falls back to a case-insensitive
            // match.
            return dt.Select().Select(item => new MotorPromocaoBeneficios
            {
                ID = item["ID"].ToGuid(),
                MotorPromocaoRegraID = motorpromocaoregraid,
                BeneficioTipo = item["BeneficioTipo"].ToInt32(0),
                TipoDesconto1 = item["TipoDesconto1"].ToInt32(0),
                BeneficioValor1 = item["BeneficioValor1"].ToDecimal(0m),
                TipoDesconto2 = item["TipoDesconto2"].ToInt32(0),
                BeneficioValor2 = item["BeneficioValor2"].ToDecimal(0m),
                TipoDesconto3 = item["TipoDesconto3"].ToInt32(0),
                BeneficioValor3 = item["BeneficioValor3"].ToDecimal(0m),
                TipoDesconto4 = item["TipoDesconto4"].ToInt32(0),
                BeneficioValor4 = item["BeneficioValor4"].ToDecimal(0m),
                TipoDesconto5 = item["TipoDesconto5"].ToInt32(0),
                BeneficioValor5 = item["BeneficioValor5"].ToDecimal(0m),
                Brinde = item["brinde"]?.ToString()
            }).ToList();
        }
    }
}
