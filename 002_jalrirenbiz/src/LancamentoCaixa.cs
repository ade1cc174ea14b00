/*
 * Business rules for cash register entries, kept per branch, terminal and period. Each method gets
 * a fresh repository from Interface.CreateLancamentoCaixa; reads are passed straight through,
 * while writes first fill in defaults and validate. Open and Close add entries of type "00" and
 * "99". They use GetPeriodoAtual with GetAberturaFechamento to find out whether the current period
 * is unopened, open or closed, and CheckCaixaAberto reads the same pair. Saving an existing entry
 * calls Get and CheckCaixaAberto, and may call Open, before it persists. The blind-conference
 * methods close the register through Close before they write payment rows that refer to the new
 * closing entry.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;

using jalriren.entities;
using jalriren.data;
using System.Web;

#endregion

namespace jalriren.biz
{
    public static class LancamentoCaixa
    {
        /// <summary>
        /// Static and shared by every caller of this class; CheckParamentroTerminal overwrites it
        /// from the current HTTP context on each call before reading it.
        /// </summary>
        private static IManager _manager;
        /// <summary>
        /// Type code of the opening entry; it is joined with the closing code as "0099" in Save's
        /// amount checks.
        /// </summary>
        private static string CodigoAbertura { get { return "00"; } }
        /// <summary>
        /// Type code of the closing entry; Close refuses to run once an entry with this code exists
        /// in the current period.
        /// </summary>
        private static string CodigoFechamento { get { return "99"; } }
        /// <summary>
        /// Asks the repository for the next entry code for a branch, terminal and date; Open and
        /// Close treat a null or whitespace result as failure.
        /// </summary>
        private static string GetNewCodigo(string codigoFilial, string codigoTerminal, DateTime emissao)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            String codigo = repository.GetNewCodigo(codigoFilial, codigoTerminal, emissao);
            return codigo;
        }

        /// <summary>
        /// The repository takes the terminal first and the code second, so the arguments are
        /// swapped here; Cancel treats a null result as not found.
        /// </summary>
        public static entities.LancamentoCaixa Get(string codigo, string codigoTerminal)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            entities.LancamentoCaixa item = repository.Get(codigoTerminal, codigo);
            return item;
        }

        public static List<entities.LancamentoCaixa> GetAll(DateTime? emissaoDe, DateTime? emissaoAte, 
            string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor, string codigoTipoLancamento,
            bool? permitidos
            )
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();

            // Only this unpaged overload rewrites the terminal filter through the manager role and
            // configuration; the paged overload and Count forward the caller's terminal as given.
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);

            List<entities.LancamentoCaixa> items = repository.GetAll(emissaoDe, emissaoAte, 
                codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento, permitidos);
            return items;
        }
        public static List<entities.LancamentoCaixa> GetAll(DateTime? emissaoDe, DateTime? emissaoAte,
            string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor, string codigoTipoLancamento,
            bool? permitidos,
            string sortExpression, int skip, int take)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();

            // Sorting and paging are left to the repository; skip and take are forwarded as they
            // are.
            List<entities.LancamentoCaixa> items = repository.GetAll(emissaoDe, emissaoAte,
                codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento, permitidos, 
                sortExpression, skip, take);
            return items;
        }

        public static int Count(DateTime? emissaoDe, DateTime? emissaoAte, 
            string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor, string codigoTipoLancamento,
            bool? permitidos
            )
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();

            // Receives the same filters as GetAll and forwards them unchanged to the repository
            // count.
            int count = repository.Count(emissaoDe, emissaoAte, 
                codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento, permitidos);
            return count;
        }

        public static List<string> GetPeriodosFechamento(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            // Lists the closing periods the repository finds for the terminal within the optional
            // date range.
            List<string> lista = repository.GetPeriodosFechamento(emissaoDe, emissaoAte, codigoTerminal);
            return lista;
        }

        public static string GetPeriodoAtual(string codigoTerminal, DateTime emissao)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            // Period string for the terminal on that date; Open, Close, CheckCaixaAberto and new
            // entries in Save all build on it, and Open treats an empty result as no period yet.
            string periodoAtual = repository.GetPeriodoAtual(codigoTerminal, emissao);
            return periodoAtual;
        }

        public static entities.LancamentoCaixa Save(entities.LancamentoCaixa item)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();

            entities.Config config = Config.Get();

            // Captured before Codigo is defaulted below, so a new entry still counts as new after
            // a code has been generated for it.
            bool codigoNovo = string.IsNullOrWhiteSpace(item.Codigo);

            // Completar com filial corrente, se necessario //
            if (string.IsNullOrWhiteSpace(item.Filial?.Codigo))
                item.Filial = config.Filial;
            // Filial and Terminal must be filled before the code is generated, because generation
            // reads both of their codes.
            if (string.IsNullOrWhiteSpace(item.Terminal?.Codigo))
                item.Terminal = config.Terminal;
            if (string.IsNullOrWhiteSpace(item.Codigo))
                item.Codigo = repository.GetNewCodigo(item.Filial.Codigo, item.Terminal.Codigo, item.Emissao);
            // [FIM] Completar com filial corrente, se necessario //

            if (string.IsNullOrWhiteSpace(item.Tipo?.Codigo))
                throw new BusinessException("O tipo de lançamento de caixa deve ser informado.");

            // These checks fire when the configuration itself had no branch or terminal to fill
            // in.
            if (string.IsNullOrWhiteSpace(item.Filial?.Codigo))
                throw new BusinessException("A loja ainda não foi definida, por favor defina-a nas configurações do sistema.");
            if (string.IsNullOrWhiteSpace(item.Terminal?.Codigo))
                throw new BusinessException("O terminal ainda não foi definido, por favor verifique o processo de determinação de terminais.");

            if (string.IsNullOrWhiteSpace(item.Codigo))
                throw new BusinessException("Não foi possível criar um novo código de lancamento de caixa.");
            if (string.IsNullOrWhiteSpace(item.Tipo?.Codigo))
                throw new BusinessException("O tipo de lançamento deve ser informado.");
            // A substring test against "0099" exempts the opening and closing types, which Open
            // and Close save with zero amounts; for example, an entry type "05" with Entrada 0
            // throws, while type "00" passes.
            if (item.Tipo.TipoMovimentacao == IndicaTipoMovimentacao.Entrada && item.Entrada == decimal.Zero &&
                (CodigoAbertura + CodigoFechamento).Contains(item.Tipo.Codigo) == false)
                throw new BusinessException("O valor da entrada no caixa deve ser informado.");
            if (item.Tipo.TipoMovimentacao == IndicaTipoMovimentacao.Saida && item.Saida == decimal.Zero &&
                (CodigoAbertura + CodigoFechamento).Contains(item.Tipo.Codigo) == false)
                throw new BusinessException("O valor da saída do caixa deve ser informado.");

            // A new entry takes the terminal's current period for its emission date; an existing
            // entry keeps the period it already has.
            if (codigoNovo)
            {
                item.Periodo = GetPeriodoAtual(item.Terminal.Codigo, item.Emissao);
            }
            else
            {
                // Verificar se o tipo de lancamento eh de entrada ou saida [INICIO] //
                entities.LancamentoCaixa itemAnt = jalriren.biz.LancamentoCaixa.Get(item.Codigo, item.Terminal.Codigo);
                // The stored entry decides the direction; changing between entry and exit raises a
                // plain Exception rather than a BusinessException.
                if (itemAnt.Tipo.TipoMovimentacao != item.Tipo.TipoMovimentacao)
                    throw new Exception("Não é possível transformar entradas em saídas, ou saídas em entradas");

                if (itemAnt.Tipo.TipoMovimentacao == IndicaTipoMovimentacao.Saida)
                    itemAnt.Entrada = decimal.Zero;
                else
                    itemAnt.Saida = decimal.Zero;

                // An edited entry is re-dated to the current moment, and the open-register check
                // below uses this new time.
                item.Emissao = System.DateTime.Now;

                // abrindo o caixa caso seja o primeiro a ser lançado depois do fechamento //
                if (!jalriren.biz.LancamentoCaixa.CheckCaixaAberto(item.Terminal.Codigo, item.Emissao))
                {
                    // When the configuration requires explicit opening, the edit is rejected;
                    // otherwise the register is opened for the entry's CaixaVendedor, which Open
                    // dereferences, so it must not be null.
                    if (config.AbreCaixa)
                        throw new BusinessException("O caixa ainda não foi aberto");
                    else
                        jalriren.biz.LancamentoCaixa.Open(item.Terminal.Codigo, (DateTime?)item.Emissao, item.CaixaVendedor);
                }                     

                // Verificar se o tipo de lancamento eh de entrada ou saida [FIM] //
            }

            // The stored entry returned by the repository is what the caller gets back.
            item = repository.Save(item);

            return item;
        }

        /// <summary>
        /// Marks an entry as cancelled without deleting it, through the same repository Save used
        /// for normal writes.
        /// </summary>
        public static entities.LancamentoCaixa Cancel(string codigo, string codigoTerminal, string codigoMotivoCancelamento)
        {
            entities.LancamentoCaixa item = Get(codigo, codigoTerminal);
            if (item == null)
                throw new BusinessException("Não foi possível encontrar o lançamento de caixa.");

            item.MotivoCancelamento = MotivoCancelamento.Get(codigoMotivoCancelamento);
            if (string.IsNullOrWhiteSpace(item.MotivoCancelamento?.Codigo))
                throw new BusinessException("Não foi possível encontrar o motivo do cancelamento.");

            // Net amount of the entry; for example, Entrada 0 and Saida 50 give -50.
            item.ValorCancelado = item.Entrada - item.Saida;
            item.CanceladoEm = DateTime.Now;
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            item = repository.Save(item);
            return item;
        }

        /// <summary>
        /// Inserts the "00" opening entry for a terminal, choosing the period and reloading the
        /// seller and branch before it saves.
        /// </summary>
        public static entities.LancamentoCaixa Open(string codigoTerminal, DateTime? emissao, entities.Vendedor vendedor)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            entities.Config config = Config.Get();

            // Preencher 'emissao' para o periodo corrente, se nao foi passado //
            DateTime emissaoAsDate = (emissao ?? DateTime.Today).Date;
            // Digitacao records the current time only when no date was passed; when Save calls
            // this with the entry's date, Digitacao stays null.
            DateTime? emissaoAsDateTime = (emissao == null ? (DateTime?)DateTime.Now : (DateTime?)null);
            // [FIM] Preencher 'emissao' para o periodo corrente, se nao foi passado //

            // Obter o 'periodo do caixa' válido para a 'data de emissao' //
            string periodoEmissao = GetPeriodoAtual(codigoTerminal, emissaoAsDate);
            // Codes of the opening and closing entries in the period. Open and not closed throws.
            // Open and closed moves to the next period, so "03" becomes "04" in two-digit form.
            // Neither present gives "01" when the period is empty. A closing without an opening
            // leaves the period unchanged.
            List<string> abrFecs = repository.GetAberturaFechamento(codigoTerminal, emissaoAsDate, periodoEmissao);
            if (abrFecs.Contains(CodigoAbertura) && !abrFecs.Contains(CodigoFechamento))
                throw new BusinessException(string.Format("O caixa do terminal '{0}' para o período " +
                    "'{1}' já foi aberto anteriormente.", codigoTerminal, periodoEmissao));
            else if (abrFecs.Contains(CodigoAbertura) && abrFecs.Contains(CodigoFechamento))
                periodoEmissao = (periodoEmissao.ToInt32(0) + 1).ToString("D2");
            else if (!abrFecs.Contains(CodigoAbertura) && !abrFecs.Contains(CodigoFechamento)) {
                if (String.IsNullOrEmpty(periodoEmissao) || periodoEmissao.Equals("")) {
                    periodoEmissao= "01";
                }
            }
            // [FIM] Obter o 'periodo do caixa' válido para a 'data de emissao' //

            string newCodigo = GetNewCodigo(config.Filial?.Codigo, codigoTerminal, emissaoAsDate);
            // The code is generated for the configured branch, which may differ from the branch
            // stored on the terminal.
            if (string.IsNullOrWhiteSpace(newCodigo))
                throw new BusinessException(string.Format("Não foi possível determinar um novo " +
                    "código para lançamento com a filial '{0}', terminal '{1}' e data '{2}'",
                    config.Filial?.Codigo, codigoTerminal, emissaoAsDate));

            // The terminal must exist even though only its code is needed for the entry.
            entities.Terminal terminal = jalriren.biz.Terminal.Get(codigoTerminal);
            if (terminal == null)
                throw new BusinessException("Nenhum terminal pôde ser encontrado com o código " +
                    string.Format("'{0}'", codigoTerminal));

            // The opening type must be registered under code "00", or no opening can be written.
            entities.TipoLancamentoCaixa tipo = TipoLancamentoCaixa.Get(CodigoAbertura);
            if (tipo == null)
                throw new BusinessException("O tipo de lançamento de caixa para abertura " +
                    "('" + CodigoAbertura + "') não pode ser encontrado");

            /***********************************************************************************/
            // Inserir vendedor gerente para fechar a venda dos usuarios                      //
            var colVendedor = Interface.CreateVendedor();
            // The vendedor argument must be non-null; it is reloaded by its code, and that code
            // then drives the automatic closing of open sales before the opening is inserted.
            vendedor = colVendedor.Get(vendedor.Codigo);
            FecharCaixaAutomaticamente(vendedor.Codigo);

            /***********************************************************************************/

            var vFilial = Interface.CreateFilial();
            // The branch is reloaded from the configured branch code, whereas Close uses the
            // configured branch object directly.
            entities.Filial filial = vFilial.Get(config.Filial.Codigo);

            /** Intensionalmente colocado 'Terminal' aqui apenas para manter o
             *  padrao das outras entidade, mas na realidade eh necessario apenas passar o codigo dele,
             *  mas nao alterar nada nele. */
            entities.LancamentoCaixa itemNew = new entities.LancamentoCaixa()
            {
                Filial = filial,
                Terminal = terminal,
                Periodo = periodoEmissao,
                Codigo = newCodigo,
                Emissao = emissaoAsDate,
                Digitacao = emissaoAsDateTime,
                Entrada = 0,
                Saida = 0,
                Historico = "Abertura de Caixa",
                CaixaVendedor = vendedor,
                Tipo = tipo,
            };

            // Saved with zero amounts; Save's zero-amount check exempts type "00".
            itemNew = repository.Save(itemNew);
            return itemNew;
        }

        /// <summary>
        /// Inserts the "99" closing entry in the current period. It throws when that period has no
        /// entries or already has a closing; the period is never incremented here, and Digitacao is
        /// not set.
        /// </summary>
        public static entities.LancamentoCaixa Close(string codigoTerminal, DateTime? emissao, entities.Vendedor vendedor)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();

            entities.Config config = Config.Get();

            // Preencher 'emissao' para o periodo corrente, se nao foi passado //
            DateTime emissaoAsDate = (emissao ?? DateTime.Today).Date;
            // [FIM] Preencher 'emissao' para o periodo corrente, se nao foi passado //

            // Obter o 'periodo do caixa' válido para a 'data de emissao' //
            string periodoEmissao = GetPeriodoAtual(codigoTerminal, emissaoAsDate);
            List<string> abrFecs = repository.GetAberturaFechamento(codigoTerminal, emissaoAsDate, periodoEmissao);
            if (abrFecs.Count == 0)
                throw new BusinessException(string.Format("O caixa do terminal '{0}' para o período " +
                    "'{1}' não pode ser fechado, porque ainda não foi aberto.", codigoTerminal,
                    periodoEmissao));
            else if (abrFecs.Contains(CodigoFechamento))
                throw new BusinessException(string.Format("O caixa do terminal '{0}' para o período " +
                    "'{1}' já foi fechado anteriorente.", codigoTerminal, periodoEmissao));
            // [FIM] Obter o 'periodo do caixa' válido para a 'data de emissao' //

            string newCodigo = GetNewCodigo(config.Filial?.Codigo, codigoTerminal, emissaoAsDate);
            if (string.IsNullOrWhiteSpace(newCodigo))
                throw new BusinessException(string.Format("Não foi possível determinar um novo " +
                    "código para lançamento com a filial '{0}', terminal '{1}' e data '{2}'",
                    config.Filial?.Codigo, codigoTerminal, emissaoAsDate));

            entities.Terminal terminal = jalriren.biz.Terminal.Get(codigoTerminal);
            if (terminal == null)
                throw new BusinessException("Nenhum terminal pôde ser encontrado com o código " +
                    string.Format("'{0}'", codigoTerminal));

            entities.TipoLancamentoCaixa tipo = TipoLancamentoCaixa.Get(CodigoFechamento);
            if (tipo == null)
                throw new BusinessException("O tipo de lançamento de caixa para fechamento " +
                    "('" + CodigoFechamento + "') não pode ser encontrado");

            /** Intensionalmente colocado 'Terminal' aqui apenas para manter o
             *  padrao das outras entidade, mas na realidade eh necessario apenas passar o codigo dele,
             *  mas nao alterar nada nele. */
            entities.LancamentoCaixa itemNew = new entities.LancamentoCaixa()
            {
                Filial = config.Filial,
                Terminal = terminal,
                Periodo = periodoEmissao,
                Codigo = newCodigo,
                Emissao = emissaoAsDate,
                Entrada = 0,
                Saida = 0,
                Historico = "Fechamento de Caixa",
                CaixaVendedor = vendedor,
                Tipo = tipo,
            };

            // The closing entry as stored by the repository; SetAllPayments reads its Codigo.
            itemNew = repository.Save(itemNew);
            return itemNew;
        }

        /** Metodo para verificar se caixa esta aberto (existe um aberura no caixa) eh 
         * usado um dataEsmissao direfente da data selecionado na opcao  "Lancamento Caixa". **/
        public static bool CheckCaixaAberto(string codigoTerminal, DateTime? emissao)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();

            DateTime emissaoAsDate = (emissao ?? DateTime.Today).Date;
            var periodoCaixa = GetPeriodoAtual(codigoTerminal, emissaoAsDate);
            List<string> abrFecs = repository.GetAberturaFechamento(codigoTerminal, emissaoAsDate, periodoCaixa);
            if (abrFecs.Count == 0) return false;
            else if (!abrFecs.Contains(CodigoAbertura)) return false;
            else if (abrFecs.Contains(CodigoFechamento)) return false;
            else return true;
        }

        #region ConferenciaCega

        public static ConferenciaCega GetAllPayments(string codigoFilial, string codigoTerminal)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            ConferenciaCega item = repository.GetAllPayments(codigoFilial, codigoTerminal);
            // The second call receives the result of the first and adds the entries to it, so the
            // two calls must run in this order.
            item = repository.GetAllLancamentos(codigoFilial, codigoTerminal, item);
            return item;
        }

        public static ConferenciaCega SetAllPayments(ConferenciaCega conferenciaCega)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();

            // The seller is looked up by the conference's Vendedor value with an empty first
            // filter; the first match is used.
            entities.Vendedor vendedor = Vendedor.GetAll("", conferenciaCega.Vendedor).FirstOrDefault();
            if (vendedor == null)
                throw new Exception("Vendedor nao encontrado!");

            // Closing with a null date uses today's period. If Close throws, neither payment write
            // below runs.
            entities.LancamentoCaixa itemLancCaixa = jalriren.biz.LancamentoCaixa.Close(conferenciaCega.Terminal, (DateTime?)null, vendedor);
            // Stored before the writes below so that the entry and payment rows can refer to the
            // closing entry's code.
            conferenciaCega.LancamentoCaixa = itemLancCaixa.Codigo;

            /** Inserir informacoes em 'LancamentoCaixaPagamentoMoeda'. **/
            repository.SetAllLancamentos(conferenciaCega);

            return repository.SetAllPayments(conferenciaCega);
        }

        #endregion

        private static string CheckParamentroTerminal(string codigoTerminal)
        {
            // Role and configured terminal come from the manager built for the current HTTP
            // request.
            _manager = Interface.CreateManager(HttpContext.Current);
            jalriren.entities.Config config = Config.Get();
            // A non-manager is forced to the manager's configured terminal when TerminalVenda is
            // set, and a manager when GerenteVendaTerminal is set; otherwise the caller's terminal
            // is kept.
            if (!_manager.IsGerente)
                codigoTerminal = config.TerminalVenda ?
                    _manager.Config.Terminal : codigoTerminal;
            else
                codigoTerminal = config.GerenteVendaTerminal ? 
                    _manager.Config.Terminal : codigoTerminal;
            return codigoTerminal;
        }

        #region Utilizado na Abertura do Caixa
        
        // Fecha o dia automaticamente das vendas abertas quando nao eh o padrao do terminal //
        public static void FecharCaixaAutomaticamente(string vendedor)
        {
            ILancamentoCaixa repository = Interface.CreateLancamentoCaixa();
            // Open calls this with the reloaded seller's code before inserting the opening entry;
            // the closing itself happens in the repository.
            repository.FecharCaixaAutomaticamente(vendedor);
        }
        #endregion
    }
}
