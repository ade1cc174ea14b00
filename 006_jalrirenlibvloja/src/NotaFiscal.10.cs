/*
 * Builds the store's queues of fiscal notes still to be issued, printed or sent, and records their
 * print and shipping state. Most reads wrap a base listing query (GetQuery, or GetQueryCFE for SAT
 * when Config.TabelaSat is on) in an outer select. GetFila is the shared path for the queues: it
 * filters by model number, a status fragment and an optional terminal list, runs the query through
 * _manager and turns the rows into entities with ConvertData. Print-flag updates go to LOJA_CF_SAT
 * or LOJA_NOTA_FISCAL, chosen the same way. The remaining methods read SAT cancellation keys,
 * referenced note keys and SAT payments.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
    /// <summary>
    /// Filas de notas a emitir, imprimir e enviar (LOJA_NOTA_FISCAL e, com TabelaSat, LOJA_CF_SAT).
    /// </summary>
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Turns a comma-separated terminal list into parameters named TERMINAL0, TERMINAL1 and so
        /// on. Example: "'01', 02,,''" is trimmed of spaces and single quotes, the empty entries
        /// are dropped, and the result is TERMINAL0="01" and TERMINAL1="02". The index runs after
        /// Where, so numbering skips no slots. A null list yields an empty list.
        /// </summary>
        private static List<Data.PairColumnValue> ListaTerminais(string terminais)
        {
            return (terminais ?? string.Empty)
                .Split(',')
                .Select(t => t.Trim().Trim('\'').Trim())
                .Where(t => t.Length > 0)
                .Select((t, i) => new Data.PairColumnValue("TERMINAL" + i, t)).ToList();
        }

        private string QueryFila(bool sat)
        {
            // The CF-e query is used only when the caller asks for SAT and TabelaSat is on;
            // otherwise even SAT requests read from GetQuery.
            return sat && _manager.Config.TabelaSat ? GetQueryCFE() : GetQuery();
        }

        private List<entities.NotaFiscal> GetFila(bool sat, string numeroModeloFiscal, string listaTerminal, string where)
        {
            // The where text is pasted into the SQL as is, not as a parameter; every caller here
            // builds it from literals and enum values.
            var query = $@"select * from ({QueryFila(sat)}) as sub
                    where NUMERO_MODELO_FISCAL = @NUMERO_MODELO_FISCAL and {where}";

            var parametros = ListaTerminais(listaTerminal);
            // With no terminals, no TERMINAL filter is added and notes from all terminals come
            // back. The IN list is joined from each parameter's ParameterName.
            if (parametros.Any())
                query += $" and TERMINAL in ({string.Join(", ", parametros.Select(p => p.ParameterName))})";
            // The model parameter is added only after the IN list is built, so it stays out of the
            // terminal filter.
            parametros.Add(new Data.PairColumnValue("NUMERO_MODELO_FISCAL", numeroModeloFiscal));

            return ConvertData(_manager.SqlQuery(query, parametros.ToArray()));
        }

        /// <summary>
        /// Pending means not printed, not cancelled, and STATUS_NFE 1 or 2. A null flag counts as
        /// 0.
        /// </summary>
        private const string WherePendente = "isnull(NOTA_IMPRESSA, 0) = 0 and isnull(NOTA_CANCELADA, 0) = 0 and STATUS_NFE in (1, 2)";

        public List<entities.NotaFiscal> GetNotaPendente(string numeroModeloFiscal)
        {
            // A null terminal list means no terminal filter.
            return GetNotaPendente(numeroModeloFiscal, null);
        }

        public List<entities.NotaFiscal> GetNotaPendente(string numeroModeloFiscal, string terminal)
        {
            return GetFila(false, numeroModeloFiscal, terminal, WherePendente);
        }

        public List<entities.NotaFiscal> GetNotaPendenteSAT(string numeroModeloFiscal, string terminal)
        {
            return GetFila(true, numeroModeloFiscal, terminal, WherePendente);
        }

        public bool IsThereNotaPendente(string numeroModeloFiscal)
        {
            // Loads the whole pending list just to test whether it has any rows.
            return GetNotaPendente(numeroModeloFiscal, null).Any();
        }

        public bool IsThereNotaPendente(string numeroModeloFiscal, string terminal)
        {
            return GetNotaPendente(numeroModeloFiscal, terminal).Any();
        }

        public bool IsThereNotaPendenteSAT(string numeroModeloFiscal, string terminal)
        {
            return GetNotaPendenteSAT(numeroModeloFiscal, terminal).Any();
        }

        public List<entities.NotaFiscal> GetNotaAutorizadaImprimir(string numeroModeloFiscal)
        {
            return GetNotaAutorizadaImprimir(numeroModeloFiscal, null);
        }

        public List<entities.NotaFiscal> GetNotaAutorizadaImprimir(string numeroModeloFiscal, string terminal)
        {
            // Model "59" takes the SAT query path; any other model, such as "65", goes through
            // GetQuery.
            return GetFila(numeroModeloFiscal == "59", numeroModeloFiscal, terminal,
                $"isnull(NOTA_IMPRESSA, 0) = 0 and isnull(NOTA_CANCELADA, 0) = 0 and STATUS_NFE = {(int)StatusNFE.Autorizada}");
        }

        public List<entities.NotaFiscal> GetNotaCanceladaImprimir(string numeroModeloFiscal, string terminal)
        {
            // NOTA_CANCELADA must equal 1 here, so a row with a null flag never enters the
            // cancelled queue.
            return GetFila(false, numeroModeloFiscal, terminal,
                $"isnull(NOTA_IMPRESSA, 0) = 0 and NOTA_CANCELADA = 1 and STATUS_NFE = {(int)StatusNFE.Nota_cancelada}");
        }

        public List<entities.NotaFiscal> GetNotaCanceladaImprimirSAT(string numeroModeloFiscal, string terminal)
        {
            return GetFila(true, numeroModeloFiscal, terminal,
                $"isnull(NOTA_IMPRESSA, 0) = 0 and NOTA_CANCELADA = 1 and STATUS_NFE = {(int)StatusNFE.Nota_cancelada}");
        }

        /// <summary>
        /// CF-e SAT autorizados ainda não enviados, ou cancelados com o cancelamento ainda não enviado.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaPendenteEnvioCFE()
        {
            // A row qualifies in one of two ways: it is authorized and not yet sent, or it is
            // cancelled with the cancellation unsent and the cancellation XML present.
            var query = $@"select * from ({QueryFila(true)}) as sub
                    where NUMERO_MODELO_FISCAL = '59'
                        and ((STATUS_NFE = {(int)StatusNFE.Autorizada} and isnull(CFEEnviado, 0) = 0)
                          or (NOTA_CANCELADA = 1 and isnull(CFECancelamentoEnviado, 0) = 0 and XML_NOTA_CANCELAMENTO is not null))";
            // With TabelaSat, the sent flag is read from the matching LOJA_CF_SAT row instead.
            // This works by string replacement, so the search text must match the query above
            // exactly; otherwise the swap silently does nothing.
            if (_manager.Config.TabelaSat)
                query = query.Replace("isnull(CFEEnviado, 0) = 0", "exists (select 1 from LOJA_CF_SAT s where s.ID_LOJA_CF_SAT = sub.ID_LOJA_CF_SAT and isnull(s.CFEENVIADO, 0) = 0)");

            return ConvertData(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Notas em contingência: impressas, sem protocolo de autorização.
        /// </summary>
        public List<entities.NotaFiscal> GetAllNotaContingencia(DateTime? emissaoDe, DateTime? emissaoAte, int? skip, int? take)
        {
            // Contingency here means printed and not cancelled, with a key but no authorization
            // protocol.
            var where = $@"isnull(NOTA_IMPRESSA, 0) = 1 and isnull(NOTA_CANCELADA, 0) = 0
                    and STATUS_NFE in (1, 2, {(int)StatusNFE.Autorizada})
                    and CHAVE_NFE is not null and PROTOCOLO_AUTORIZACAO_NFE is null";
            var parametros = new List<Data.PairColumnValue>();
            // Each date bound is optional; a missing bound leaves that side of the range open.
            if (emissaoDe.HasValue)
            {
                where += " and EMISSAO >= @EMISSAO_DE";
                parametros.Add(new Data.PairColumnValue("EMISSAO_DE", emissaoDe.Value));
            }
            if (emissaoAte.HasValue)
            {
                where += " and EMISSAO <= @EMISSAO_ATE";
                parametros.Add(new Data.PairColumnValue("EMISSAO_ATE", emissaoAte.Value));
            }

            var query = $"select * from ({GetQuery()}) as sub where {where}";

            // With take, the paged SqlQuery overload orders by EMISSAO desc, and skip defaults to
            // 0. Without take, the whole list comes back, ordered in SQL.
            if (take.HasValue)
                return ConvertData(_manager.SqlQuery(query, "EMISSAO desc", skip ?? 0, take.Value, parametros, 0, 0, null));
            return ConvertData(_manager.SqlQuery(query + " order by EMISSAO desc", parametros.ToArray()));
        }

        private void SetImpressa(string nfnumero, string serienf, string codigofilial, string idCfSat, bool impressa)
        {
            Data.DataQuery dq;
            // LOJA_CF_SAT is updated only when an SAT id is given and TabelaSat is on. Otherwise
            // the row in LOJA_NOTA_FISCAL is matched by number, series and branch, and idCfSat is
            // ignored.
            if (!string.IsNullOrWhiteSpace(idCfSat) && _manager.Config.TabelaSat)
            {
                dq = new Data.DataQuery("LOJA_CF_SAT");
                dq.AddColumnItem(new Data.PairColumnValue("NOTA_IMPRESSA", impressa));
                dq.AddWhereItem(new Data.PairColumnValue("ID_LOJA_CF_SAT", idCfSat), Data.Conditional.Equal, Data.Logical.And);
                dq.AddWhereItem(new Data.PairColumnValue("CODIGO_FILIAL", codigofilial), Data.Conditional.Equal);
            }
            else
            {
                dq = new Data.DataQuery("LOJA_NOTA_FISCAL");
                dq.AddColumnItem(new Data.PairColumnValue("NOTA_IMPRESSA", impressa));
                dq.AddWhereItem(new Data.PairColumnValue("NF_NUMERO", nfnumero), Data.Conditional.Equal, Data.Logical.And);
                dq.AddWhereItem(new Data.PairColumnValue("SERIE_NF", serienf), Data.Conditional.Equal, Data.Logical.And);
                dq.AddWhereItem(new Data.PairColumnValue("CODIGO_FILIAL", codigofilial), Data.Conditional.Equal);
            }
            _manager.SqlExecute(dq.UpdateString());
        }

        public void SetStatusReimpressao(string nfnumero, string serienf, string codigofilial, string codigoEquipamento)
        {
            // The equipment code is passed in the SAT id slot, and the flag is cleared so the note
            // can print again.
            SetImpressa(nfnumero, serienf, codigofilial, codigoEquipamento, false);
        }

        public void SetStatusImpressao(string nfnumero, string serienf, string codigofilial, string id)
        {
            SetImpressa(nfnumero, serienf, codigofilial, id, true);
        }

        public void SetDataSaidaVolume(entities.Saida saida)
        {
            var dq = new Data.DataQuery("LOJA_NOTA_FISCAL");
            // A null DataMovimentacao writes null into both date columns. A missing Volume writes
            // 0 volumes.
            dq.AddColumnItem(new Data.PairColumnValue("DATA_SAIDA", saida.NotaFiscal.DataMovimentacao?.ToSqlString()));
            dq.AddColumnItem(new Data.PairColumnValue("DATA_HORA_SAIDA", saida.NotaFiscal.DataMovimentacao?.ToSqlString()));
            dq.AddColumnItem(new Data.PairColumnValue("VOLUMES", saida.NotaFiscal.Volume?.Quantidade ?? 0));
            dq.AddWhereItem(new Data.PairColumnValue("NF_NUMERO", saida.NotaFiscal.Numero), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("SERIE_NF", saida.NotaFiscal.Serie?.Codigo), Data.Conditional.Equal, Data.Logical.And);
            // With no branch on the shipment, the store's configured CodLoja is used.
            dq.AddWhereItem(new Data.PairColumnValue("CODIGO_FILIAL", saida.Filial?.Codigo ?? _manager.Config.CodLoja), Data.Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        public void UpdateLojaNotaFiscalSat(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroEquipSAT)
        {
            // Delegates unchanged to UpdateNFESAT.
            UpdateNFESAT(codigofilial, nf_numero, serie_nf, nfnumeroSAT, xmlcfe, numeroEquipSAT);
        }

        public string GetChaveCancelamento(string IDCFSAT)
        {
            // The key is trimmed. A null result stays null because of the ?. operator.
            return _manager.SqlQueryUniq("select CHAVE_CFE_CANCELAMENTO from LOJA_CF_SAT where ID_LOJA_CF_SAT = @ID_LOJA_CF_SAT", new Data.PairColumnValue("ID_LOJA_CF_SAT", IDCFSAT))?.Trim();
        }

        /// <summary>
        /// Chaves das notas referenciadas guardadas pelo consumível (CONSUMIVEIS_NOTA_FISCAL_REFERENCIA).
        /// </summary>
        public List<string> GetReferencias(Guid id)
        {
            var query = "select CHAVE_NFE_REF from CONSUMIVEIS_NOTA_FISCAL_REFERENCIA where CONSUMIVEL_ID = @CONSUMIVEL_ID";
            // The id is compared as its string form. Keys are trimmed, and blank or null ones are
            // dropped.
            return _manager.SqlQuery(query, new Data.PairColumnValue("CONSUMIVEL_ID", id.ToString())).DataTable.Select().ToList()
                .Select(item => item["CHAVE_NFE_REF"]?.ToString()?.Trim())
                .Where(chave => !string.IsNullOrWhiteSpace(chave)).ToList();
        }

        public List<entities.Pagamento> GetPagamentosSAT(string idCfSAT)
        {
            // GetQueryPagamentosSAT gets the id directly, and no parameters are passed to
            // SqlQuery.
            var res = _manager.SqlQuery(GetQueryPagamentosSAT(idCfSAT));
            // Each row becomes one payment. NUMERO_TITULO fills the title number, the cheque
            // number and the card code alike. Both dates are converted with DateTime.Today as the
            // argument. CMC7 is always empty, and every payment is marked Confirmado.
            return res.DataTable.Select().ToList()
                .Select(item => new entities.Pagamento
                {
                    Venda = new entities.Venda { Ticket = item["TICKET"]?.ToString()?.TrimEnd(), Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd() }, Emissao = item["DATA_VENDA"].ToDateTime(DateTime.Today) },
                    Parcela = item["PARCELA"]?.ToString()?.TrimEnd(),
                    Tipo = new TipoPagamento { Codigo = item["TIPO_PGTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_TIPO_PGTO"]?.ToString()?.TrimEnd() },
                    Valor = item["VALOR"].ToDecimal(),
                    Vencimento = item["VENCIMENTO"].ToDateTime(DateTime.Today),
                    Titulo = new TituloPagamento { Numero = item["NUMERO_TITULO"]?.ToString()?.TrimEnd() },
                    Cheque = new ChequePagamento { Banco = item["BANCO"]?.ToString()?.TrimEnd(), Agencia = item["AGENCIA"]?.ToString()?.TrimEnd(), ContaCorrente = item["CONTA_CORRENTE"]?.ToString()?.TrimEnd(), CMC7 = string.Empty, Numero = item["NUMERO_TITULO"]?.ToString()?.TrimEnd() },
                    Cartao = new CartaoPagamento { Administradora = new Administradora { Codigo = item["CODIGO_ADMINISTRADORA"]?.ToString()?.TrimEnd(), Nome = item["ADMINISTRADORA"]?.ToString()?.TrimEnd() }, Codigo = item["NUMERO_TITULO"]?.ToString()?.TrimEnd(), Autorizacao = item["NUMERO_APROVACAO_CARTAO"]?.ToString()?.TrimEnd(), NumeroParcelas = item["PARCELAS_CARTAO"].ToInt32() },
                    ValorCancelado = item["VALOR_CANCELADO"].ToDecimal(),
                    Confirmado = true
                }).ToList();
        }
    }
}
