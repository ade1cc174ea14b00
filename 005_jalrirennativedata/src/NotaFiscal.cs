/*
 * Reads and writes fiscal notes and their items, taxes, payments, stored XML/PDF files and
 * correction letters in a SQL Server database, all through the single Manager held by the class.
 * Most reads start from GetQuery, which selects CNotaFiscal rows of the current branch left-joined
 * to CVendaVarejo. Callers wrap that text as "select * from (...) as sub where ..." and map the
 * rows to entities with ConvertData, ConvertDataList or ConvertDataInutilizadas. Most writes are
 * UPDATE statements on Invoice joined to CNotaFiscal by ID and filtered by branch code, note
 * number and series. Values go into the SQL either through Escape inside quoted literals or as
 * named PairColumnValue parameters. The branch code comes from the session's Config.CodLoja, or
 * from the "POS.Filial.Codigo" parameter when there is no session.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System.Data;

namespace jalriren.nativedata
{
    /// <summary>
    /// Implements INotaFiscal; the only instance state is the injected Manager, so every method
    /// builds a fresh query and nothing is cached between calls.
    /// </summary>
    public class NotaFiscal: INotaFiscal
    {
        /// <summary>
        /// Supplies the SQL entry points (SqlQuery, SqlQueryUniq, SqlExecute), the HTTP context
        /// whose Session selects where the branch code is read from, and Config.CodLoja, which many
        /// filters and updates embed directly.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Binds to System.Web.HttpContext.Current, so the Manager takes the request of the calling
        /// thread; use the other constructor to pass a Manager built elsewhere.
        /// </summary>
        public NotaFiscal()
            : this(new Manager(System.Web.HttpContext.Current))
        {

        }

        /// <summary>
        /// Stores the Manager as given with no null check, so a null argument only fails when the
        /// first query runs.
        /// </summary>
        public NotaFiscal(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, which C# concatenation and interpolation
        /// turn into an empty string, so the SQL receives ''.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list typed by a caller into the body of a SQL IN (...) list.
        /// Quoted items may hold commas and doubled quotes; digit-only unquoted items stay bare;
        /// every other item is re-quoted and escaped. Trace of "'T''1',02,AB": the quoted item
        /// reads T, then '' becomes one quote, then 1, giving T'1 and the output 'T''1'; 02 stays
        /// 02; AB becomes 'AB'; result 'T''1',02,'AB'. An empty or separator-only input gives an
        /// empty string, and a null input throws at lista.Length.
        /// </summary>
        private static string ListaSql(string lista)
        {
            var itens = new List<string>();
            // i is the one cursor shared by all three branches; each branch must advance it, or
            // the outer loop never ends.
            var i = 0;
            while (i < lista.Length)
            {
                var c = lista[i];
                // An opening quote starts a quoted item whose text runs to the matching closing
                // quote.
                if (c == '\'')
                {
                    var valor = new System.Text.StringBuilder();
                    // Steps past the opening quote so it is not copied into the value.
                    i++;
                    while (i < lista.Length)
                    {
                        if (lista[i] == '\'')
                        {
                            // Inside a quoted item, two quotes in a row stand for one literal
                            // quote, and both characters are consumed.
                            if (i + 1 < lista.Length && lista[i + 1] == '\'')
                            {
                                valor.Append('\'');
                                i += 2;
                                continue;
                            }
                            // A single quote closes the item. If the input ends with no closing
                            // quote, the inner loop stops at the end of the string and the partial
                            // item is still added.
                            i++;
                            break;
                        }
                        valor.Append(lista[i++]);
                    }
                    // The builder holds the unescaped text, so it is escaped again before being
                    // wrapped in quotes for SQL.
                    itens.Add("'" + Escape(valor.ToString()) + "'");
                }
                else if (c == ',' || char.IsWhiteSpace(c))
                {
                    // Commas and whitespace between items are skipped one character at a time, so
                    // "A , B" yields the same two items as "A,B".
                    i++;
                }
                else
                {
                    // An unquoted item starts at a character that is not whitespace and runs up to
                    // the next comma or quote; inner spaces are kept, e.g. "A B" becomes 'A B'.
                    var inicio = i;
                    while (i < lista.Length && lista[i] != ',' && lista[i] != '\'')
                        i++;
                    var valor = lista.Substring(inicio, i - inicio).Trim();
                    // Only tokens whose characters are all digits are emitted without quotes. The
                    // first character is never whitespace, so the trimmed token is never empty.
                    itens.Add(valor.All(char.IsDigit) ? valor : "'" + Escape(valor) + "'");
                }
            }
            return string.Join(",", itens);
        }

        /// <summary>
        /// Maps each row of a GetQuery-shaped result to a full NotaFiscal graph: emitter branch,
        /// series, consumer, addressee, carrier, SEFAZ data, volume, weight, amounts and terminal.
        /// It needs every column it reads to exist in the row, including the aliases GetQuery adds
        /// (Consumivel.ID and the VendaVarejo.* columns), so it cannot take results of the narrower
        /// inutilization query.
        /// </summary>
        private List<entities.NotaFiscal> ConvertData(TableControl source)
        {
            // Most text fields are TrimEnd'ed; RazaoSocial, InscricaoEstadual, CNPJ, Notas,
            // Sefaz.QRCode, the terminal fields and CPF are taken as stored. Emissao and
            // DataMovimentacao pass DateTime.Today to ToDateTime. FreteAPagar and TipoFrete both
            // read the TipoFrete column, the carrier's NomeCompleto repeats its Nome, and
            // NaturezaOperacao.Ativo is always true. QuantidadeCancelada and ValorCancelado copy
            // Quantidade and ValorTotal only when IndicaCancelada is true: a cancelled note with
            // ValorTotal 150.00 gets Valor 150.00 and ValorCancelado 150.00, while the same note
            // not cancelled gets ValorCancelado 0.
            var itens = source.DataTable.Select().ToList().Select(item => new entities.NotaFiscal()
            {
                ID = item["ID"].ToGuid(),
                IDCFSAT = item["SAT.NumeroEquipamento"].ToString(),
                ConsumivelID = item["Consumivel.ID"].ToGuidNullable(),
                IndicaPresencial = item["IndicaPresencaComprador"].ToBooleanNullable(),
                Filial = new entities.Filial()
                {
                    Codigo = item["Emitente.Filial.CodigoLoja"]?.ToString()?.TrimEnd(),
                    Nome = item["Emitente.Nome"]?.ToString()?.TrimEnd(),
                    NomeCompleto = item["Emitente.RazaoSocial"].ToString(),
                    InscricaoEstadual = item["Emitente.InscricaoEstadual"].ToString(),
                    CNPJ = item["Emitente.CNPJ"].ToString(),
                    Endereco = new entities.Endereco()
                    {
                        Linha1 = item["Emitente.EnderecoCobranca.Linha1"]?.ToString()?.TrimEnd(),
                        Linha2 = item["Emitente.EnderecoCobranca.Linha2"]?.ToString()?.TrimEnd(),
                        Linha3 = item["Emitente.EnderecoCobranca.Linha3"]?.ToString()?.TrimEnd(),
                        Bairro = item["Emitente.EnderecoCobranca.Bairro"]?.ToString()?.TrimEnd(),
                        CEP = item["Emitente.EnderecoCobranca.CEP"]?.ToString()?.TrimEnd(),
                        Cidade = new Cidade()
                        {
                            CodigoIBGE = item["Emitente.EnderecoCobranca.Cidade.CodigoIBGE"]?.ToString()?.TrimEnd(),
                            Nome = item["Emitente.EnderecoCobranca.Cidade.Nome"]?.ToString()?.TrimEnd()
                        },
                        Estado = new Estado()
                        {
                            CodigoIBGE = item["Emitente.EnderecoCobranca.Estado.CodigoIBGE"]?.ToString()?.TrimEnd(),
                            Sigla = item["Emitente.EnderecoCobranca.Estado.Sigla"]?.ToString()?.TrimEnd()
                        }
                    }
                },
                Numero = item["Codigo"]?.ToString()?.TrimEnd(),
                Serie = new SerieNF()
                {
                    Codigo = item["Serie.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Serie.Nome"]?.ToString()?.TrimEnd(),
                    Especie = new entities.EspecieSerie()
                    {
                        Codigo = item["Serie.Especie.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["Serie.Especie.Nome"]?.ToString()?.TrimEnd(),
                        NumeroModeloFiscal = item["Serie.Especie.NumeroModeloFiscal"]?.ToString()?.TrimEnd(),
                    }
                },
                NumeroModeloFiscal = item["NumeroModeloFiscal"]?.ToString()?.TrimEnd(),
                Cliente = new entities.Cliente()
                {
                    Codigo = item["Consumidor.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Consumidor.Nome"]?.ToString()?.TrimEnd(),
                    NomeCompleto = item["Consumidor.NomeCompleto"]?.ToString()?.TrimEnd(),
                    CPF = item["Consumidor.CPF"]?.ToString()?.TrimEnd(),
                    RG = item["Consumidor.RG"]?.ToString()?.TrimEnd(),
                    Email = item["Consumidor.Email"]?.ToString()?.TrimEnd(),
                    Endereco = new Endereco()
                    {
                        Linha1 = item["Consumidor.EnderecoCobranca.Linha1"]?.ToString()?.TrimEnd(),
                        Linha2 = item["Consumidor.EnderecoCobranca.Linha2"]?.ToString()?.TrimEnd(),
                        Linha3 = item["Consumidor.EnderecoCobranca.Linha3"]?.ToString()?.TrimEnd(),
                        Bairro = item["Consumidor.EnderecoCobranca.Bairro"]?.ToString()?.TrimEnd(),
                        CEP = item["Consumidor.EnderecoCobranca.CEP"]?.ToString()?.TrimEnd(),
                        Cidade = new Cidade()
                        {
                            CodigoIBGE = item["Consumidor.EnderecoCobranca.Cidade.CodigoIBGE"]?.ToString()?.TrimEnd(),
                            Nome = item["Consumidor.EnderecoCobranca.Cidade.Nome"]?.ToString()?.TrimEnd()
                        },
                        Estado = new Estado()
                        {
                            CodigoIBGE = item["Consumidor.EnderecoCobranca.Estado.CodigoIBGE"]?.ToString()?.TrimEnd(),
                            Sigla = item["Consumidor.EnderecoCobranca.Estado.Sigla"]?.ToString()?.TrimEnd()
                        }
                    },
                    PessoaFisica = item["Consumidor.PessoaFisica"] == null ? (bool?)null : item["Consumidor.PessoaFisica"].ToBoolean(),
                },
                Terceiro = new entities.Terceiro()
                {
                    Codigo = item["Destinatario.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Destinatario.Nome"]?.ToString()?.TrimEnd(),
                    CNPJ = item["Destinatario.CNPJ"]?.ToString()?.TrimEnd(),
                    InscricaoEstadual = item["Destinatario.InscricaoEstadual"]?.ToString()?.TrimEnd(),
                    RazaoSocial = item["Destinatario.RazaoSocial"]?.ToString()?.TrimEnd(),

                    Endereco = new Endereco()
                    {
                        Linha1 = item["Destinatario.EnderecoCobranca.Linha1"]?.ToString()?.TrimEnd(),
                        Linha2 = item["Destinatario.EnderecoCobranca.Linha2"]?.ToString()?.TrimEnd(),
                        Linha3 = item["Destinatario.EnderecoCobranca.Linha3"]?.ToString()?.TrimEnd(),
                        Bairro = item["Destinatario.EnderecoCobranca.Bairro"]?.ToString()?.TrimEnd(),
                        CEP = item["Destinatario.EnderecoCobranca.CEP"]?.ToString()?.TrimEnd(),
                        Cidade = new Cidade()
                        {
                            CodigoIBGE = item["Destinatario.EnderecoCobranca.Cidade.CodigoIBGE"]?.ToString()?.TrimEnd(),
                            Nome = item["Destinatario.EnderecoCobranca.Cidade.Nome"]?.ToString()?.TrimEnd()
                        },
                        Estado = new Estado()
                        {
                            CodigoIBGE = item["Destinatario.EnderecoCobranca.Estado.CodigoIBGE"]?.ToString()?.TrimEnd(),
                            Sigla = item["Destinatario.EnderecoCobranca.Estado.Sigla"]?.ToString()?.TrimEnd()
                        }
                    }
                },
                Emissao = item["Emissao"].ToDateTime(DateTime.Today),
                DataMovimentacao = item["DataMovimentacao"].ToDateTime(DateTime.Today),
                NaturezaOperacao = new NaturezaOperacao()
                {
                    CFOP = item["NaturezaOperacao.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["NaturezaOperacao.Nome"]?.ToString()?.TrimEnd(),
                    TipoMovimentacao = item["TipoMovimentacao"].ToEnum(IndicaTipoMovimentacao.Entrada),
                    Ativo = true
                },
                NFE = new entities.NotaFiscal.NFENotaFiscal()
                {
                    Chave = item["Sefaz.Chave"]?.ToString()?.TrimEnd(),
                    DataAutorizacao = item["Sefaz.DataAutorizacao"].ToDateTimeNullable(),
                    MotivoCancelamento = item["Sefaz.Cancelamento.Motivo"]?.ToString()?.TrimEnd(),
                    ProtocoloAutorizacao = item["Sefaz.ProtocoloAutorizacao"]?.ToString()?.TrimEnd(),
                    ProtocoloCancelamento = item["Sefaz.Cancelamento.Protocolo"]?.ToString()?.TrimEnd(),
                    Status = item["Sefaz.Status"]?.ToString()?.TrimEnd(),
                    TipoEmissao = item["Sefaz.TipoEmissao"].ToEnum<TipoEmissaoNFENotaFiscal>(0)
                },
                URLNota = item["Sefaz.QRCode"].ToString(),
                IndicaCancelada = item["IndicaCancelada"].ToBoolean(),
                DataCancelamento = item["DataCancelamento"].ToDateTimeNullable(),
                IndicaConsumidor = item["IndicaConsumidor"].ToBoolean(),
                IndicaImpressa = item["IndicaImpressa"].ToBoolean(),
                Notas = item["Notas"]?.ToString(),
                Origem = item["Origem"].ToEnumNullable<OrigemNotaFiscal>(),
                Volume = new entities.NotaFiscal.VolumeNotaFiscal()
                {
                    Marca = item["Volume.Marca"]?.ToString()?.TrimEnd(),
                    Quantidade = item["Volume.Quantidade"].ToInt32(),
                    Tipo = item["Volume.Tipo"]?.ToString()?.TrimEnd()
                },
                Peso = new entities.NotaFiscal.PesoNotaFiscal()
                {
                    Bruto = item["Peso.Bruto"].ToDouble(),
                    Liquido = item["Peso.Liquido"].ToDouble()
                },
                FreteAPagar = item["TipoFrete"].ToInt32(),
                TipoFrete = item["TipoFrete"].ToEnumNullable<entities.TipoFrete>(),
                Transportadora = new Transportadora()
                {
                    Codigo = item["Transportadora.Empresa.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Transportadora.Empresa.Nome"]?.ToString()?.TrimEnd(),
                    NomeCompleto = item["Transportadora.Empresa.Nome"]?.ToString()?.TrimEnd(),
                    CNPJ = item["Transportadora.Empresa.CNPJ"]?.ToString()?.TrimEnd(),
                    IE = item["Transportadora.Empresa.IE"]?.ToString()?.TrimEnd(),
                    Endereco = new Endereco()
                    {
                        CEP = item["Transportadora.EnderecoCobranca.CEP"]?.ToString()?.TrimEnd(),
                        Linha1 = item["Transportadora.EnderecoCobranca.Linha1"]?.ToString()?.TrimEnd(),
                        Linha2 = item["Transportadora.EnderecoCobranca.Linha2"]?.ToString()?.TrimEnd(),
                        Bairro = item["Transportadora.EnderecoCobranca.Bairro"]?.ToString()?.TrimEnd(),
                        Linha3 = item["Transportadora.EnderecoCobranca.Linha3"]?.ToString()?.TrimEnd(),
                        Cidade = new Cidade()
                        {
                            Nome = item["Transportadora.EnderecoCobranca.Cidade.Nome"]?.ToString()?.TrimEnd(),
                            CodigoIBGE = item["Transportadora.EnderecoCobranca.Cidade.CodigoIBGE"]?.ToString()?.TrimEnd()
                        },
                        Estado = new Estado()
                        {
                            Sigla = item["Transportadora.EnderecoCobranca.Estado.Sigla"]?.ToString()?.TrimEnd(),
                            CodigoIBGE = item["Transportadora.EnderecoCobranca.Estado.CodigoIBGE"]?.ToString()?.TrimEnd()
                        }
                    }
                },
                QuantidadeCancelada = item["IndicaCancelada"].ToBoolean() ? item["Quantidade"].ToInt32() : 0,
                Quantidade = item["Quantidade"].ToInt32(),
                Desconto = item["ValorDesconto"].ToDecimal(),
                Encargo = item["ValorEncargo"].ToDecimal(),
                ValorFrete = item["ValorFrete"].ToDecimal(),
                ValorSeguro = item["ValorSeguro"].ToDecimal(),
                ValorCancelado = item["IndicaCancelada"].ToBoolean() ? item["ValorTotal"].ToDecimal() : 0,
                ValorItens = item["ValorItens"].ToDecimal(),
                Valor = item["ValorTotal"].ToDecimal(),
                ValorTroca = item["VendaVarejo.ValorTroca"].ToDecimal(),
                Terminal = new entities.Terminal()
                {
                    Codigo = item["VendaVarejo.Terminal.Codigo"].ToString(),
                    IP = item["VendaVarejo.Terminal.IP"].ToString(),
                    CodigoImpressora = item["VendaVarejo.Terminal.CodigoImpressora"].ToString(),
                    Impressora = item["VendaVarejo.Terminal.NomeImpressora"].ToString(),
                },
                ErrosEnvioSAT = item["SAT.QuantidadeFalhas"].ToInt32(),
                Cpf = item["CPF"].ToString()
            }).ToList();

            // The list is built with ToList, so callers get rows already read; an empty table
            // gives an empty list.
            return itens;
        }

        /// <summary>
        /// Maps the narrow column set of inutilization rows: ID, number, series code, model number,
        /// SEFAZ status, date and notes. The model number is read from the
        /// Serie.Especie.NumeroModeloFiscal column and written both to the series species and to
        /// the note itself.
        /// </summary>
        private List<entities.NotaFiscal> ConvertDataInutilizadas(TableControl source)
        {
            // Xml is decoded from base64 as UTF-8 only when its text is not empty; otherwise it is
            // "". A value that is not valid base64 throws FormatException from
            // Convert.FromBase64String.
            var itens = source.DataTable.Select().ToList().Select(item => new entities.NotaFiscal()
            {
                ID = item["ID"].ToGuid(),
                Numero = item["Codigo"]?.ToString()?.TrimEnd(),
                Serie = new SerieNF()
                {
                    Codigo = item["Serie.Codigo"]?.ToString()?.TrimEnd(),
                    Especie = new entities.EspecieSerie()
                    {
                        NumeroModeloFiscal = item["Serie.Especie.NumeroModeloFiscal"]?.ToString()?.TrimEnd(),
                    }
                },
                NumeroModeloFiscal = item["Serie.Especie.NumeroModeloFiscal"]?.ToString()?.TrimEnd(),
                NFE = new entities.NotaFiscal.NFENotaFiscal()
                {
                    Status = item["Sefaz.Status"]?.ToString()?.TrimEnd()
                },
                Emissao = item["Emissao"].ToDateTime(DateTime.Today),
                Notas = item["Notas"]?.ToString(),
                Xml = string.IsNullOrEmpty(item["Xml"].ToString()) ? "" : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(item["Xml"].ToString()))
            }).ToList();

            return itens;
        }
        /// <summary>
        /// Builds the base SELECT that all note listings share. It is returned without extra
        /// conditions because the computed aliases (Consumivel.ID, VendaVarejo.*) cannot be used in
        /// a WHERE of the same SELECT in SQL; callers wrap it as a subquery and filter on those
        /// names from outside. The left join keeps notes that have no retail sale, and a note with
        /// several matching CVendaVarejo rows comes back once per row.
        /// </summary>
        private string GetQuery()
        {
            var codigoFilial = "";
            // Without a session the branch code comes from the POS configuration parameter; with a
            // session it comes from the Manager's Config.
            if (_manager.Context.Session == null)
            {
                // A new Config is created on each call. A missing parameter gives null through ?.,
                // which the later concatenation turns into an empty code, so no branch rows would
                // match.
                codigoFilial = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
            }
            else
            {
                codigoFilial = _manager.Config.CodLoja;
            }

            // Consumivel.ID carries the note ID only when IndicaConsumivel = 1 and is null
            // otherwise, which ConvertData reads with ToGuidNullable. The (nolock) hints make SQL
            // Server read without shared locks, so rows still being written may be seen.
            var query = @"
                select 
				    a.*,
                    [Consumivel.ID] = case when IndicaConsumivel = 1 then a.ID else null end,
                    [VendaVarejo.ID] = b.ID,
                    [VendaVarejo.Codigo] = b.Codigo,
                    [VendaVarejo.Terminal.Codigo] = b.[Terminal.Codigo],
                    [VendaVarejo.Terminal.IP] = b.[Terminal.IP],
                    [VendaVarejo.Terminal.CodigoImpressora] = b.[Terminal.CodigoImpressora],
                    [VendaVarejo.Terminal.NomeImpressora] = b.[Terminal.NomeImpressora],
                    [VendaVarejo.ValorTroca] = b.ValorTroca
                    from CNotaFiscal a (nolock)
                        left join CVendaVarejo b (nolock) on a.ID = b.[NotaFiscal.ID]
                    where a.[Emitente.Filial.CodigoLoja] = '" + codigoFilial + @"'
                    ";

            return query;
        }

        /// <summary>
        /// Builds the filtered listing query shared by GetAll and Count when the status is a single
        /// string. Each filter adds a fragment starting with exactly " and " (five characters), and
        /// Substring(5) removes the first one. Example: with only cpf "123", where is " and
        /// [Consumidor.CPF] = '123'", and the final text is "select * from (...) as sub where
        /// [Consumidor.CPF] = '123'". Any new fragment must keep the same five-character prefix.
        /// </summary>
        private string GetQueryAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, string statusNota)
        {
            var query = GetQuery();

            var where = string.Empty;

            // The search key is matched with LIKE against the note number, consumer code, name and
            // CPF joined into one string. coalesce keeps a null consumer field from turning the
            // whole concatenation null; the pattern comes from ToSqlSearchKey.
            if (!String.IsNullOrWhiteSpace(chaves))
                where += " and Codigo + coalesce([Consumidor.Codigo], '') + coalesce([Consumidor.Nome], '') + coalesce([Consumidor.CPF], '') like '" + chaves.ToSqlSearchKey() + "'";
            if (!String.IsNullOrWhiteSpace(cpf))
                where += " and [Consumidor.CPF] = '" + Escape(cpf) + "'";
            // Both date bounds are inclusive and are written as quoted literals produced by
            // ToSqlString.
            if (emissaoDe.HasValue)
                where += " and [Emissao] >= '" + emissaoDe.Value.ToSqlString() + "'";
            if (emissaoAte.HasValue)
                where += " and [Emissao] <= '" + emissaoAte.Value.ToSqlString() + "'";
            // Amount bounds are also inclusive and are sent as quoted literals compared with
            // ValorTotal.
            if (totalDe.HasValue)
                where += " and [ValorTotal] >= '" + totalDe.Value.ToSqlString() + "'";
            if (totalAte.HasValue)
                where += " and [ValorTotal] <= '" + totalAte.Value.ToSqlString() + "'";
            // A single status is an exact match on [Sefaz.Status].
            if (!string.IsNullOrWhiteSpace(statusNota))
                where += $" and [Sefaz.Status] = '{Escape(statusNota)}'";
            // The model filter comes last. GetTipoNota takes the accumulated where text and
            // returns it extended, so its fragment also starts with " and ".
            if (!string.IsNullOrWhiteSpace(tipoNota))
                where = GetTipoNota(tipoNota, where);

            // With no filter at all the base query is returned unwrapped, and it is still limited
            // to the current branch.
            if (!String.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5);

            return query;
        }

        /// <summary>
        /// Same filters as the string-status overload, except that statusNota is a list turned into
        /// an IN condition; a null or empty list adds no status filter.
        /// </summary>
        private string GetQueryAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, List<string> statusNota)
        {
            var query = GetQuery();

            var where = string.Empty;

            if (!String.IsNullOrWhiteSpace(chaves))
                where += " and Codigo + coalesce([Consumidor.Codigo], '') + coalesce([Consumidor.Nome], '') + coalesce([Consumidor.CPF], '') like '" + chaves.ToSqlSearchKey() + "'";
            if (!String.IsNullOrWhiteSpace(cpf))
                where += " and [Consumidor.CPF] = '" + Escape(cpf) + "'";
            if (emissaoDe.HasValue)
                where += " and [Emissao] >= '" + emissaoDe.Value.ToSqlString() + "'";
            if (emissaoAte.HasValue)
                where += " and [Emissao] <= '" + emissaoAte.Value.ToSqlString() + "'";
            if (totalDe.HasValue)
                where += " and [ValorTotal] >= '" + totalDe.Value.ToSqlString() + "'";
            if (totalAte.HasValue)
                where += " and [ValorTotal] <= '" + totalAte.Value.ToSqlString() + "'";
            if (statusNota != null && statusNota.Count > 0)
            {
                // Each status is escaped and quoted separately, e.g. ["1","2"] becomes '1','2'.
                var status = String.Join(",", statusNota.Select(s => "'" + Escape(s) + "'"));
                where += $" and [Sefaz.Status] in ({status})";
            }

            // The same JSON model filter as in the string-status overload, appended after the
            // status condition.
            if (!string.IsNullOrWhiteSpace(tipoNota))
                where = GetTipoNota(tipoNota, where);

            // Same Substring(5) step that strips the leading " and " of the first fragment.
            if (!String.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5);

            return query;
        }

        /// <summary>
        /// Builds the query for inutilization records: notes with SEFAZ status '59' and no
        /// inutilization date, joined to Invoice. It renames the columns to the names the outer
        /// filters use (Codigo, Emissao, Notas), so the same " and ..." fragments and the sub
        /// wrapper apply as in GetQueryAll.
        /// </summary>
        private string GetQueryAllInutilizadas(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, string statusNota)
        {
            var query = $@"
                --Traz somente os registros de inutilização de notas que não foram criadas ainda na base.
                select 
	                [ID] = a.ID,
	                [Codigo] = a.Codigo,
	                [Serie.Codigo] = a.[Serie.Codigo],
                    [NumeroModeloFiscal] = a.[NumeroModeloFiscal],
                    [Sefaz.Status] = a.[Sefaz.Status],
	                [Emissao] = a.[Sefaz.Inutilizacao.Data],
	                [Notas] = a.[Sefaz.Inutilizacao.Motivo]
                    from [CNotaFiscal] a (nolock)
                        join [Invoice] b (nolock) on a.ID = b.ID
                    where a.[Sefaz.Status] = '59'
                        and a.[Sefaz.Inutilizacao.Data] is null
                ";

            var where = string.Empty;

            // Here the search concatenates note number, series code and model number, each
            // null-guarded with coalesce.
            if (!String.IsNullOrWhiteSpace(chaves))
                where += " and coalesce([Codigo], '') + coalesce([Serie.Codigo], '') + coalesce([NumeroModeloFiscal], '') like '" + chaves.ToSqlSearchKey() + "'";
            if (emissaoDe.HasValue)
                where += " and [Emissao] >= '" + emissaoDe.ToSqlString() + "'";
            if (emissaoAte.HasValue)
                where += " and [Emissao] <= '" + emissaoAte.ToSqlString() + "'";
            if (!String.IsNullOrWhiteSpace(cpf))
                where += " and [CPF] like '" + Escape(cpf) + "'";
            // The status filter here is ANDed with the fixed status in the inner query.
            if (!string.IsNullOrWhiteSpace(statusNota))
                where += $" and [Sefaz.Status] = '{Escape(statusNota)}'";
            // The model filter uses the same JSON array format as GetQueryAll.
            if (!string.IsNullOrWhiteSpace(tipoNota))
                where = GetTipoNota(tipoNota, where);

            // The same Substring(5) step as in GetQueryAll.
            if (!String.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5);

            return query;
        }

        /// <summary>
        /// Turns tipoNota, a JSON array text such as ["55","65"], into an OR group of model numbers
        /// appended to where. The array is wrapped as {Data:...} because JObject.Parse needs an
        /// object, and Json.NET accepts the unquoted property name. Trace: the first item gets "
        /// and (", the next ones " OR ", giving " and ( [NumeroModeloFiscal] = '55' OR
        /// [NumeroModeloFiscal] = '65')". Text that is not valid JSON throws JsonReaderException,
        /// and a non-array value throws InvalidCastException at the cast.
        /// </summary>
        private static string GetTipoNota(string tipoNota, string where)
        {
            var dataArray = JObject.Parse("{Data:" + tipoNota + "}");
            var tipoModelos = (JArray)dataArray["Data"];

            var modelosSql = "";

            foreach (var modelo in tipoModelos)
            {
                // The first model opens the group with " and (", which keeps the five-character "
                // and " prefix the callers strip; later models are joined with OR.
                modelosSql += modelosSql == "" ? " and (" : " OR ";
                // For a JSON string item, ToString gives its text without the JSON quotes, and
                // Escape then doubles any single quote.
                modelosSql += $" [NumeroModeloFiscal] = '{Escape(modelo.ToString())}'";
            }

            where += modelosSql + ")";
            return where;
        }

        /// <summary>
        /// Finds a note by number and series in the current branch, then runs a second query for
        /// the stored XML and the PDF content. The second query inner-joins File on eDocPdfID, so a
        /// note with no PDF gets neither Xml nor PDFFile. It also matches B.[Emitente.Codigo] to
        /// Config.CodLoja and does not use the session/parameter choice of GetQuery.
        /// </summary>
        public entities.NotaFiscal Get(string nf_numero, string serie_nf)
        {
            // Number and series are compared as the outer sub columns [Codigo] and [Serie.Codigo].
            var query = @"select * from (" + GetQuery() + ") as sub where [Codigo] = '" + Escape(nf_numero) + "' and [Serie.Codigo] = '" + Escape(serie_nf) + "'";

            // FirstOrDefault returns null when nothing matches. When the left join yields several
            // rows, which one comes first is not fixed, because there is no ORDER BY.
            var nota = this.ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            //sql para trazer o xml e o pdf da nota gerada
            var query2 = $@"select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '{Escape(nf_numero)}' and B.[Serie.Codigo] = '{Escape(serie_nf)}' and B.[Emitente.Codigo] = '{_manager.Config.CodLoja}'";

            // Runs as a separate round trip; its result only fills Xml and PDFFile on the note
            // already mapped.
            var xmlData = _manager.SqlQuery(query2);

            if (xmlData.HasRows)
            {
                // Only the first row is used.
                var data = xmlData.DataTable.Select().ToList().Select(queryItem => new { Xml = queryItem["Xml"].ToString(), Pdf = queryItem["Pdf"].ToString() }).FirstOrDefault();
                if (data != null)
                {
                    // The XML is stored as base64 text and decoded as UTF-8; the PDF stays base64
                    // in PDFFile.
                    nota.Xml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data.Xml));
                    nota.PDFFile = data.Pdf;
                }
            }

            return nota;
        }

        /// <summary>
        /// Returns the InvoiceKey values recorded in InvoiceReference for the given invoice ID, or
        /// an empty list when there are none. The Guid is formatted into the literal directly; its
        /// text holds only hex digits and hyphens.
        /// </summary>
        public List<string> GetReferencias(Guid id)
        {
            var query = $"select InvoiceKey from InvoiceReference where InvoiceID = '{id}'";

            var referencias = _manager.SqlQuery(query);

            List<string> refs = referencias.DataTable.Select().ToList().
                Select(item => item["InvoiceKey"].ToString()).ToList();

            return refs;
        }

        /// <summary>
        /// Same as the number/series lookup, but it also requires the retail sale terminal and the
        /// SEFAZ key to match. ISNULL(..., '') lets an empty terminal argument match a note with no
        /// retail sale, e.g. terminal "" matches a row whose VendaVarejo.Terminal.Codigo is null.
        /// The XML/PDF query below still filters only by number, series and branch.
        /// </summary>
        public entities.NotaFiscal Get(string nf_numero, string serie_nf, string terminal, string chave)
        {
            var query = @"select * from (" + GetQuery() + ") as sub where [Codigo] = '" + Escape(nf_numero) + "' and [Serie.Codigo] = '" + Escape(serie_nf) + "' and ISNULL([VendaVarejo.Terminal.Codigo], '') = '" + Escape(terminal) + "' " +
                        $" and [Sefaz.Chave] = '{Escape(chave)}'";
            // Null when no row matches all four conditions.
            var nota = this.ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            //sql para trazer o xml e o pdf da nota gerada
            var query2 = $@"select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '{Escape(nf_numero)}' and B.[Serie.Codigo] = '{Escape(serie_nf)}' and B.[Emitente.Codigo] = '{_manager.Config.CodLoja}'";

            // The second round trip runs only to attach XML and PDF, as in the other overload.
            var xmlData = _manager.SqlQuery(query2);

            if (xmlData.HasRows)
            {
                var data = xmlData.DataTable.Select().ToList().Select(queryItem => new { Xml = queryItem["Xml"].ToString(), Pdf = queryItem["Pdf"].ToString() }).FirstOrDefault();
                if (data != null)
                {
                    // Base64 is decoded as UTF-8, as in the other overload.
                    nota.Xml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data.Xml));
                    nota.PDFFile = data.Pdf;
                }
            }

            return nota;
        }

        /// <summary>
        /// Looks up a note by ID in the current branch and returns the ConvertData mapping, or
        /// null; unlike the number/series overloads, it does not load XML or PDF.
        /// </summary>
        public entities.NotaFiscal Get(Guid id)
        {
            var query = $@"select * from ({ GetQuery() }) as sub where [ID] = '{id}'";

            var nota = this.ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            return nota;
        }

        /// <summary>
        /// Pages through notes matching the GetQueryAll filters, using the single-status overload.
        /// When sortexpression is empty, ToDefault supplies the ordering "Emissao desc,
        /// [Serie.Codigo], Codigo desc"; skip and take go to the paging overload of SqlQuery.
        /// </summary>
        public List<entities.NotaFiscal> GetAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, int skip, int take, string order, string tipoNota, string statusNota)
        {
            var query = GetQueryAll(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota);

            return this.ConvertData(_manager.SqlQuery(query, sortexpression.ToDefault("Emissao desc, [Serie.Codigo], Codigo desc"), skip, take));
        }

        /// <summary>
        /// Uses the list-status filters. Paging and the fallback sort happen only when both skip
        /// and take have values, and the rows are then mapped by ConvertData. Otherwise the
        /// unpaged, unsorted query is mapped by ConvertDataList, which fills only a few fields (no
        /// ID, consumer or SEFAZ key). Example: skip = 0 with take = null returns every match in
        /// that reduced shape.
        /// </summary>
        public List<entities.NotaFiscal> GetAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, int? skip, int? take, string order, string tipoNota, List<string> statusNota)
        {
            var query = GetQueryAll(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota);

            var list = new List<entities.NotaFiscal>();

            if (skip.HasValue && take.HasValue)
                list = this.ConvertData(_manager.SqlQuery(query, sortexpression.ToDefault("Emissao desc, [Serie.Codigo], Codigo desc"), skip.Value, take.Value));
            else
                list = this.ConvertDataList(_manager.SqlQuery(query));

            return list;
        }

        /// <summary>
        /// Returns every matching note with its authorization XML and, where present, its
        /// cancellation XML, followed by the matching inutilization records. There is no paging,
        /// and one extra query runs per listed note, so a large range means many round trips. The
        /// inutilization rows are appended after the others, not merged into their order.
        /// </summary>
        public List<entities.NotaFiscal> GetAllXml(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, string order, string tipoNota, string statusNota)
        {
            var query = GetQueryAll(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota);
            var queryInutilizadas = GetQueryAllInutilizadas(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota);

            // Each listed note needs Numero and Serie.Codigo, which ConvertData fills, so the
            // per-note query below can find its Invoice row.
            var list = this.ConvertData(_manager.SqlQuery(query));
            var notaInutilizadas = this.ConvertDataInutilizadas(_manager.SqlQuery(queryInutilizadas));

            foreach (var item in list)
            {
                // top (1) keeps one Invoice row per note; the branch is matched through
                // Emitente.Codigo against Config.CodLoja.
                var query2 = $@"select top (1)
	                            [Xml] = a.eDocXmlContentBase64, [XmlCancelamento] = a.eDocXmlCancelContentBase64
                            from Invoice A (nolock)
	                            inner join [CNotaFiscal] B (nolock) on A.ID = B.ID
                            where B.Codigo = '{Escape(item.Numero)}' and B.[Serie.Codigo] = '{Escape(item.Serie.Codigo)}' and B.[Emitente.Codigo] = '{_manager.Config.CodLoja}'";

                var xmlData = _manager.SqlQuery(query2);

                if (xmlData.HasRows)
                {
                    var data = xmlData.DataTable.Select().ToList().Select(queryItem => new { Xml = queryItem["Xml"].ToString(), XmlCancelamento = queryItem["XmlCancelamento"].ToString() }).FirstOrDefault();
                    if (data != null)
                    {
                        // The authorization XML is always decoded from base64; an empty stored
                        // value gives "".
                        item.Xml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data.Xml));
                        // The cancellation XML is decoded only when the stored text contains no
                        // '<', meaning it is base64 and not raw XML. Raw XML leaves
                        // XmlCancelamento unset, and an empty value decodes to "".
                        if (!(data.XmlCancelamento ?? "").Contains('<'))
                            item.XmlCancelamento = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data.XmlCancelamento));
                    }
                }
            }

            // Inutilization records are mapped by ConvertDataInutilizadas and carry only the few
            // fields it fills.
            list.AddRange(notaInutilizadas);

            return list;
        }

        /// <summary>
        /// Counts the rows GetAll (single-status overload) would return with the same filters, by
        /// wrapping the whole filtered query in count(0).
        /// </summary>
        public int Count(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, string statusNota)
        {
            var query = $"select count(0) from ({GetQueryAll(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota)}) as subcount";

            return this._manager.SqlQueryUniq(query).ToInt32();
        }

        /// <summary>
        /// Reads the items of a note in the branch (session code, or the POS parameter without a
        /// session), optionally limited to one SAT equipment number. GTIN is the first type 0
        /// barcode matching product, variant and position. CodigoBeneficiario comes from a left
        /// join on the tax composition entry whose tax code is 1, so items without that entry still
        /// appear. Items with Quantidade 0 or less are dropped after mapping, in memory.
        /// </summary>
        public List<entities.ItemNotaFiscal> GetItens(string nf_numero, string serie_nf, string idLojaCfSat = null)
        {
            var codigoFilial = "";
            if (_manager.Context.Session == null)
            {
                codigoFilial = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
            }
            else
            {
                codigoFilial = _manager.Config.CodLoja;
            }

            // The optional SAT filter is added only when idLojaCfSat is not blank.
            var query = @"
                select a.*,(
			                select top 1 Codigo from
					                CCodigoBarra b (nolock) where a.Referencia = b.[SKU.Produto.Codigo] and a.[Variante.Codigo] = b.[SKU.Variante.Codigo] and a.[Posicao.Codigo] = b.[SKU.Posicao.Codigo]
					                and Tipo = 0
			                ) as GTIN,
							c.CodigoBeneficiario
                    from [CItemNotaFiscal] a (nolock)
                        join invoice b on a.[notafiscal.id] = b.id
                        left join citemcomposicaoimposto  c on c.[ComposicaoImposto.ID] = a.[ComposicaoImposto.ID] and c.[Imposto.Codigo] = 1
                    where [NotaFiscal.Emitente.Filial.CodigoLoja] = '" + codigoFilial + @"'
                        and ([NotaFiscal.Codigo] = '" + Escape(nf_numero) + @"' and [NotaFiscal.Serie.Codigo] = '" + Escape(serie_nf) + @"')
                        " + (string.IsNullOrWhiteSpace(idLojaCfSat) ? "" : $@"and (b.[SATEquipmentNumber] = '{Escape(idLojaCfSat)}')") + @" 
                    ";

            // PrecoUnitario and Montante both take PrecoLiquido, and Subitem is the position code
            // as an integer. The Columns.Contains check returns "" for CodigoBeneficio when the
            // column is absent from the result.
            var itens = _manager.SqlQuery(query).DataTable.Select().ToList().Select(item => new entities.ItemNotaFiscal()
            {
                Item = item["Sequencia"]?.ToString()?.TrimEnd(),
                Subitem = item["Posicao.Codigo"].ToInt32(),
                Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                Nome = item["Nome"]?.ToString()?.TrimEnd(),
                CFOP = item["CFOP"]?.ToString()?.TrimEnd(),
                ExcecaoImposto = item["ComposicaoImposto.Codigo"]?.ToString()?.TrimEnd(),
                Referencia = item["Referencia"]?.ToString()?.TrimEnd(),
                Unidade = item["Unidade.Nome"]?.ToString()?.TrimEnd(),
                Quantidade = item["Quantidade"].ToInt32(),
                PrecoUnitario = item["PrecoLiquido"].ToDecimal(),
                Desconto = item["DescontoUnitario"].ToDecimal(),
                ChaveReferencia = item["SEFAZ.ChaveNotaReferenciada"].ToString(),
                CodigoBeneficio = item.Table.Columns.Contains("CodigoBeneficiario") ? item["CodigoBeneficiario"].ToString() : "",
                Montante = item["PrecoLiquido"].ToDecimal(),
                ClassificacaoFiscal = item["Fisco.NCM.Codigo"].ToString(),
                CodigoCest = item["Fisco.SubstituicaoTributaria.Codigo"].ToString(),
                CST = item["Fisco.SituacaoTributaria.Codigo"].ToString(),
                GTIN = item["GTIN"].ToString(),
                CST_IBS_CBS = item["SituacaoTributariaIBSCBS"].ToString(),
                CCLASSTRIB = item["ClassificacaoTributariaIBSCBS"].ToString(),
            }).Where(a => a.Quantidade > 0).ToList();

            return itens;
        }

        /// <summary>
        /// Returns the taxes of one item, found by branch, number, series, print sequence and
        /// position code, optionally limited by SAT equipment. When nf_numero converts to a
        /// non-empty Guid, the query is replaced by one keyed on NotaFiscal.ID, which ignores
        /// series, branch and the SAT filter. Example: a Guid string passed as nf_numero takes the
        /// ID path even when serie_nf is set.
        /// </summary>
        public List<entities.ImpostoItemNotaFiscal> GetImpostos(string nf_numero, string serie_nf, string item_impressao, int sub_item_tamanho, string idCfSAT = null)
        {
            var codigoFilial = "";
            if (_manager.Context.Session == null)
            {
                codigoFilial = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
            }
            else
            {
                codigoFilial = _manager.Config.CodLoja;
            }

            var query = $@"
                select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                        join invoice d on d.id = b.[notafiscal.id]
                    where b.[NotaFiscal.Emitente.Filial.CodigoLoja] = '{ codigoFilial }'
                        and b.[NotaFiscal.Codigo] = '{ Escape(nf_numero) }' 
                        and b.[NotaFiscal.Serie.Codigo] = '{ Escape(serie_nf) }'
                        and b.[Sequencia] = '{ Escape(item_impressao) }'
                        and b.[Posicao.Codigo] = '{ sub_item_tamanho }'
                {(string.IsNullOrWhiteSpace(idCfSAT) ? "" : $" and d.[SATEquipmentNumber] = '{Escape(idCfSAT)}'")}
                         
                        ";

            // The ID path is chosen by this Guid test before the query runs.
            if (nf_numero.ToGuid() != Guid.Empty)
            {
                query = $@"
                select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                    where b.[NotaFiscal.ID] = '{nf_numero.ToGuid()}'
                        and b.[Sequencia] = '{Escape(item_impressao)}'
                        and b.[Posicao.Codigo] = '{sub_item_tamanho}'
                        ";
            }

            // The item's rate is AliquotaBase unless that is 0, in which case Aliquota is used;
            // e.g. AliquotaBase 0 and Aliquota 18 give 18, while AliquotaBase 12 gives 12.
            // Imposto.Aliquota is the tax's default rate taken from CImposto.
            var impostos = _manager.SqlQuery(query).DataTable.Select().ToList().Select(item => new entities.ImpostoItemNotaFiscal()
            {
                Imposto = new entities.Imposto()
                {
                    Codigo = item["Imposto.Codigo"].ToInt32(),
                    Nome = item["Imposto.Nome"]?.ToString()?.TrimEnd(),
                    Aliquota = item["Imposto.Aliquota"].ToSingle(),
                    ReducaoAliquota = item["PercentualReducaoAliquota"].ToSingle()
                },
                BaseCalculo = item["BaseCalculo"].ToDecimal(),
                Valor = item["Valor"].ToDecimal(),
                Aliquota = item["AliquotaBase"].ToSingle() == 0 ? item["Aliquota"].ToSingle() : item["AliquotaBase"].ToSingle(),
                CST = item["SituacaoTributaria.Codigo"].ToString()
            }).ToList();

            return impostos;
        }

        /// <summary>
        /// Returns the taxes of every item of the note. The branch always comes from
        /// Config.CodLoja, with no session fallback, and the same Guid test switches to a lookup by
        /// note ID. This overload leaves out the reduction percentage and CST and takes the rate
        /// straight from the Aliquota column.
        /// </summary>
        public List<entities.ImpostoItemNotaFiscal> GetImpostos(string nf_numero, string serie_nf)
        {
            var query = @"
                select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                    where b.[NotaFiscal.Emitente.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and b.[NotaFiscal.Codigo] = '" + Escape(nf_numero) + @"'
                        and b.[NotaFiscal.Serie.Codigo] = '" + Escape(serie_nf) + @"'
                        ";

            if (nf_numero.ToGuid() != Guid.Empty)
            {
                query = $@"
                select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                    where b.[NotaFiscal.ID] = '{nf_numero.ToGuid()}'
                        ";
            }

            var impostos = _manager.SqlQuery(query).DataTable.Select().ToList().Select(item => new entities.ImpostoItemNotaFiscal()
            {
                Imposto = new entities.Imposto()
                {
                    Codigo = item["Imposto.Codigo"].ToInt32(),
                    Nome = item["Imposto.Nome"]?.ToString()?.TrimEnd(),
                    Aliquota = item["Imposto.Aliquota"].ToSingle()
                },
                BaseCalculo = item["BaseCalculo"].ToDecimal(),
                Valor = item["Valor"].ToDecimal(),
                Aliquota = item["Aliquota"].ToSingle()
            }).ToList();

            return impostos;
        }

        /// <summary>
        /// Lists the payments of a note's retail sale, plus one extra row for the change amount
        /// when ValorTroca &gt; 0. That row uses type 99 with the name 'Outros', instalment 0, the
        /// sale's Emissao as due date, one instalment and Confirmado 1. UNION ALL needs the second
        /// SELECT to match the first one's 23 columns in order, and the names come from the first
        /// SELECT, so adding a column means adding it to both. The equipment filter is added only
        /// to the first SELECT.
        /// </summary>
        public List<entities.Pagamento> GetPagamentos(string nf_numero, string serie_nf, string idEquipamento = null)
        {
            var codigoFilial = "";
            if (_manager.Context.Session == null)
            {
                codigoFilial = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
            }
            else
            {
                codigoFilial = _manager.Config.CodLoja;
            }

            var query = @"
                select 
                    a.[ID],a.[VendaVarejo.ID],a.[VendaVarejo.Codigo],a.[VendaVarejo.Filial.CodigoLoja],a.[Vencimento],a.[Parcela],
                    a.[Tipo],[Tipo.Nome]=d.Nome,a.[Valor],a.[Cartao.BandeiraCartao.ID],a.[Cartao.BandeiraCartao.Codigo],a.[Cartao.BandeiraCartao.Nome],
                    a.[Cartao.Autorizacao],a.[Cartao.Numero],a.[Cartao.NumeroParcelas],a.[Cheque.Banco],a.[Cheque.Agencia],
                    a.[Cheque.ContaCorrente],a.[Cheque.Numero],a.[Cheque.CMC7],a.[Titulo.Numero],a.[Confirmado],a.[TEF.ID]
	                from CPagamentoVendaVarejo a (nolock)
		                join CVendaVarejo b (nolock) on a.[VendaVarejo.ID] = b.ID
		                join CNotaFiscal c (nolock) on b.[NotaFiscal.ID] = c.ID
                        left join CEnumTipoPagamento d (nolock) on a.Tipo = d.Codigo
	                where c.[Emitente.Filial.CodigoLoja] = '" + codigoFilial + @"'
		                and c.Codigo = '" + Escape(nf_numero) + @"'
		                and c.[Serie.Codigo] = '" + Escape(serie_nf) + @"'
                         " + (string.IsNullOrWhiteSpace(idEquipamento) ? "" : $@" and c.[SAT.NumeroEquipamento]  = '{Escape(idEquipamento)}' ") + @"  
                union all
                select null, b.ID, b.Codigo, b.[Filial.CodigoLoja], b.Emissao, 0, 99,'Outros', b.ValorTroca, null, null, null, null, null, 1, null, null, null, null, null, null, 1, null
	                from CVendaVarejo b (nolock)
		                join CNotaFiscal c (nolock) on b.[NotaFiscal.ID] = c.ID
	                where c.[Emitente.Filial.CodigoLoja] = '" + codigoFilial + @"'
		                and c.Codigo = '" + Escape(nf_numero) + @"'
		                and c.[Serie.Codigo] = '" + Escape(serie_nf) + @"'
		                and b.ValorTroca > 0
                        ";

            // ValorCancelado is always 0. The change row has null card, cheque and TEF values,
            // which the conversions map the same way as for any null column.
            var pagamentos = _manager.SqlQuery(query).DataTable.Select().ToList().Select(item => new entities.Pagamento()
            {
                Parcela = item["Parcela"]?.ToString()?.TrimEnd(),
                Tipo = new TipoPagamento()
                {
                    Codigo = item["Tipo"]?.ToString()?.TrimEnd(),
                    Nome = item["Tipo.Nome"].ToString()
                },
                Valor = item["Valor"].ToDecimal(),
                Vencimento = item["Vencimento"].ToDateTime(DateTime.Today),
                Titulo = new TituloPagamento()
                {
                    Numero = item["Titulo.Numero"]?.ToString()?.TrimEnd()
                },
                Cheque = new ChequePagamento()
                {
                    Banco = item["Cheque.Banco"]?.ToString()?.TrimEnd(),
                    Agencia = item["Cheque.Agencia"]?.ToString()?.TrimEnd(),
                    ContaCorrente = item["Cheque.ContaCorrente"]?.ToString()?.TrimEnd(),
                    CMC7 = item["Cheque.CMC7"]?.ToString()?.TrimEnd(),
                    Numero = item["Cheque.Numero"]?.ToString()?.TrimEnd(),
                },
                Cartao = new CartaoPagamento()
                {
                    Administradora = new Administradora()
                    {
                        Codigo = item["Cartao.BandeiraCartao.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["Cartao.BandeiraCartao.Nome"]?.ToString()?.TrimEnd()
                    },
                    Codigo = item["Cartao.Numero"]?.ToString()?.TrimEnd(),
                    Autorizacao = item["Cartao.Autorizacao"]?.ToString()?.TrimEnd(),
                    NumeroParcelas = item["Cartao.NumeroParcelas"].ToInt32()
                },
                ValorCancelado = 0,
                Confirmado = item["Confirmado"].ToBoolean(),
                TEFID = item["TEF.ID"].ToGuidNullable(),
                Venda = new entities.Venda()
                {
                    ID = item["VendaVarejo.ID"].ToGuid(),
                    Ticket = item["VendaVarejo.Codigo"].ToString()
                }
            }).ToList();

            return pagamentos;
        }

        /// <summary>
        /// Tells whether any note of the model in the Config branch is still waiting: status 1, 2
        /// or Autorizada, at most 4 SAT failures (null counts as 0), not printed, consumer note,
        /// not cancelled. Example: a note with 5 recorded failures is not counted, one with 4 is.
        /// </summary>
        public bool IsThereNotaPendente(string numeroModeloFiscal)
        {
            var query = $@"
                select count(0)
	                from CNotaFiscal a (nolock)
	                where a.[Emitente.Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
		                and a.NumeroModeloFiscal = '{Escape(numeroModeloFiscal)}'
		                and a.[Sefaz.Status] in (1, 2, {(int)StatusNFE.Autorizada})
                        and coalesce(a.[SAT.QuantidadeFalhas], 0) <= 4
                        and a.IndicaImpressa = 0
		                and a.IndicaConsumidor = 1
		                and a.IndicaCancelada = 0
                    ";

            // count(0) > 0 is all that is returned; the matching notes are not loaded.
            var is_there = _manager.SqlQueryUniq(query).ToInt32() > 0;
            return is_there;
        }

        /// <summary>
        /// Same check limited to the given terminals, but only for statuses 1 and 2. It also leaves
        /// out notes that have a logsenviosat row with Status 2 for the note number. terminal goes
        /// through ListaSql, so it may list several codes, e.g. 'T1','T2'.
        /// </summary>
        public bool IsThereNotaPendente(string numeroModeloFiscal, string terminal)
        {
            var query = $@"
                select count(0)
	                from CNotaFiscal a (nolock)
		                join CVendaVarejo b (nolock) on a.ID = b.[NotaFiscal.ID]
	                where a.[Emitente.Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
		                and a.NumeroModeloFiscal = '{Escape(numeroModeloFiscal)}'
		                and b.[Terminal.Codigo] in ({ListaSql(terminal)})
		                and a.[Sefaz.Status] in (1, 2)
                        and coalesce(a.[SAT.QuantidadeFalhas], 0) <= 4
                        and a.IndicaImpressa = 0
		                and a.IndicaConsumidor = 1
		                and a.IndicaCancelada = 0
                        and not exists(
						select 1 from logsenviosat b where nfnumero = a.Codigo and b.SerieNF = b.SerieNF and Status = 2
						)
                    ";              
            
            var is_there = _manager.SqlQueryUniq(query).ToInt32() > 0;
            return is_there;
        }

        /// <summary>
        /// Lists printed consumer notes that are not cancelled, in status 1, 2 or Autorizada, that
        /// have a SEFAZ key but no authorization protocol, optionally within an inclusive issue
        /// date range. where is never empty here, so the wrap always happens and the result is
        /// ordered by Emissao, then ModificadoEm, newest first.
        /// </summary>
        public List<entities.NotaFiscal> GetAllNotaContingencia( DateTime? emissaoDe, DateTime? emissaoAte, int? skip, int? take)
        {
            var query = GetQuery();

            var where = string.Empty;

            if (emissaoDe.HasValue)
                where += " and Emissao >= '" + emissaoDe.Value.ToSqlString() + "'";
            if (emissaoAte.HasValue)
                where += " and Emissao <= '" + emissaoAte.Value.ToSqlString() + "'";

            where += $@" and IndicaImpressa = 1
                    and [Sefaz.Status] in (1, 2, {(int)StatusNFE.Autorizada}) 
                    and IndicaConsumidor = 1
                    and IndicaCancelada = 0
                    and [Sefaz.Chave] is not null
                    and [Sefaz.ProtocoloAutorizacao] is null";

            if (!String.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5) + " order by Emissao desc, ModificadoEm desc";

            return this.ConvertData(_manager.SqlQuery(query));
        }


        /// <summary>
        /// Same as the terminal overload with no terminal restriction.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaPendente(string numeroModeloFiscal)
        {
            var list = GetNotaPendente(numeroModeloFiscal, null);
            return list;
        }

        /// <summary>
        /// Lists notes waiting to be sent for the model: not printed, consumer, not cancelled,
        /// status 1 or 2, at most 4 SAT failures, and no logsenviosat row with Status 2 for the
        /// number. A list without quotes is wrapped whole in quotes, so "T1,T2" becomes the single
        /// terminal code T1,T2; to pass several terminals, quote each one, e.g. 'T1','T2'.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaPendente(string numeroModeloFiscal, string listaTerminal)
        {
            if (listaTerminal != null && !listaTerminal.Contains("'"))
                listaTerminal = "'" + listaTerminal + "'";

            var query = GetQuery();

            // This where text has no leading " and ", so it is appended to the wrapper without
            // Substring. The correlated subquery refers to sub.Codigo, the alias of the wrapped
            // base query.
            var where = $@"
                IndicaImpressa = 0 
                and IndicaConsumidor = 1 
                and IndicaCancelada = 0 
                and [Sefaz.Status] in (1, 2) 
                and coalesce([SAT.QuantidadeFalhas], 0) <= 4
                and NumeroModeloFiscal = '{Escape(numeroModeloFiscal)}'
                and not exists(
						select 1 from logsenviosat x where nfnumero = sub.Codigo and x.SerieNF = x.SerieNF and x.Status = 2
						) 
                 
                ";

            // Without a terminal list, pending notes of every terminal in the branch are returned.
            if (!String.IsNullOrWhiteSpace(listaTerminal))
                where = where + $@"
                    and [VendaVarejo.Terminal.Codigo] in ({ListaSql(listaTerminal)})
                    ";

            query = "select * from (" + query + ") as sub where " + where;

            var list = this.ConvertData(this._manager.SqlQuery(query));
            return list;
        }

        /// <summary>
        /// Same result as GetNotaPendente with a terminal list.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaPendenteSAT(string numeroModeloFiscal, string listaTerminal)
        {
            return GetNotaPendente(numeroModeloFiscal, listaTerminal);
        }

        /// <summary>
        /// Same as the terminal overload with no terminal restriction.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaAutorizadaImprimir(string numeroModeloFiscal)
        {
            var list = GetNotaAutorizadaImprimir(numeroModeloFiscal, null);
            return list;
        }

        /// <summary>
        /// Lists authorized consumer notes of the model that are not printed and not cancelled.
        /// Unlike the pending list, it has no failure-count or send-log condition. Terminal lists
        /// follow the same quoting rule as GetNotaPendente.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaAutorizadaImprimir(string numeroModeloFiscal, string listaTerminal)
        {
            if (listaTerminal != null && !listaTerminal.Contains("'"))
                listaTerminal = "'" + listaTerminal + "'";

            var query = GetQuery();

            var where = $@"
                IndicaImpressa = 0 
                and IndicaConsumidor = 1 
                and IndicaCancelada = 0 
                and [Sefaz.Status] in ({(int)StatusNFE.Autorizada}) 
                and NumeroModeloFiscal = '{Escape(numeroModeloFiscal)}' 
                ";

            if (!String.IsNullOrWhiteSpace(listaTerminal))
                where = where + $@"
                    and [VendaVarejo.Terminal.Codigo] in ({ListaSql(listaTerminal)})
                    ";

            query = "select * from (" + query + ") as sub where " + where;

            var list = this.ConvertData(this._manager.SqlQuery(query));
            return list;
        }

        /// <summary>
        /// Lists cancelled consumer notes of the model, in Cancelada status, that are not printed
        /// yet. listaTerminal must not be null, because Contains is called on it before any null
        /// check.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaCanceladaImprimir(string numeroModeloFiscal, string listaTerminal)
        {
            if (!listaTerminal.Contains("'"))
                listaTerminal = "'" + listaTerminal + "'";

            var query = GetQuery();

            var where = $@"
                IndicaImpressa = 0 
                and IndicaConsumidor = 1 
                and IndicaCancelada = 1 
                and [Sefaz.Status] in ({(int)StatusNFE.Cancelada}) 
                and NumeroModeloFiscal = '{Escape(numeroModeloFiscal)}' 
                ";

            if (!String.IsNullOrWhiteSpace(listaTerminal))
                where = where + $@"
                    and [VendaVarejo.Terminal.Codigo] in ({ListaSql(listaTerminal)})
                    ";

            query = "select * from (" + query + ") as sub where " + where;

            var list = this.ConvertData(this._manager.SqlQuery(query));
            return list;
        }

        /// <summary>
        /// Same result as GetNotaCanceladaImprimir.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaCanceladaImprimirSAT(string numeroModeloFiscal, string listaTerminal)
        {
            return GetNotaCanceladaImprimir(numeroModeloFiscal, listaTerminal);
        }

        /// <summary>
        /// Marks the branch's note as cancelled and not printed by number and series; it does not
        /// change the SEFAZ status code, unlike the six-argument overload.
        /// </summary>
        public void Cancel(string nf_numero, string serie_nf, string xml)
        {
            var query = @"
                update a set 
                    IsPrinted = 0,
                    IsCancelled = 1
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and b.[Codigo] = '" + Escape(nf_numero) + @"'
                        and b.[Serie.Codigo] = '" + Escape(serie_nf) + @"'
                    ";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Finds a note of the current branch by exact SEFAZ key; a blank key returns null without
        /// querying.
        /// </summary>
        public entities.NotaFiscal GetByChaveNFE(string chaveNFE)
        {
            if(string.IsNullOrWhiteSpace(chaveNFE))
                return null;

            var query = @"select * from (" + GetQuery() + ") as sub where [Sefaz.Chave] = '" + Escape(chaveNFE) + "'";

            var nota = this.ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            return nota;
        }

        /// <summary>
        /// Clears IsPrinted for the note in the branch given by the caller, optionally limited by
        /// SAT equipment number, so it can be printed again.
        /// </summary>
        public void SetStatusReimpressao(string nfnumero, string serienf, string codigofilial, string idCfSat)
        {
            var query = @"
                update a set 
                    IsPrinted = 0
                            from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + Escape(codigofilial) + @"'
                        and b.[Codigo] = '" + Escape(nfnumero) + @"'
                        and b.[Serie.Codigo] = '" + Escape(serienf) + @"'
                        " + (string.IsNullOrWhiteSpace(idCfSat) ? "" : $@" and b.[SAT.NumeroEquipamento] = '{Escape(idCfSat)}' ") + @"
                           
                    ";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Same selection as GetAllNotaContingencia, but status 4 is added to the accepted list,
        /// and the rows are mapped to the flat export DTO. Troca and Total stay text as read from
        /// the row, and CnpjCliente takes the consumer CPF column.
        /// </summary>
        public List<entities.NotaFiscalExportacao> GetAllNotaExportacaoContingencia(DateTime? emissaoDe, DateTime? emissaoAte, int skip, int take)
        {
            var query = GetQuery();

            var where = string.Empty;

            if (emissaoDe.HasValue)
                where += $" and Emissao >= '{emissaoDe.Value.ToSqlString()}'";
            if (emissaoAte.HasValue)
                where += $" and Emissao <= '{emissaoAte.Value.ToSqlString()}'";

            where += $@" and IndicaImpressa = 1
                    and [Sefaz.Status] in (1, 2, {(int)StatusNFE.Autorizada}, 4) 
                    and IndicaConsumidor = 1
                    and IndicaCancelada = 0
                    and [Sefaz.Chave] is not null
                    and [Sefaz.ProtocoloAutorizacao] is null";

            if (!String.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5) + " order by Emissao desc, ModificadoEm desc";

            var data = this._manager.SqlQuery(query);

            var list = data.DataTable.Select().ToList().
                Select(item => new entities.NotaFiscalExportacao() {
                    Numero = item["Codigo"]?.ToString()?.TrimEnd(),
                    Filial = item["Emitente.Filial.CodigoLoja"]?.ToString()?.TrimEnd(),
                    NomeFilial = item["Emitente.Nome"]?.ToString()?.TrimEnd(),
                    Serie = item["Serie.Codigo"]?.ToString()?.TrimEnd(),
                    Emissao = item["Emissao"].ToDateTime(),
                    ChaveNFE = item["Sefaz.Chave"]?.ToString()?.TrimEnd(),
                    NomeLoja = item["Emitente.RazaoSocial"]?.ToString()?.TrimEnd(),
                    NomeCliente = item["Consumidor.Nome"]?.ToString()?.TrimEnd(),
                    CnpjCliente = item["Consumidor.CPF"]?.ToString()?.TrimEnd(),
                    Troca = item["VendaVarejo.ValorTroca"]?.ToString()?.TrimEnd(),
                    Total = item["ValorTotal"]?.ToString()?.TrimEnd(),
                }).ToList();

            return list;
        }

        /// <summary>
        /// Lists SAT model notes in Autorizada or Cancelada status whose XML is not stored in the
        /// cloud yet, or whose cancellation has an XML but is not stored yet. One extra query per
        /// note then reads the XML, the cancellation XML and the cancellation flag from Invoice by
        /// ID.
        /// </summary>
        public List<entities.NotaFiscal> GetNotaPendenteEnvioCFE()
        {
            var query = GetQuery();

            // The model and status values are enum values written as quoted numbers; the three
            // conditions are joined without a leading " and ", so no Substring is needed.
            var where = $@" [NumeroModeloFiscal] = '{(int)NumeroModeloFiscal.SAT}' 
                        and ([Sefaz.IndicaArmazenadoNaNuvem] = 0 or ([Sefaz.Cancelamento.IndicaArmazenamentoNaNuvem] = 0 and [Sefaz.PossuiXmlCancelamento] = 1))
                        and [Sefaz.Status] in ('{(int)StatusNFE.Autorizada}', '{(int)StatusNFE.Cancelada}')";

            query = "select * from (" + query + ") as sub where " + where;

            var list = this.ConvertData(this._manager.SqlQuery(query));

            //sql para trazer o xml da nota gerada
            foreach (var nota in list)
            {
                var query2 = $@"select 
                                    eDocXMLContentBase64, 
                                    eDocCancelationIsStoredInCloud, 
                                    eDocXmlCancelContentBase64 
                               from Invoice a (nolock) 
                               where a.ID = '{nota.ID}'";

                var xmlData = _manager.SqlQuery(query2);

                if (xmlData.HasRows)
                {
                    var data = xmlData.DataTable.Select().ToList()
                        .Select(queryItem =>
                        {
                            var xml = queryItem["eDocXMLContentBase64"].ToString();
                            var xmlCancelamento = queryItem["eDocXmlCancelContentBase64"].ToString();
                            // The row value is kept as an object so the null check below can run
                            // before ToBoolean.
                            var armazenado = queryItem["eDocCancelationIsStoredInCloud"];

                            // A null flag is treated as false; any other value goes through
                            // ToBoolean.
                            return new { eDocXMLContentBase64 = xml, eDocXmlCancelContentBase64 = xmlCancelamento, eDocCancelationIsStoredInCloud = armazenado == null ? false : armazenado.ToBoolean() };
                        }).FirstOrDefault();

                    if (data != null)
                    {
                        nota.Xml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data.eDocXMLContentBase64));
                        // The cancellation XML is decoded unconditionally; an empty stored value
                        // decodes to "".
                        nota.XmlCancelamento = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data.eDocXmlCancelContentBase64));
                        nota.CancelamentoXmlSatEnviadoMigrate = data.eDocCancelationIsStoredInCloud;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Sets eDocIsStoredInCloud = 1 on the branch's note with that number and series.
        /// </summary>
        public void UpdateEnviadoCfe(string numero, string serie, string codigofilial)
        {
            var query = @"
                update a set
                    eDocIsStoredInCloud = 1
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + Escape(codigofilial) + @"'
                        and b.Codigo = '" + Escape(numero) + @"'
                        and b.[Serie.Codigo] = '" + Escape(serie) + @"'
                    ";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Sets eDocCancelationIsStoredInCloud = 1 for the note, the cancellation counterpart of
        /// UpdateEnviadoCfe.
        /// </summary>
        public void UpdateCancelamentoEnviadoCfe(string numero, string serie, string codigofilial)
        {
            var query = @"
                update a set
                    eDocCancelationIsStoredInCloud = 1
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + Escape(codigofilial) + @"'
                        and b.Codigo = '" + Escape(numero) + @"'
                        and b.[Serie.Codigo] = '" + Escape(serie) + @"'
                    ";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Stores a base64 PDF as a new Object and File pair that share a fresh ID, then points the
        /// note's eDocPdfID at that ID, all in one transaction. On any error the batch rolls back
        /// and re-raises the message with the same severity and state, so SqlExecute sees the
        /// failure. Each call adds a new File and repoints the note; the earlier File row is not
        /// removed. The Length column gets the character count of the base64 text.
        /// </summary>
        public int UpdatePDF(string codigoFilial, string numero, string serie, string pdf)
        {
            var query = $@"
	            declare 
		            @id uniqueidentifier = newid(), 
		            @classid uniqueidentifier = '92B6C205-A445-4FFD-B77D-1C4133E9B94A',
		            @uid uniqueidentifier = '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A'
	
	            begin try
		            begin transaction
		            insert into [Object] (ID, ClassID, Code, Name, Description, CreatedByID, ModifiedByID, CreatedOn, ModifiedOn)
			            select @id, @classid, '{Escape(numero)}-{Escape(serie)}', '{Escape(numero)}-{Escape(serie)}.PDF' , '' , @uid, @uid, getdate(), getdate() 
		            insert into [File] (ID, Length, ContentType, ContentBase64, ThumbBase64, ThumbLength, IconBase64, IconLength, LastWriteTime, IsSystemObject)
			            select @id, '{pdf.Length}', 'application/pdf', '{Escape(pdf)}', '', 0, '', 0, getdate(), 0
		            update a set 
			            eDocPdfID = @id
			            from Invoice a
				            join CNotaFiscal b (nolock) on a.ID = b.ID
			            where b.[Emitente.Filial.CodigoLoja] = '{Escape(codigoFilial)}'
				            and b.codigo = '{Escape(numero)}'
				            and b.[Serie.Codigo] = '{Escape(serie)}'
		            commit transaction
	            end try
	            begin catch
		            rollback transaction
		            declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
		            select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
		            raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
	            end catch
                    ";

            // Returns whatever SqlExecute reports for the batch.
            return this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Writes the note's movement date, formatted "yyyyMMdd HH:mm:ss", and its volume quantity.
        /// A null DataMovimentacao produces an empty literal. saida.NotaFiscal, its Volume and
        /// Serie, and saida.Filial must all be non-null.
        /// </summary>
        public void SetDataSaidaVolume(entities.Saida saida)
        {
            var query = $@"
                update a set 
                    MovementDate = '{saida.NotaFiscal.DataMovimentacao?.ToString("yyyyMMdd HH:mm:ss")}',
                    VolumeQuantity = '{saida.NotaFiscal.Volume.Quantidade}'
                from invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '{Escape(saida.Filial.Codigo)}'
                        and b.Codigo = '{Escape(saida.NotaFiscal.Numero)}'
                        and b.[Serie.Codigo] = '{Escape(saida.NotaFiscal.Serie.Codigo)}'";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Sets IsPrinted = 1 for the note found by branch, number and series.
        /// </summary>
        public void SetStatusImpressao(string nfnumero, string serienf, string codigofilial, string idCfSat)
        {
            var query = @"
                update a set 
                    IsPrinted = 1
                            from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + Escape(codigofilial) + @"'
                        and b.Codigo = '" + Escape(nfnumero) + @"'
                        and b.[Serie.Codigo] = '" + Escape(serienf) + @"'";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Records a SEFAZ result: status, issuance type, key cut to its first 44 characters,
        /// protocol, QR code, and the current server time as authorization date. The signed XML
        /// replaces the stored one only when it is not empty, because nullif turns '' into null and
        /// coalesce keeps the old value. Notes are appended after CR LF. Example: a 46-character
        /// chaveNFE is stored as its first 44 characters. chaveNFE and xmlAssinado must not be
        /// null, since .Length and GetBytes are called on them.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, TipoEmissaoNFENotaFiscal tipoEmissao, StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, string xmlAssinado, int notaimpressa = 1)
        {
            var query = $@"
                update a set 
                    --IsPrinted = '{status == StatusNFE.Autorizada}',
                    eDocStatusCode = '{(int)status}',
                    eDocIssuanceTypeCode = '{(int)tipoEmissao}',
                    eDocKey = '{Escape(chaveNFE.Length >= 44 ? chaveNFE.Substring(0, 44) : chaveNFE)}',
                    eDocAuthorizationTicket = '{Escape(protocoloAutorizacaoNFE)}',
                    eDocAuthorizationDate = getdate(),
                    eDocQRCode = '{Escape(urlnota)}',
                    eDocXmlContentBase64 = coalesce(nullif('{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xmlAssinado))}', ''), a.eDocXmlContentBase64),
                    Notes = coalesce(Notes, '') + char(13) + char(10) + '{Escape(notas)}'
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '{this._manager.Config.CodLoja}'
                        and b.[Codigo] = '{Escape(nf_numero)}'
                        and b.[Serie.Codigo] = '{Escape(serie_nf)}'
                    ";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Same update without XML. IsPrinted is set to 1 for contingency issuance and 0 otherwise,
        /// and the ?. operators let a null key through as an empty literal.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, TipoEmissaoNFENotaFiscal tipoEmissao, StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, DateTime? dataAutorizacao, int notaimpressa = 1)
        {
            var query = $@"
                update a set 
                   IsPrinted = '{(tipoEmissao == TipoEmissaoNFENotaFiscal.Contingencia ? 1 : 0)}',
                    eDocStatusCode = '{(int)status}',
                    eDocIssuanceTypeCode = '{(int)tipoEmissao}',
                    eDocKey = '{Escape(chaveNFE?.Length >= 44 ? chaveNFE?.Substring(0, 44) : chaveNFE)}',
                    eDocAuthorizationTicket = '{Escape(protocoloAutorizacaoNFE)}',
                    eDocAuthorizationDate = getdate(),
                    eDocQRCode = '{Escape(urlnota)}',
                    Notes = coalesce(Notes, '') + char(13) + char(10) + '{Escape(notas)}'
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '{this._manager.Config.CodLoja}'
                        and b.[Codigo] = '{Escape(nf_numero)}'
                        and b.[Serie.Codigo] = '{Escape(serie_nf)}'
                    ";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Sets the status and appends the reason to Notes; the XML replaces the stored one only
        /// when it is not empty, as in the first overload. xml must not be null.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, StatusNFE status, string xml, string motivo)
        {
            var query = $@"
                update a set 
	                eDocStatusCode = '{(int)status}',
                    Notes = coalesce(Notes, '') + char(13) + char(10) + '{Escape(motivo)}',
                    eDocXmlContentBase64 = coalesce(nullif('{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml))}', ''), a.eDocXmlContentBase64)
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '{this._manager.Config.CodLoja}' 
                        and b.Codigo = '{Escape(nf_numero)}' 
                        and b.[Serie.Codigo] = '{Escape(serie_nf)}'";

            this._manager.SqlExecute(query);
        }


        /// <summary>
        /// Sets the status only. Any status other than Autorizada also adds one to
        /// SAT.QuantidadeFalhas, starting from 0 when null. The pending queries accept at most 4
        /// failures, so after the fifth non-authorized call a note drops out of IsThereNotaPendente
        /// and GetNotaPendente.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, StatusNFE status)
        {
            var statusUpdate = string.Empty;
            if (status != StatusNFE.Autorizada)
                statusUpdate = ", [SAT.QuantidadeFalhas] = coalesce([SAT.QuantidadeFalhas], 0) + 1 ";

            var query = $@"
                update a set 
                    [eDocStatusCode] = '{(int)status}'
                    {statusUpdate}
                    from [Invoice] a 
                        join [CNotaFiscal] b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '{this._manager.Config.CodLoja}'
                        and b.Codigo = '{Escape(nf_numero)}'
                        and b.[Serie.Codigo] = '{Escape(serie_nf)}'
                ";
            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Lists status '4' notes in a number range, series and model, through ConvertDataList, so
        /// the rows carry only the fields that mapping fills.
        /// </summary>
        public List<entities.NotaFiscal> GetAllInutilizaveis(string serie, string modelo, string numeroDe, string numeroAte)
        {
            var query = GetQueryInutilizaveis(serie, modelo, numeroDe, numeroAte);

            return this.ConvertDataList(_manager.SqlQuery(query));
        }

        /// <summary>
        /// The status fragment is always added first, so where is never empty and the wrap always
        /// happens.
        /// </summary>
        private string GetQueryInutilizaveis(string serie, string modelo, string numeroDe, string numeroAte)
        {
            var query = GetQuery();

            var where = string.Empty;

            where += " and [Sefaz.Status] = '4' ";

            // A non-numeric Codigo becomes -1 for the lower bound and 999999999999 for the upper
            // bound, so it fails whichever bound is given. Example: Codigo "ABC" with numeroDe
            // "10" gives -1 >= '10', which is false, so the row is excluded.
            if (!String.IsNullOrWhiteSpace(numeroDe))
                where += " and case when isnumeric(Codigo) = 1 then cast(Codigo as int) else -1 end >= '" + Escape(numeroDe) + "'";
            if (!String.IsNullOrWhiteSpace(numeroAte))
                where += " and case when isnumeric(Codigo) = 1 then cast(Codigo as int) else 999999999999 end <= '" + Escape(numeroAte) + "'";
            if (!String.IsNullOrWhiteSpace(serie))
                where += " and [Serie.Codigo] = '" + Escape(serie) + "'";
            if (!String.IsNullOrWhiteSpace(modelo))
                where += " and NumeroModeloFiscal = '" + Escape(modelo) + "'";

            if (!String.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5);
            return query;
        }

        /// <summary>
        /// Maps the list view of a note: number, emitter name, series and species, nature of
        /// operation name, untrimmed SEFAZ status, consumer flag, dates, quantity and total. ID and
        /// all party details are not filled. DataMovimentacao stays nullable here, where
        /// ConvertData falls back to today.
        /// </summary>
        private List<entities.NotaFiscal> ConvertDataList(TableControl source)
        {
            var itens = source.DataTable.Select().ToList().Select(item => new entities.NotaFiscal()
            {
                Numero = item["Codigo"]?.ToString()?.TrimEnd(),
                Filial = new entities.Filial()
                {
                    Nome = item["Emitente.Nome"]?.ToString()?.TrimEnd()
                },
                Serie = new SerieNF()
                {
                    Codigo = item["Serie.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Serie.Nome"]?.ToString()?.TrimEnd(),
                    Especie = new entities.EspecieSerie()
                    {
                        Codigo = item["Serie.Especie.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["Serie.Especie.Nome"]?.ToString()?.TrimEnd(),
                    }

                },
                NaturezaOperacao = new NaturezaOperacao()
                {
                    Nome = item["NaturezaOperacao.Nome"]?.ToString()?.TrimEnd()
                },
                NFE = new entities.NotaFiscal.NFENotaFiscal()
                {
                    Status = item["Sefaz.Status"]?.ToString()
                },
                IndicaConsumidor = item["IndicaConsumidor"].ToBoolean(),
                Emissao = item["Emissao"].ToDateTime(DateTime.Today),
                DataMovimentacao = item["DataMovimentacao"].ToDateTimeNullable(),
                Quantidade = item["Quantidade"].ToInt32(),
                Valor = item["ValorTotal"].ToDecimal(),
                Ativo = true
            }).ToList();

            return itens;
        }

        /// <summary>
        /// Fills the item's federal, state and municipal tax rates from the CTabelaIBPT row
        /// matching the item's NCM (dots removed) and the emitter's state, with type '0', valid
        /// today, newest Versao first and then the longest code. The EX check reads NCM characters
        /// 9-10; for "6109.10.00", which becomes "61091000", that substring is empty and converts
        /// to smallint 0, so it matches a table row with EX null or 0. The same itemNota is changed
        /// in place and returned; with no match its rates stay as they were.
        /// </summary>
        public jalriren.entities.ItemNotaFiscal GetImpostosTresNiveis(string numero, string serie, string filial, string item, jalriren.entities.ItemNotaFiscal itemNota)
        {
            // When itemNota.Numero is set, it is used as the note code and numero becomes the SAT
            // equipment number filter; when it is blank, numero is the note code and there is no
            // equipment filter.
            var queryImpostos3Niveis = $@"
			    select top 1 
				    AliquotaNacional,
				    AliquotaEstadual,
				    AliquotaMunicipal
				    from [CItemNotaFiscal] a (nolock)
					    join [CNotaFiscal] b (nolock) on a.[NotaFiscal.ID] = b.ID
					    join [CTabelaIBPT] c (nolock) on replace(a.[Fisco.NCM.Codigo], '.', '') = c.Codigo and b.[Emitente.EnderecoCobranca.Estado.Sigla] = c.[Estado.Sigla]
				    where b.[Emitente.Filial.CodigoLoja] = '{Escape(filial)}'
					    and b.[Codigo] = '{Escape(!string.IsNullOrWhiteSpace(itemNota.Numero) ? itemNota.Numero : numero)}'

                        {(string.IsNullOrWhiteSpace(itemNota.Numero) ? "" : $@" and b.[SAT.NumeroEquipamento] = '{Escape(numero)}'")}
					    and b.[Serie.Codigo] = '{Escape(serie)}'
					    and a.[Sequencia] = '{Escape(item)}'
					    and c.Tipo = '0'
					    and convert(smallint, substring(replace(a.[Fisco.NCM.Codigo], '.', ''), 9, 2)) = coalesce(c.EX, 0)
					    and '{DateTime.Today.ToSqlString()}' between c.[Vigencia.Inicio] and c.[Vigencia.Termino]
				    order by c.Versao desc, len(c.Codigo) desc
                   ";

            var itensImpostos3Niveis = _manager.SqlQuery(queryImpostos3Niveis);

            var itemImposto3Nivel = itensImpostos3Niveis.DataTable.Select().ToList().FirstOrDefault();
            if (itemImposto3Nivel != null)
            {
                itemNota.ImpostoFederal = itemImposto3Nivel["AliquotaNacional"].ToDecimal();
                itemNota.ImpostoEstadual = itemImposto3Nivel["AliquotaEstadual"].ToDecimal();
                itemNota.ImpostoMunicipal = itemImposto3Nivel["AliquotaMunicipal"].ToDecimal();
            }

            return itemNota;
        }

        /// <summary>
        /// Loads the pre-note by number and series through Get, which also loads XML and PDF. With
        /// no note it throws ApplicationException; otherwise it runs ConvertNotaFiscalEmissaoCFeSAT
        /// with the note ID, the SAT note number, the equipment number, the note's stored QR code
        /// and the base64 CF-e XML. It always returns an empty string; errors come back only as
        /// exceptions.
        /// </summary>
        public string UpdateNFESAT(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroEquipSAT, bool notaImpressa = false)
        {
            // The XML is encoded before the lookup, so a null xmlcfe throws before any query runs.
            var xmlstring = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xmlcfe));

            var nota = this.Get(nf_numero, serie_nf);

            if (nota == null)
                throw new ApplicationException($"Não foi possível encontrar a pré-nota {nf_numero} com a série {serie_nf} na filial {codigofilial}.");

            var query = $@"
                exec ConvertNotaFiscalEmissaoCFeSAT 
                    @notaFiscalID = '{nota.ID}',
                    @numeroCFeSAT = '{Escape(nfnumeroSAT)}', 
                    @numeroEquipamentoCFeSAT = '{Escape(numeroEquipSAT)}', 
                    @QRCode = '{Escape(nota.URLNota)}', 
                    @xmlBase64 = '{xmlstring}'
                ";

            this._manager.SqlExecute(query);
            return string.Empty;
        }

        /// <summary>
        /// Same call with notaImpressa left at its default.
        /// </summary>
        public void UpdateLojaNotaFiscalSat(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroEquipSAT)
        {
            UpdateNFESAT(codigofilial, nf_numero, serie_nf, nfnumeroSAT, xmlcfe, numeroEquipSAT);
        }


        /// <summary>
        /// Resolves the note ID from branch, number and series, then delegates to the ID overload.
        /// The branch comes from the argument, not from Config.
        /// </summary>
        public Guid ConvertNotaFiscalEmissaoNFCe(string codigofilial, string nf_numero, string serie_nf, string serieNova)
        {
            var query1 = $"select id from [CNotaFiscal] (nolock) where [Emitente.Filial.CodigoLoja] = '{Escape(codigofilial)}' and Codigo = '{Escape(nf_numero)}' and [Serie.Codigo] = '{Escape(serie_nf)}'";

            var idOriginal = this._manager.SqlQueryUniq(query1).ToGuid();

            return this.ConvertNotaFiscalEmissaoNFCe(idOriginal, serieNova);
        }

        /// <summary>
        /// Runs ConvertNotaFiscalEmissaoNFCe with the note ID and new series and returns the Guid
        /// in the first cell of its result.
        /// </summary>
        public Guid ConvertNotaFiscalEmissaoNFCe(Guid notaFiscalID, string serieNova)
        {
            var query2 = $"exec ConvertNotaFiscalEmissaoNFCe '{notaFiscalID}', '{Escape(serieNova)}'";

            return this._manager.SqlQueryUniq(query2).ToGuid();
        }

        public string GetQueryPagamentosSAT(string idCFSAT)
        {
            return null;
        }


        /// <summary>
        /// Updates the Invoice row whose ID is id.ToGuid(); whether obs is blank decides which
        /// update runs.
        /// </summary>
        public void UpdateCFESAT(string id, string idequipamento, string cfnumero, string obs, string chave, string protocolo, StatusNFE status, string xml, string url)
        {
            var query = "";

            // With a blank obs only eDocStatusCode changes.
            if (string.IsNullOrWhiteSpace(obs))
            {
                query = $@"
                    update [Invoice] set 
                        [eDocStatusCode] = '{(int)status}'
                        where [ID] = '{id.ToGuid()}'
		                ";
            }
            else
            {
                query = $@"
                    update [Object] set Code where ID = '{id.ToGuid()}'
                    update [Invoice] set 
                        IsPrinted = 1, 
                        eDocStatusCode = '{(int)status}',
                        SATEquipmentNumber = '{Escape(string.IsNullOrWhiteSpace(idequipamento) ? "0" : idequipamento)}', 
                        eDocKey = '{Escape(chave)}', 
                        eDocAuthorizationTicket = null,
                        eDocXmlContentBase64 = coalesce(nullif('{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml))}', ''), a.eDocXmlContentBase64),
                        eDocAuthorizationDate = GETDATE(),
                        eDocQRCode = '{Escape(url)}',
                        eDocIsStoredInCloud = 0, 
                        Notes = '{Escape(obs)}' 
                        where [ID] = '{id.ToGuid()}'
		                ";
            }

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Records a cancellation. In the number/series path, xml is base64-encoded only when it
        /// contains '&lt;' (raw XML); otherwise an empty string is stored. The cancellation key
        /// there is copied from the note's own eDocKey. When nf_numero converts to a Guid, the row
        /// is matched by ID instead, xml is stored escaped but not encoded, and chave becomes the
        /// cancellation key. Both paths overwrite Notes with the local time as "dd/MM/yyyy
        /// HH:mm:ss" followed by the fixed text, and store cfNumero as the cancellation ticket.
        /// </summary>
        public void Cancel(string nf_numero, string serie_nf, string xml, string chave, string cfNumero, string protocoloCancelamento)
        {
            var xmlstring = string.Empty;
            if (xml != null && xml.Contains('<'))
                xmlstring = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml));

            var query = @"
                update a set 
                    IsPrinted = 0,
                    IsCancelled = 1,
                    eDocStatusCode = '" + (int)StatusNFE.Cancelada + @"',
                    eDocXmlCancelContentBase64 = '" + xmlstring + @"',
                    eDocCancellationKey = eDocKey,
                    eDocCancellationTicket = '" + Escape(cfNumero) + @"',
                    eDocCancellationDate = getdate(),
                    Notes =  '" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + @" | Nota cancelada pelo emitente'
                    from [Invoice] a
                        join [CNotaFiscal] b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + this._manager.Config.CodLoja + @"'
                        and b.Codigo = '" + Escape(nf_numero) + @"'
                        and b.[Serie.Codigo] = '" + Escape(serie_nf) + @"'
                    ";

            // The Guid test picks the ID path and drops the branch and series conditions.
            if (nf_numero.ToGuid() != Guid.Empty)
            {
                query = $@"
                update a set 
                    IsPrinted = 0,
                    IsCancelled = 1,
                    eDocStatusCode = '{(int)StatusNFE.Cancelada}',
                    eDocXmlCancelContentBase64 = '{Escape(xml)}',
                    eDocCancellationKey = '{Escape(chave)}',
                    eDocCancellationTicket = '{Escape(cfNumero)}',
                    eDocCancellationDate = getdate(),
                    Notes =  '{DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + @" | Nota cancelada pelo emitente"}'
                    from [Invoice] a
                    where ID = '{nf_numero.ToGuid()}'
                    ";
            }

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Marks as printed every SAT model note in the branch with that number, in any series; the
        /// branch comes from the session's Config, or from the POS parameter without a session.
        /// </summary>
        public void SetStatusCFE(string nf_numero)
        {
            var codigoFilial = "";
            if (_manager.Context.Session == null)
            {
                codigoFilial = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
            }
            else
            {
                codigoFilial = _manager.Config.CodLoja;
            }

            var query = @"
                update a set 
                    IsPrinted = 1
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + codigoFilial + @"'
                        and b.Codigo = '" + Escape(nf_numero) + @"'
                        and b.[NumeroModeloFiscal] = '" + (int)NumeroModeloFiscal.SAT + @"'";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Sets the status of the Invoice row whose ID is the Guid form of idcfsat.
        /// </summary>
        public void SetStatusCFe(string idcfsat, StatusNFE status)
        {
            var query = $@"
                update a set 
                    eDocStatusCode = '{(int)status}'
                    from Invoice a
                    where ID = '{idcfsat.ToGuid()}'";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Writes the entity's NFE.Chave as the stored key for the note in the given branch; unlike
        /// SetStatusNFe, the key is not shortened.
        /// </summary>
        public void UpdateChaveNota(entities.NotaFiscal notaFiscal, string filial)
        {
            var query = @"
                update a set 
	                eDocKey = '" + Escape(notaFiscal.NFE.Chave) + @"'
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '" + Escape(filial) + @"' 
                        and b.Codigo = '" + Escape(notaFiscal.Numero) + @"' 
                        and b.[Serie.Codigo] = '" + Escape(notaFiscal.Serie.Codigo) + "'";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Reads [sefaz.finalidade] for a note whose Emitente.Nome equals filial, so the caller
        /// must pass the emitter's name, not the branch code. ToDefault gives "1" when the query
        /// returns nothing.
        /// </summary>
        public string GetFinalidadeNota(string numero, string serie, string filial)
        {
            var query = @"
                select 
	                [sefaz.finalidade] 
                    from CNotaFiscal a (nolock)
                    Where a.[Emitente.Nome] = '" + Escape(filial) + @"'
                        and a.Codigo = '" + Escape(numero) + @"'
                        and a.[Serie.Codigo] = '" + Escape(serie) + "'";

            var finalidade = this._manager.SqlQueryUniq(query).ToDefault("1");

            return finalidade;
        }

        /// <summary>
        /// Takes the text before the first '|' in numero, e.g. "123|A" becomes "123", and runs
        /// GERAR_NFE_SEFAZ with a fourth argument of 1. A non-blank first cell is returned with
        /// true; a blank one, or any exception, is returned as a message with false, so callers
        /// must check the flag instead of catching.
        /// </summary>
        public Tuple<string, bool> EmitirNotaComplementar(string numero, string serie, string filial)
        {
            try
            {
                var query = $"EXEC dbo.[GERAR_NFE_SEFAZ] '{Escape(numero.Split('|')[0])}', '{Escape(serie)}', '{Escape(filial)}', 1";

                var returnXml = this._manager.SqlQueryUniq(query);

                if (!string.IsNullOrWhiteSpace(returnXml))
                {
                    return new Tuple<string, bool>(returnXml, true);
                }

                return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
            }
            catch (Exception e)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + e.Message, false);
            }
        }

        /// <summary>
        /// Same check as IsThereNotaPendente with a terminal list.
        /// </summary>
        public bool IsThereNotaPendenteSAT(string numeroModeloFiscal, string terminal)
        {
            return IsThereNotaPendente(numeroModeloFiscal, terminal);
        }

        /// <summary>
        /// Resolves number and series from the note ID, then returns GetPagamentos for them without
        /// an equipment filter; an unknown ID gives an empty list.
        /// </summary>
        public List<entities.Pagamento> GetPagamentosSAT(string idCfSAT)
        {
            var query = $@"
                select a.Codigo, a.[Serie.Codigo]
                    from CNotaFiscal a (nolock)
                    where ID = '{idCfSAT.ToGuid()}'
                        ";

            var nota = this._manager.SqlQuery(query).DataTable.Select().ToList().Select(item => new { Codigo = item["Codigo"].ToString(), SerieCodigo = item["Serie.Codigo"].ToString() }).ToList().FirstOrDefault();

            if (nota == null)
                return new List<entities.Pagamento>();

            var pagamentos = GetPagamentos(nota.Codigo, nota.SerieCodigo);
            return pagamentos;
        }

        /// <summary>
        /// Moves one branch note from status '4' back to 2, but only if it is not printed, not
        /// cancelled and is a consumer note; a note in any other state is left as it is.
        /// </summary>
        public void ResendNotaRejeitada(string numero, string serieCodigo)
        {
            var query = $@"
                update a set 
                    [eDocStatusCode] = 2
                    from [Invoice] a
                        join [CNotaFiscal] b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '{this._manager.Config.CodLoja}'
                        and b.Codigo = '{Escape(numero)}'
                        and b.[Serie.Codigo] = '{Escape(serieCodigo)}'
                        and b.[Sefaz.Status] = '4'
                        and b.IndicaImpressa = 0
                        and b.IndicaCancelada = 0
                        and b.IndicaConsumidor = 1
                ";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Same reset for every such note in the branch whose DataMovimentacao is on or after
        /// midnight three days ago. datediff(d, 0, getdate()) counts whole days since day 0;
        /// subtracting 3 and converting back gives that midnight, e.g. a Thursday afternoon gives
        /// Monday 00:00.
        /// </summary>
        public void ResendAllNotaRejeitada()
        {
            var query = $@"
                update a set 
                    [eDocStatusCode] = 2
                    from [Invoice] a
                        join [CNotaFiscal] b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = '{this._manager.Config.CodLoja}'
                        and b.[Sefaz.Status] = '4'
                        and b.IndicaImpressa = 0
                        and b.IndicaCancelada = 0
                        and b.IndicaConsumidor = 1
                        and b.DataMovimentacao >= convert(datetime, datediff(d, 0, getdate()) - 3)
                ";

            this._manager.SqlExecute(query);
        }

        /// <summary>Parâmetros que identificam a nota nas cartas de correção (NOTA_FISCAL_CORRECAO).</summary>
        private static PairColumnValue[] ParametrosCorrecao(entities.NotaFiscal notaFiscal, params PairColumnValue[] outros)
        {
            // The three key parameters always come first and any extra parameters follow; a null
            // Filial or Serie gives a null parameter value.
            return new[]
            {
                new PairColumnValue("@codigoFilial", notaFiscal.Filial?.Codigo),
                new PairColumnValue("@numero", notaFiscal.Numero),
                new PairColumnValue("@serie", notaFiscal.Serie?.Codigo)
            }.Concat(outros).ToArray();
        }

        /// <summary>
        /// The three parameter names here must match those added by ParametrosCorrecao.
        /// </summary>
        private const string WhereCorrecao = " where CODIGO_FILIAL = @codigoFilial and NF_NUMERO = @numero and SERIE_NF = @serie";

        /// <summary>
        /// Reads the highest correction sequence of the note as text. With no correction rows it
        /// returns "1" whatever obterProximoSequencial is; otherwise it returns the maximum, or the
        /// maximum plus one. Example: a maximum of 3 gives "4" when asking for the next number and
        /// "3" otherwise. Convert.ToInt16 limits the sequence to 32767.
        /// </summary>
        public string GetUltimoNotaFiscalCorrecaoSequencial(entities.NotaFiscal notaFiscal, bool obterProximoSequencial)
        {
            var ultimo = this._manager.SqlQueryUniq("select cast(max(SEQUENCIAL_CORRECAO) as varchar(128)) from NOTA_FISCAL_CORRECAO" + WhereCorrecao,
                ParametrosCorrecao(notaFiscal));
            if (string.IsNullOrWhiteSpace(ultimo))
                return "1";
            return obterProximoSequencial ? (Convert.ToInt16(ultimo) + 1).ToString() : ultimo;
        }

        /// <summary>
        /// Maps sequence to correction text, with keys compared case-insensitively; two rows with
        /// the same sequence make ToDictionary throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetListaCorrecoesGeradas(entities.NotaFiscal notaFiscal)
        {
            return this._manager.SqlQuery("select SEQUENCIAL_CORRECAO, TEXTO_CORRECAO from NOTA_FISCAL_CORRECAO" + WhereCorrecao, ParametrosCorrecao(notaFiscal))
                .DataTable.Select().ToList()
                .ToDictionary(item => item["SEQUENCIAL_CORRECAO"].ToString(), item => item["TEXTO_CORRECAO"].ToString(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Takes the next sequence from GetUltimoNotaFiscalCorrecaoSequencial and inserts the
        /// correction with the current server time. Only the exact declaration text &lt;?xml
        /// version="1.0" encoding="utf-8"?&gt; is removed from the XML. Returns true when
        /// SqlExecute reports more than zero.
        /// </summary>
        public bool InsertNotaFiscalCorrecao(entities.NotaFiscal notaFiscal, string correcao, string xmlCorrecao, string pdfBase64)
        {
            var sequencial = GetUltimoNotaFiscalCorrecaoSequencial(notaFiscal, true);
            return this._manager.SqlExecute(@"insert into NOTA_FISCAL_CORRECAO
                    (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, SEQUENCIAL_CORRECAO, EMISSAO_CORRECAO, TEXTO_CORRECAO, XML_CORRECAO, PDF_BASE64)
                    values (@codigoFilial, @numero, @serie, @sequencial, getdate(), @correcao, @xml, @pdf)",
                ParametrosCorrecao(notaFiscal,
                    new PairColumnValue("@sequencial", sequencial),
                    new PairColumnValue("@correcao", correcao),
                    new PairColumnValue("@xml", xmlCorrecao?.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "")),
                    new PairColumnValue("@pdf", pdfBase64))) > 0;
        }

        /// <summary>
        /// Replaces XML_CORRECAO on every correction row of the note, not only the latest, with the
        /// same declaration stripping as the insert.
        /// </summary>
        public bool SetNotaFiscalCorrecaoXML(entities.NotaFiscal notaFiscal, string xmlCorrecao)
        {
            return this._manager.SqlExecute("update NOTA_FISCAL_CORRECAO set XML_CORRECAO = @xml" + WhereCorrecao,
                ParametrosCorrecao(notaFiscal, new PairColumnValue("@xml", xmlCorrecao?.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "")))) > 0;
        }

        /// <summary>
        /// Returns the PDF of the correction with the highest sequence.
        /// </summary>
        public string GetUltimoPdfCorrecaoNfe(entities.NotaFiscal notaFiscal)
        {
            return this._manager.SqlQueryUniq("select top 1 PDF_BASE64 from NOTA_FISCAL_CORRECAO" + WhereCorrecao + " order by SEQUENCIAL_CORRECAO desc",
                ParametrosCorrecao(notaFiscal));
        }

        /// <summary>
        /// Records an inutilization on the Invoice row with the note's ID: current date, reason and
        /// base64 XML, inside a transaction whose catch rolls back and re-raises. It throws
        /// ApplicationException for a null note or an empty ID before building SQL; a null
        /// xmlInutilizacao throws at GetBytes. Returns true when SqlExecute reports more than zero.
        /// </summary>
        public bool InsertNotaFiscalInutilizacao(entities.NotaFiscal notaFiscal, string motivoInutilizacao, string xmlInutilizacao, string pdfBase64)
        {
            if (notaFiscal == null)
                throw new ApplicationException($"Não foi possível determinar a nota fiscal para a sua inutilização.");

            if (notaFiscal.ID == Guid.Empty)
                throw new ApplicationException($"A nota fiscal de número '{notaFiscal.Numero}/{notaFiscal.Serie?.Codigo}' não está com o identificador ID definido.");

            var xmlEncode = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xmlInutilizacao));

            var query = $@"
                    begin try
	                    begin transaction
                        
                        update [Invoice] set
                            [Sefaz.Inutilizacao.Data] = getdate(),
                            [Sefaz.Inutilizacao.Motivo] = '{Escape(motivoInutilizacao)}',
                            [Sefaz.Inutilizacao.XmlBase64] = '{xmlEncode}'
                            where [ID] = '{notaFiscal.ID}'
	                    
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ";

            var retorno = this._manager.SqlExecute(query);
            return retorno > 0;
        }

        /// <summary>
        /// Same as EmitirNotaComplementar, including the '|' split and the result tuple, except
        /// that GERAR_NFE_SEFAZ gets a fifth null argument.
        /// </summary>
        public Tuple<string, bool> EmitirNota(string nfnumero, string serie, string filial)
        {
            try
            {
                var query = "exec  dbo.[GERAR_NFE_SEFAZ] '" + Escape(nfnumero.Split('|')[0]) + "', '" + Escape(serie) + "', '" + Escape(filial) + "', 1, null";

                var returnXml = this._manager.SqlQueryUniq(query);

                if (!string.IsNullOrWhiteSpace(returnXml))
                {
                    return new Tuple<string, bool>(returnXml, true);
                }

                return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
            }
            catch (Exception e)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + e.Message, false);
            }
        }

        /// <summary>
        /// Same call as EmitirNota, but nfnumero is passed whole, with no split on '|'.
        /// </summary>
        public Tuple<string, bool> EmitirNotaDevolucao(string nfnumero, string serie, string filial)
        {
            try
            {
                var query = "exec  dbo.[GERAR_NFE_SEFAZ] '" + Escape(nfnumero) + "', '" + Escape(serie) + "', '" + Escape(filial) + "', 1, null";

                var returnXml = this._manager.SqlQueryUniq(query);

                if (!string.IsNullOrWhiteSpace(returnXml))
                {
                    return new Tuple<string, bool>(returnXml, true);
                }

                return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
            }
            catch (Exception e)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + e.Message, false);
            }
        }

        /// <summary>
        /// Every call throws NotSupportedException.
        /// </summary>
        public Tuple<string, bool> EmitirNota(string nfnumero, string serie, string filial, string referencia)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Collects the SEFAZ keys of the note in the given branch, comma-joined, and runs
        /// ReenviarNotaFiscal with number, series and the keys, or null when there are none. The
        /// procedure's result is ignored; success returns ("", true), and any exception becomes a
        /// message with false.
        /// </summary>
        public Tuple<string, bool> ReemitirNota(string nfnumero, string serie, string filial)
        {
            try
            {
                var selecao = $@"
                    select 
                        a.[SEFAZ.Chave]
                        from CNotaFiscal a (nolock)
                        where a.Codigo = '{Escape(nfnumero)}' 
                            and a.[Serie.Codigo] = '{Escape(serie)}'
                            and a.[Emitente.Filial.CodigoLoja] = '{Escape(filial)}'
                    ";

                var list = this._manager.SqlQuery(selecao);

                var chave = string.Empty;
                for (int i = 0; i < list.RecCount; i++)
                {
                    // By operator precedence the ternary chooses between "" and (key + separator).
                    // The comma goes after every key but the last, so two rows K1 and K2 give
                    // "K1,K2".
                    chave += list.DataTable.Rows[i][0] == null ? "" : list.DataTable.Rows[i][0].ToString().Trim() + (i == list.RecCount - 1 ? "" : ",");
                }

                var query = $"exec [ReenviarNotaFiscal] '{Escape(nfnumero)}','{Escape(serie)}', {(string.IsNullOrWhiteSpace(chave) ? "null" : "'" + Escape(chave) + "'")}";

                this._manager.SqlQueryUniq(query);


                return new Tuple<string, bool>("", true);
            }
            catch (Exception e)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + e.Message, false);
            }
        }


        /// <summary>
        /// In one transaction, stores notaFiscal.PDFFile as a new Object/File pair and updates the
        /// note in the Config branch: PDF link, printed, status '5', key, protocol, optional XML
        /// and the current server time as authorization date. The catch rolls back without raising,
        /// so SqlExecute does not see a failure.
        /// </summary>
        public void UpdateArquivosNota(entities.NotaFiscal notaFiscal, string filial)
        {
            var strEDocXmlContentBase64 = string.Empty;
            var strPdfId = string.Empty;
            // The XML fragment ends with a comma and is placed before eDocAuthorizationDate, so
            // leaving it out still leaves valid SET syntax. It is added whenever Xml is not the
            // empty string.
            if (notaFiscal.Xml != string.Empty)
                strEDocXmlContentBase64 = $"eDocXmlContentBase64 = '" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(notaFiscal.Xml)) + "',";

            var query = $@"
	            declare 
		            @id uniqueidentifier = newid(), 
		            @classid uniqueidentifier = '92B6C205-A445-4FFD-B77D-1C4133E9B94A',
		            @uid uniqueidentifier = '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A'
	
	            begin try
		            begin transaction
		            insert into [Object] (ID, ClassID, Code, Name, Description, CreatedByID, ModifiedByID, CreatedOn, ModifiedOn)
			            select @id, @classid, '{this._manager.Config.CodLoja}-{Escape(notaFiscal.Numero)}-{Escape(notaFiscal.Serie.Codigo)}', '{this._manager.Config.CodLoja}-{Escape(notaFiscal.Numero)}-{Escape(notaFiscal.Serie.Codigo)}.PDF', '', @uid, @uid, getdate(), getdate() 
		            insert into [File] (ID, Length, ContentType, ContentBase64, ThumbBase64, ThumbLength, IconBase64, IconLength, LastWriteTime, IsSystemObject)
			            select @id, '{notaFiscal.PDFFile?.Length}', 'application/pdf', '{Escape(notaFiscal.PDFFile)}', '', 0, '', 0, getdate(), 0
		            update a set 
			            eDocPdfID = @id,
                        IsPrinted = 1, 
                        eDocStatusCode = '5',
                        eDocKey = '{Escape(notaFiscal.NFE.Chave)}', 
                        eDocAuthorizationTicket = '{Escape(notaFiscal.NFE.ProtocoloAutorizacao)}',
                        {strEDocXmlContentBase64}
                        eDocAuthorizationDate = GETDATE() 
			            from Invoice a
				            join CNotaFiscal b (nolock) on a.ID = b.ID
			            where b.[Emitente.Filial.CodigoLoja] = '{this._manager.Config.CodLoja}'
				            and b.codigo = '{Escape(notaFiscal.Numero)}'
				            and b.[Serie.Codigo] = '{Escape(notaFiscal.Serie.Codigo)}'
		            commit transaction
	            end try
	            begin catch
		            rollback transaction
end catch";

            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Updates XML and QR code with named parameters; an empty value keeps the stored one
        /// through coalesce(nullif(...)). The XML has its utf-8 declaration removed before base64
        /// encoding. A PDF, when present, then goes through UpdatePDF, which runs its own
        /// transaction, so the two steps are committed separately.
        /// </summary>
        public void UpdateArquivosNotaSAT(entities.NotaFiscal notaFiscal, string filial)
        {
            var xml = string.IsNullOrEmpty(notaFiscal.Xml) ? string.Empty
                : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(notaFiscal.Xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "")));

            this._manager.SqlExecute(@"update a set
                    eDocXmlContentBase64 = coalesce(nullif(@xml, ''), a.eDocXmlContentBase64),
                    eDocQRCode = coalesce(nullif(@urlNota, ''), a.eDocQRCode)
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Emitente.Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @numero
                        and b.[Serie.Codigo] = @serie",
                new PairColumnValue("@xml", xml),
                new PairColumnValue("@urlNota", notaFiscal.URLNota ?? string.Empty),
                new PairColumnValue("@codigoFilial", filial),
                new PairColumnValue("@numero", notaFiscal.Numero),
                new PairColumnValue("@serie", notaFiscal.Serie?.Codigo));

            if (!string.IsNullOrEmpty(notaFiscal.PDFFile))
                UpdatePDF(filial, notaFiscal.Numero, notaFiscal.Serie?.Codigo, notaFiscal.PDFFile);
        }

        /// <summary>
        /// Same as GetImpostosTresNiveis.
        /// </summary>
        public jalriren.entities.ItemNotaFiscal GetImpostosTresNiveisSAT(string numero, string serie, string filial, string item, jalriren.entities.ItemNotaFiscal itemNota)
        {
            var itemReturn = GetImpostosTresNiveis(numero, serie, filial, item, itemNota);
            return itemReturn;
        }

        /// <summary>
        /// Generates and converts the note that refers to a retail sale, in three separate batches.
        /// First it finds the sale by ticket and branch and runs GenerateNotaFiscalVendaVarejo with
        /// issuance type 1, presencial 1 and freight 0. Then it reads the sale's
        /// NotaReferenciada.ID. Finally it runs ConvertNotaFiscalEmissaoNFCe on that note with a
        /// null series. An empty ID returns an error message; success returns "".
        /// </summary>
        public string EmitirNotaReferencia(string Ticket, string DataVenda, string filial, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, string nforigem)
        {
            var query = $@"
                    declare @id uniqueidentifier
                    select @id = ID 
                        from CVendaVarejo 
                        where Codigo = '{Escape(Ticket)}' 
                            and [Filial.CodigoLoja] = '{Escape(filial)}'

                    exec dbo.[GenerateNotaFiscalVendaVarejo] 
                        @vendaVarejoID = @id,
	                    @tipoEmissaoNFe = 1,  
	                    @volumes  = '{volumes}',
	                    @peso  = '{peso}',
	                    @transportadora = '{Escape(transportadora)}',
	                    @tipoFrete = '{tipoFrete}',
	                    @InformacaoAdicional = '{Escape(InformacaoAdicional)}',
	                    @indicaPresencial = 1,
                        @frete = 0
                    ";

            this._manager.SqlExecute(query);

            query = $@"
                select [NotaReferenciada.ID] 
                    from CVendaVarejo 
                    where Codigo = '{Escape(Ticket)}' 
                        and [Filial.CodigoLoja] = '{Escape(filial)}'
                ";

            // The ID is read again from the sale after the procedure, because the procedure's own
            // result is not read.
            var id_nota_referenciada = this._manager.SqlQueryUniq(query).ToGuid();

            if (id_nota_referenciada == Guid.Empty)
                return "Não foi possível gerar a pré-nota referenciada.";

            query = $@"
                exec dbo.[ConvertNotaFiscalEmissaoNFCe] '{id_nota_referenciada}', null
                ";

            this._manager.SqlExecute(query);

            return "";
        }

        /// <summary>
        /// True only when dbo.validagtin returns exactly "S".
        /// </summary>
        public bool ValidaGTIN(string EAN)
        {
            return this._manager.SqlQueryUniq("select dbo.validagtin('" + Escape(EAN) + "')") == "S";

        }

        /// <summary>
        /// Changes only eDocStatusCode, matching the Invoice through Object.Code as number and
        /// InvoiceSerieCode as series, with no branch filter. xml must not be null, since it is
        /// encoded first.
        /// </summary>
        public void SetStatusNFeSaidaInutilizacao(string nf_numero, string serie_nf, StatusNFE status, string xml, string motivo, string protocolo)
        {
            var xmlstring = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml));

            var query = $@" update a set  eDocStatusCode = '{(int)status}' from invoice a 
                            join object b on a.id = b.id 
                            where b.Code = '{Escape(nf_numero)}' and a.InvoiceSerieCode = '{Escape(serie_nf)}'
                            ";

            var retorno = this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Every call throws NotSupportedException.
        /// </summary>
        public List<entities.NotaFiscal> GetAllPendentes(DateTime? emissaoDe, DateTime? emissaoAte)
        {
            throw new NotSupportedException();
        }

        /// <summary>Próximo número da série para a empresa da loja (SequenciaNotaFiscal), já reservado.</summary>
        public string GetNextNumeroNota(string serie)
        {
            // The company comes from CFilial by branch code and the series ID from CSerieNF by
            // code. Without a sequence row, one is created with Ultima 1 and 1 is returned;
            // otherwise Ultima + 1 is stored and returned, e.g. Ultima 41 becomes 42.
            return this._manager.SqlQueryUniq(@"
                declare @empresaID uniqueidentifier, @serieNFID uniqueidentifier, @sequenciaID uniqueidentifier, @numero int

                select top 1 @empresaID = [Empresa.ID] from [CFilial] (nolock) where [CodigoLoja] = @codigoFilial
                select top 1 @serieNFID = [ID] from [CSerieNF] (nolock) where [Codigo] = @serie

                select @sequenciaID = ID, @numero = Ultima + 1
                    from SequenciaNotaFiscal
                    where [Filial.Empresa.ID] = @empresaID and [SerieNF.ID] = @serieNFID

                if @sequenciaID is null
                begin
                    set @sequenciaID = newid()
                    set @numero = 1
                    insert into SequenciaNotaFiscal (ID, [Filial.Empresa.ID], [SerieNF.ID], Ultima, Ativa)
                        values (@sequenciaID, @empresaID, @serieNFID, @numero, 1)
                end
                else
                    update SequenciaNotaFiscal set Ultima = @numero where ID = @sequenciaID

                select @numero",
                new PairColumnValue("@codigoFilial", this._manager.Config.CodLoja),
                new PairColumnValue("@serie", serie));
        }

        /// <summary>
        /// Replaces a note with a copy under the next number of its emitter's series, in one batch.
        /// The source is found by number and series alone, in any branch. The batch takes the next
        /// number from SequenciaNotaFiscal and copies the Object and Invoice rows with a new ID,
        /// status 1 and the current issue date. It copies items and their taxes under new IDs,
        /// moves the retail ticket to the copy, and marks the original with status 3, printed and a
        /// fixed note. It returns the new number.
        /// </summary>
        public string CreateNotaFiscalContingencia(string codigofilial, string nf_numero, string serie_nf, string xmlcfe, string numeroEquipSAT)
        {
            // Dropping novoID before "insert ... select *" leaves #InvoiceItem with the same
            // columns, in the same order, as InvoiceItem, which that insert needs. The taxes are
            // remapped to the new item IDs before the items get them, because the join uses the
            // old ID.
            var query = $@"
              declare  @notaFiscalID uniqueidentifier, @notaFiscalOrigemID uniqueidentifier, @sequenciaNotaFiscalID uniqueidentifier,
              @nfnumero varchar(16), @EmitenteEmpresaID uniqueidentifier, @serieNFID uniqueidentifier
  
			
			--Coleta dados da nota original
            select @notaFiscalID  = id, @EmitenteEmpresaID = [Emitente.ID], @serieNFID = [Serie.ID] from CNotaFiscal where codigo = '{Escape(nf_numero)}' and [serie.codigo] = '{Escape(serie_nf)}' 
			--@notaFiscalOrigemID recebe id da nota original
            set @notaFiscalOrigemID = @notaFiscalID
			--@notaFiscalID Recebe id da nova nota
			set @notaFiscalID = newid()
			--Gera sequencia
			select   
				@sequenciaNotaFiscalID = ID,
				@nfnumero  = ultima + 1
			from SequenciaNotaFiscal a (nolock)
			where a.[Filial.Empresa.ID] = @EmitenteEmpresaID
				and a.[SerieNF.ID] = @serieNFID
		
			if @sequenciaNotaFiscalID is null
			begin
				set @sequenciaNotaFiscalID = newid()
    
				insert into SequenciaNotaFiscal (ID, [Filial.Empresa.ID], [SerieNF.ID], Ultima, Ativa)
				select @sequenciaNotaFiscalID, @EmitenteEmpresaID, @serieNFID, 1, 1
				select @nfnumero = 1
			end
			update SequenciaNotaFiscal 
			set Ultima = @nfnumero
			where ID = @sequenciaNotaFiscalID
			--Insere nota fiscal nova baseado na antiga
			insert into [Object] (ID, ClassID, Code, Name, Description, Active, CreatedByID, CreatedOn, ModifiedByID, ModifiedOn)
				select @notaFiscalID, ClassID, @nfnumero, @nfnumero, Description, Active, CreatedByID, getdate(), ModifiedByID, getdate()
					from [Object] where ID = @notaFiscalOrigemID

			insert into [Invoice] (ID, BusinessPartnerOriginID, BusinessPartnerDestinationID, CustomerID, DateOfIssue,
				MovementDate, VolumeQuantity, TaxOperationID, Quantity, FreightAmount, InsuranceAmount, ItensAmount,
				DiscountAmount, ChargeAmount, Amount, Notes, IsPrinted, IsCancelled, IsConsumer, OriginCode,  eDocEmail,
				IBPTAmount, IBPTFederalAmount, IBPTStateAmount, IBPTMunicipalAmount, InvoiceSerieCode, ModelNumber, TaxOperationTypeID, IOTypeCode,
				eDocIsStoredInCloud, eDocTypeCode, IsDraft, eDocStatusCode) 
				select @notaFiscalID, BusinessPartnerOriginID, BusinessPartnerDestinationID, CustomerID,GETDATE(),
					MovementDate, VolumeQuantity, TaxOperationID, Quantity, FreightAmount, InsuranceAmount, ItensAmount,
					DiscountAmount, ChargeAmount, Amount, Notes, IsPrinted, IsCancelled, IsConsumer, OriginCode,  eDocEmail,
					IBPTAmount, IBPTFederalAmount, IBPTStateAmount, IBPTMunicipalAmount, InvoiceSerieCode, ModelNumber, TaxOperationTypeID, IOTypeCode,
					eDocIsStoredInCloud, eDocTypeCode, IsDraft, 1
					from [Invoice] where ID = @notaFiscalOrigemID

			-- Cria tabela temporaria com os itens e novo id
			select *, NEWID() as novoID into #InvoiceItem from InvoiceItem where InvoiceID = @notaFiscalOrigemID
			-- Cria tabela temporaria com os impostos dos itens
			select * into #InvoiceTax from InvoiceTax where InvoiceItemID in
				(
					select id from InvoiceItem where InvoiceID = @notaFiscalOrigemID
				)
			-- Atualiza impostos com o id dos novos itens
			update a set id = NEWID(), a.InvoiceItemID = b.novoID from #InvoiceTax a join #InvoiceItem b on a.InvoiceItemID = b.ID
			-- Atualiza itens como novo ID e remove coluna de apoio
			update #InvoiceItem set 
			InvoiceID = @notaFiscalID ,
			id = novoID
			where InvoiceID = @notaFiscalOrigemID
			alter table #InvoiceItem drop column novoID
				
			--Insere itens e impostos
			insert into InvoiceItem
				select * from #InvoiceItem
			
			insert into InvoiceTax
				select * from #InvoiceTax
		   --Atualiza ticket para nova nota
			update [RetailTicket] set
				InvoiceID = @notaFiscalID
				where InvoiceID = @notaFiscalOrigemID

			--Atualiza nota Antiga
			UPDATE Invoice SET Notes = 'Time out Sefaz, nota foi substituida pela 2', eDocStatusCode = 3, IsPrinted = 1
                   where id = @notaFiscalOrigemID

			select @nfnumero";

            // The last SELECT of the batch, @nfnumero, is what SqlQueryUniq returns.
            return this._manager.SqlQueryUniq(query);
        }

        /// <summary>Chave do cancelamento do CF-e SAT da loja.</summary>
        public string GetChaveCancelamento(string IDCFSAT)
        {
            // IDCFSAT is compared with the note's Codigo, limited to the SAT model and the Config
            // branch; the key is trimmed, and ?. keeps a null result null.
            return this._manager.SqlQueryUniq(@"select top 1 a.eDocCancellationKey
                    from Invoice a
                        join CNotaFiscal b (nolock) on a.ID = b.ID
                    where b.[Codigo] = @id
                        and b.[NumeroModeloFiscal] = @modelo
                        and b.[Emitente.Filial.CodigoLoja] = @codigoFilial",
                new PairColumnValue("@id", IDCFSAT),
                new PairColumnValue("@modelo", (int)jalriren.nativedata.NumeroModeloFiscal.SAT),
                new PairColumnValue("@codigoFilial", this._manager.Config.CodLoja))?.Trim();
        }
    }
}
