/*
 * Maps one database row describing an invoice into a fully populated invoice entity, including
 * nested branch, customer, series, operation nature, electronic-invoice, volume, weight and
 * terminal objects. The single private converter reads columns by name and shares no state apart
 * from the key/value table used to resolve the movement type. Most columns are read directly and
 * so must exist in the row's table, while a few are first looked up in the table's column
 * collection and get a fixed value when absent. This lets one converter serve queries that select
 * different optional columns.
 */
using System;
using System.Data;
using System.Linq;
using jalriren.data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Reading a column that is missing from item.Table throws ArgumentException, so every
        /// unguarded name below must be present in the query. SQL NULLs arrive as DBNull.Value
        /// rather than null, so the "?." operators do not fire for them, and DBNull.ToString()
        /// yields an empty string.
        /// </summary>
        private entities.NotaFiscal ConverterNotaFiscal(DataRow item)
        {
            var nf = new entities.NotaFiscal();

            nf.IndicaPresencial = item["IndicaPresencial"].ToBoolean();

            nf.Cpf = item["CPF_CGC_ECF"].ToString();

            // The DataColumnCollection name indexer returns null for an unknown column, so a query
            // without ID_LOJA_CF_SAT leaves IDCFSAT as an empty string.
            nf.IDCFSAT = item.Table.Columns["ID_LOJA_CF_SAT"] == null ? string.Empty : item["ID_LOJA_CF_SAT"]?.ToString();

            nf.ErrosEnvioSAT = item["Erros_Envio_SAT"].ToInt32();
            // When the query has no ConsumivelID column, ConsumivelID is null, which is distinct
            // from any Guid the column could hold.
            nf.ConsumivelID = !item.Table.Columns.Contains("ConsumivelID") ? (Guid?)null : item["ConsumivelID"].ToGuidNullable();
            // The branch state is built twice, once under Cidade and once directly under Endereco,
            // from the same columns. In both copies FILIAL_UF fills both Nome and Sigla.
            nf.Filial = new entities.Filial
            {
                Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                InscricaoEstadual = item["rgloja"]?.ToString()?.TrimEnd(),
                NomeCompleto = item["Razao_Social_Loja"]?.ToString().TrimEnd(),
                Endereco = new Endereco
                {
                    Linha1 = item["FILIAL_ENDERECO"]?.ToString()?.TrimEnd(),
                    Linha2 = item["FILIAL_NUMERO"]?.ToString()?.TrimEnd(),
                    Linha3 = item["FILIAL_COMPLEMENTO"]?.ToString()?.TrimEnd(),
                    Bairro = item["FILIAL_BAIRRO"]?.ToString()?.TrimEnd(),
                    CEP = item["FILIAL_CEP"]?.ToString()?.TrimEnd(),
                    Cidade = new Cidade
                    {
                        CodigoIBGE = item["FILIAL_COD_MUNICIPIO_IBGE"]?.ToString()?.TrimEnd()?.Replace("í", "i"),
                        Nome = item["FILIAL_CIDADE"]?.ToString()?.TrimEnd(),
                        Estado = new Estado
                        {
                            CodigoIBGE = item["FILIAL_COD_UF_IBGE"]?.ToString(),
                            Nome = item["FILIAL_UF"]?.ToString()?.TrimEnd(),
                            Sigla = item["FILIAL_UF"]?.ToString()?.TrimEnd()
                        }
                    },
                    Estado = new Estado
                        {
                            CodigoIBGE = item["FILIAL_COD_UF_IBGE"]?.ToString()?.TrimEnd(),
                            Nome = item["FILIAL_UF"]?.ToString()?.TrimEnd(),
                            Sigla = item["FILIAL_UF"]?.ToString()?.TrimEnd()
                        }
                }
            };
            // The CHAR-padded columns here and below are TrimEnd'ed, so fixed-width padding from
            // the database does not reach the entity.
            nf.URLNota = item["urlnota"]?.ToString()?.TrimEnd();
            nf.Numero = item["NF_NUMERO"]?.ToString()?.TrimEnd();
            // Referencia is an empty string when the column is absent, matching the empty-string
            // result DBNull gives when it is present but NULL.
            nf.Referencia = item.Table.Columns.Contains("Referencia") ? item["Referencia"]?.ToString()?.TrimEnd() : "";
            nf.Serie = new SerieNF
            {
                Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
                CodigoSerieSintegra = item["SERIE_SINTEGRA"]?.ToString()?.TrimEnd(),
                Especie = new entities.EspecieSerie
                {
                    Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                    Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                }
            };
            // This is the same column copied into Serie.Especie.NumeroModeloFiscal above. Both
            // values are identical for every row.
            nf.NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd();
            // The customer name passes the trimmed APELIDO value to ToDefault, while NomeCompleto
            // keeps the raw trimmed CLIENTE_VAREJO. CPF reads the same CPF_CGC_ECF column as
            // nf.Cpf, but only this copy is trimmed.
            nf.Cliente = new entities.Cliente
            {
                Codigo = item["CODIGO_CLIENTE"]?.ToString()?.TrimEnd(),
                Nome = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd()?.ToDefault(item["APELIDO"]?.ToString()?.TrimEnd()),
                NomeCompleto = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                CPF = item["CPF_CGC_ECF"]?.ToString()?.TrimEnd(),
                RG = item["RG_IE"]?.ToString()?.TrimEnd(),
                Email = item["EMAIL"]?.ToString()?.TrimEnd(),
                PessoaFisica = item["CLIENTE_PF_PJ"]?.ToBoolean(),
                Endereco = new Endereco
                {
                    Linha1 = item["ENDERECO"]?.ToString()?.TrimEnd(),
                    Linha2 = item["NUMERO"]?.ToString()?.TrimEnd(),
                    Linha3 = item["COMPLEMENTO"]?.ToString()?.TrimEnd(),
                    Bairro = item["BAIRRO"]?.ToString()?.TrimEnd(),
                    CEP = item["CEP"]?.ToString()?.TrimEnd(),
                    Cidade = new Cidade
                    {
                        CodigoIBGE = item["COD_MUNICIPIO_IBGE"]?.ToString()?.TrimEnd(),
                        Nome = item["CIDADE"]?.ToString()?.TrimEnd(),
                        Estado = new Estado
                        {
                            CodigoIBGE = item["COD_UF_IBGE"]?.ToString()?.TrimEnd(),
                            Nome = item["UF"]?.ToString()?.TrimEnd(),
                            Sigla = item["UF"]?.ToString()?.TrimEnd()
                        }
                    },
                    Estado = new Estado
                        {
                            CodigoIBGE = item["COD_UF_IBGE"]?.ToString()?.TrimEnd(),
                            Nome = item["UF"]?.ToString()?.TrimEnd(),
                            Sigla = item["UF"]?.ToString()?.TrimEnd()
                        }
                }
            };
            // Each of the three dates passes DateTime.Today to ToDateTime as its second argument,
            // so the value depends on the day the conversion runs.
            nf.Emissao = item["EMISSAO"].ToDateTime(DateTime.Today);
            // DATA_AUTORIZACAO_NFE is read again below through ToDateTimeNullable for
            // NFE.DataAutorizacao, so the two properties can differ for the same row.
            nf.DataAutorizacao = item["DATA_AUTORIZACAO_NFE"].ToDateTime(DateTime.Today);
            nf.DataMovimentacao = item["DATA_SAIDA"].ToDateTime(DateTime.Today);
            // TipoMovimentacao is chosen by matching the trimmed INDICA_ENTRADA_SAIDA text against
            // the converter's keys. If no key matches, SingleOrDefault yields the value type's
            // default. If more than one pair matched, it would throw InvalidOperationException.
            nf.NaturezaOperacao = new NaturezaOperacao
            {
                CFOP = item["NATUREZA_OPERACAO_CODIGO"]?.ToString()?.TrimEnd(),
                Nome = item["NATUREZA_OPERACAO"]?.ToString()?.TrimEnd(),
                TipoMovimentacao =
                    TipoMovimentacaoConverter.Where(a => a.Key == item["INDICA_ENTRADA_SAIDA"]?.ToString()?.TrimEnd())
                        .Select(a => a.Value)
                        .SingleOrDefault(),
                Ativo = item["NATUREZA_OPERACAO_ATIVA"].ToBoolean()
            };
            // Data_Contingencia, Justificativa_contingencia and TIPO_EMISSAO_NFE are optional.
            // Missing columns give null, an empty string and TipoEmissaoNFENotaFiscal.NFE
            // respectively. NFE is also the default argument handed to ToEnum when the column
            // exists.
            nf.NFE = new entities.NotaFiscal.NFENotaFiscal
            {
                Chave = item["CHAVE_NFE"]?.ToString()?.TrimEnd(),
                DataAutorizacao = item["DATA_AUTORIZACAO_NFE"].ToDateTimeNullable(),
                MotivoCancelamento = item["MOTIVO_CANCELAMENTO_NFE"]?.ToString()?.TrimEnd(),
                ProtocoloAutorizacao = item["PROTOCOLO_AUTORIZACAO_NFE"]?.ToString()?.TrimEnd(),
                ProtocoloCancelamento = item["PROTOCOLO_CANCELAMENTO_NFE"]?.ToString()?.TrimEnd(),
                Status = item["STATUS_NFE"]?.ToString()?.TrimEnd(),
                DataContingencia = item.Table.Columns["Data_Contingencia"] != null ? item["Data_Contingencia"].ToDateTimeNullable() : null,
                JustificativaContingencia = item.Table.Columns["Justificativa_contingencia"] == null ? string.Empty : item["Justificativa_contingencia"].ToString(),
                TipoEmissao = item.Table.Columns["TIPO_EMISSAO_NFE"] == null ? TipoEmissaoNFENotaFiscal.NFE : item["TIPO_EMISSAO_NFE"].ToEnum(TipoEmissaoNFENotaFiscal.NFE)
            };
            nf.IndicaCancelada = item["NOTA_CANCELADA"].ToBoolean();
            nf.DataCancelamento = item["DATA_CANCELAMENTO"].ToDateTimeNullable();
            nf.IndicaConsumidor = item["INDICA_CONSUMIDOR_FINAL"].ToBoolean();
            nf.IndicaImpressa = item["NOTA_IMPRESSA"].ToBoolean();
            // ComplementarID is null when the query has no IDNotaComplementar column.
            nf.ComplementarID = !item.Table.Columns.Contains("IDNotaComplementar")
                                        ? (Guid?)null
                                        : item["IDNotaComplementar"].ToGuidNullable();
            nf.Notas = item["OBS"]?.ToString();
            // Origem, like TipoFrete below, is a nullable enum, so the row may carry no value for
            // either.
            nf.Origem = item["TIPO_ORIGEM"].ToEnumNullable<OrigemNotaFiscal>();
            nf.Volume = new entities.NotaFiscal.VolumeNotaFiscal
            {
                Marca = item["MARCA_VOLUME"]?.ToString()?.TrimEnd(),
                Quantidade = item["VOLUMES"].ToInt32(),
                Tipo = item["TIPO_VOLUME"]?.ToString()?.TrimEnd()
            };
            nf.Peso = new entities.NotaFiscal.PesoNotaFiscal
            {
                Bruto = item["PESO_BRUTO"].ToDouble(),
                Liquido = item["PESO_LIQUIDO"].ToDouble()
            };
            nf.TipoFrete = item["FRETE_A_PAGAR"].ToEnumNullable<TipoFrete>();
            nf.QuantidadeCancelada = item["QTDE_CANCELADA"].ToInt32();
            nf.Quantidade = item["QTDE_TOTAL"].ToInt32();
            nf.Desconto = item["DESCONTO"].ToDecimal();
            nf.Encargo = item["ENCARGO"].ToDecimal();
            nf.ValorFrete = item["FRETE"].ToDecimal();
            nf.ValorSeguro = item["SEGURO"].ToDecimal();
            nf.ValorCancelado = item["VALOR_CANCELADO"].ToDecimal();
            nf.ValorItens = item["VALOR_TOTAL_ITENS"].ToDecimal();
            nf.Valor = item["VALOR_TOTAL"].ToDecimal();
            nf.ValorTroca = item["VALOR_TROCA"].ToDecimal();
            // Terminal fields call ToString directly with no null-conditional. A NULL column gives
            // an empty string through DBNull.ToString().
            nf.Terminal = new entities.Terminal
            {
                Codigo = item["TERMINAL"].ToString(),
                IP = item["IP"].ToString(),
                CodigoImpressora = item["Codigo_Impressora"].ToString(),
                Impressora = item["Impressora"].ToString()
            };
            nf.PDFFile = item["PDF_FILE"]?.ToString();
            nf.Xml = item["XML_NOTA"]?.ToString();
            nf.XmlCancelamento = item["XML_NOTA_CANCELAMENTO"].ToString();
            // A null from ToBooleanNullable is coalesced to false, so both flags are false unless
            // the column says otherwise.
            nf.XmlSatEnviadoMigrate = item["CFEEnviado"]?.ToBooleanNullable() ?? false;
            nf.CancelamentoXmlSatEnviadoMigrate = item["CFECancelamentoEnviado"]?.ToBooleanNullable() ?? false;
            // The DataRow indexer never returns null, so this branch reads MOTIVACAO whenever the
            // column exists.
            nf.Motivo = item["MOTIVACAO"] == null ? string.Empty : item["MOTIVACAO"]?.ToString();
            // IndexOf returns -1 for an unknown column, giving an empty Romaneio for queries that
            // do not select Romaneio_Produto.
            nf.Romaneio = item.Table.Columns.IndexOf("Romaneio_Produto") == -1 ? string.Empty : item["Romaneio_Produto"]?.ToString();
            
            // The entity is returned fully built; no property is left for a later step to fill.
            return nf;
        }
    }
}
