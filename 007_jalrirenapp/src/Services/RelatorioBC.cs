/*
 * Reports screen (RelatorioController) over biz.Venda, biz.Caixa and biz.NotaFiscal: the sales, their
 * payments and items as the report rows group them, the sales by product line, the consolidated
 * totals by seller, the till summary and the contingency invoices. AutenticacaoUtil gives the seller
 * signed in (session and claims, through the data layer's manager) with the restrictions of his
 * profile; CadastroUtil gives the store with the type of its licence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Xml;
using jalriren.entities;

namespace jalriren.biz.Cacheable
{
    /// <summary>The seller signed in and what his profile restricts him to.</summary>
    public class UsuarioOperante
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public bool IsGerente { get; set; }

        /// <summary>The terminal is his to see: the store's own terminal when the config ties him (or a manager) to it.</summary>
        public bool possuiAcessoAoTerminalporRestricao(string codigoTerminal)
        {
            var config = jalriren.biz.Config.Get();
            var restrito = IsGerente ? config.GerenteVendaTerminal : config.TerminalVenda;
            return !restrito || codigoTerminal == config.Terminal?.Codigo;
        }

        public bool possuiAcessoAoTerminalporRestricao(jalriren.entities.Terminal terminal)
        {
            return possuiAcessoAoTerminalporRestricao(terminal?.Codigo);
        }

        /// <summary>The seller is his to see: himself only when the config shows a seller his own sales (managers see all).</summary>
        public bool possuiAcessoAoVendedorporRestricao(string codigoVendedor)
        {
            return IsGerente || !jalriren.biz.Config.Get().VendedorVenda || codigoVendedor == Codigo;
        }

        public bool possuiAcessoAoVendedorporRestricao(PessoaRelatorio vendedor)
        {
            return possuiAcessoAoVendedorporRestricao(vendedor?.Codigo);
        }
    }

    public static class AutenticacaoUtil
    {
        /// <summary>The seller signed in: his code from the sign-in claims (else the session's user) and his profile from the data layer.</summary>
        public static UsuarioOperante UsuarioOperante
        {
            get
            {
                var manager = jalriren.biz.Interface.CreateManager(HttpContext.Current);
                // IsGerente reads the seller of the session first (UsuarioLogadoId alone does not).
                var gerente = manager.IsGerente;
                var codigo = (HttpContext.Current.User as ClaimsPrincipal)?.FindFirst(ClaimTypes.SerialNumber)?.Value ?? manager.UsuarioLogadoId;
                var vendedor = jalriren.biz.Vendedor.Get(codigo);
                return new UsuarioOperante { Codigo = vendedor?.Codigo ?? codigo, Nome = vendedor?.Nome, IsGerente = gerente };
            }
        }

        /// <summary>The operator of the screen: the seller signed in.</summary>
        public static UsuarioOperante OperadorLogado
        {
            get { return UsuarioOperante; }
        }
    }

    public enum TipoLicenca
    {
        Loja,
        Shopping
    }

    public class Empresa
    {
        public TipoLicenca TipoLicenca { get; set; }
    }

    public static class CadastroUtil
    {
        /// <summary>
        /// The store with the type of its licence. The licence must pass the data layer's check
        /// (LicenseException otherwise); the type is the "tipo" of the store's entry (by CNPJ) in the
        /// licence, and a licence that names none is refused. Once read it stays in the session.
        /// </summary>
        public static Empresa Empresa
        {
            get
            {
                var session = HttpContext.Current.Session;
                if (!(session["TipoLicenca"] is TipoLicenca tipo))
                {
                    jalriren.biz.Security.CheckLicenca();
                    var manager = jalriren.biz.Interface.CreateManager(HttpContext.Current);
                    var licenca = new XmlDocument();
                    licenca.LoadXml(DSKLicense.Validator.Decriptar(manager.Config.GetSqlParam("PDV.Licenca")));
                    var cnpj = jalriren.biz.Filial.Get()?.CNPJ?.SomenteNumeros();
                    var texto = licenca.GetElementsByTagName("filial").Cast<XmlNode>()
                        .Where(f => f["cnpj"]?.InnerText.SomenteNumeros() == cnpj)
                        .Select(f => f["tipo"]?.InnerText).FirstOrDefault();
                    if (!Enum.TryParse(texto, true, out tipo))
                        throw new LicenseException("Licença sem tipo para esta loja");
                    session["TipoLicenca"] = tipo;
                }
                return new Empresa { TipoLicenca = tipo };
            }
        }
    }

    /// <summary>A person of a sale (operator, seller or buyer).</summary>
    public class PessoaRelatorio
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public string Imagem { get; set; }
        /// <summary>Genero as a number: 0 female, 1 male.</summary>
        public int? Sexo { get; set; }
    }

    public class EmpresaRelatorio
    {
        public string Id { get; set; }
    }

    /// <summary>An item of a sale: product, quantity and net unit value.</summary>
    public class ItemVendaRelatorio
    {
        public string CodigoProduto { get; set; }
        public string Descricao { get; set; }
        public int quantidade { get; set; }
        public decimal Valor { get; set; }
    }

    /// <summary>A sale as the reports group it; its items are read when first asked for.</summary>
    public class VendaRelatorio
    {
        List<ItemVendaRelatorio> itens;

        public Guid Id { get; set; }
        public EmpresaRelatorio Empresa { get; set; }
        public jalriren.entities.Terminal Terminal { get; set; }
        public string CodigoTerminal { get; set; }
        public string CodigoTicket { get; set; }
        public DateTime Emissao { get; set; }
        public decimal Total { get; set; }
        public StatusVenda Status { get; set; }
        public PessoaRelatorio Operador { get; set; }
        public PessoaRelatorio Vendedor { get; set; }
        public string CodigoVendedor { get; set; }
        public PessoaRelatorio Comprador { get; set; }
        public string CodigoComprador { get; set; }
        /// <summary>A sale of another party's goods; the store's data marks none.</summary>
        public bool EhDeTerceiros { get; set; }

        public List<ItemVendaRelatorio> Itens
        {
            get
            {
                return itens ?? (itens = jalriren.biz.Venda.GetItens(CodigoTicket, Emissao).Where(i => !i.Cancelado)
                    .Select(i => new ItemVendaRelatorio
                    {
                        CodigoProduto = i.Produto?.Codigo,
                        Descricao = i.Produto?.Nome,
                        quantidade = i.Quantidade,
                        Valor = i.Quantidade == 0 ? 0 : i.Total / i.Quantidade
                    }).ToList());
            }
        }
    }

    public enum TipoPagamentoRelatorio
    {
        Dinheiro,
        Cartao,
        MultiplosCartoes,
        Outros
    }

    /// <summary>A payment of a sale as the reports group it. Type names the kind of payment row.</summary>
    public class PagamentoRelatorio
    {
        public string Type { get { return GetType().Name; } }
        public string Ticket { get; set; }
        public string Terminal { get; set; }
        /// <summary>The code of the sale's seller.</summary>
        public string CpfVendedor { get; set; }
        public decimal Total { get; set; }
        public TipoPagamentoRelatorio TipoPagamento { get; set; }
        public StatusVenda Status { get; set; }
        public string AdministradoraCartao { get; set; }
    }

    /// <summary>A cash payment.</summary>
    public class PagamentoDinheiro : PagamentoRelatorio
    {
        public const string TypeName = nameof(PagamentoDinheiro);
    }

    public class VendaBC : IDisposable
    {
        /// <summary>The data layer narrows the sales to what the seller of the session may see.</summary>
        public VendaBC(UsuarioOperante usuario)
        {
        }

        /// <summary>The sales of the filters (with the exchanges when troca), as report rows.</summary>
        public List<VendaRelatorio> ConsultarVendas(string chaves, StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string cpf, string ticket, string codigoTerminal, string periodoFechamento, string codigoVendedor, bool troca = false)
        {
            var vendas = troca
                ? jalriren.biz.Venda.GetAllComTrocas(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor)
                : jalriren.biz.Venda.GetAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
            return vendas.Select(v => new VendaRelatorio
            {
                Id = v.ID,
                Empresa = new EmpresaRelatorio { Id = v.Filial?.Codigo },
                Terminal = v.Terminal,
                CodigoTerminal = v.Terminal?.Codigo,
                CodigoTicket = v.Ticket,
                Emissao = v.Emissao,
                Total = v.Total,
                Status = v.Status,
                Operador = new PessoaRelatorio { Codigo = v.CodigoOperador.ToString() },
                Vendedor = new PessoaRelatorio { Codigo = v.Vendedor?.Codigo, Nome = v.Vendedor?.Nome },
                CodigoVendedor = v.Vendedor?.Codigo,
                Comprador = v.Cliente == null ? null : new PessoaRelatorio { Codigo = v.Cliente.Codigo, Nome = v.Cliente.Nome, Cpf = v.Cliente.CPF, Sexo = (int?)v.Cliente.Genero },
                CodigoComprador = v.Cliente?.Codigo
            }).ToList();
        }

        public void Dispose()
        {
        }
    }

    public class PagamentoBC : IDisposable
    {
        readonly UsuarioOperante usuario;

        public PagamentoBC(UsuarioOperante usuario)
        {
            this.usuario = usuario;
        }

        /// <summary>
        /// The payments of the sales of the range (a manager sees every seller's), as report rows: cash,
        /// a card (several cards when the sale has more than one), or another type. The sales filters
        /// (keys, total, ticket, CPF) keep the payments of the sales they find.
        /// </summary>
        public List<PagamentoRelatorio> ConsultarPagamentos(string chaves, StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string cpf, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var pagamentos = usuario.IsGerente
                ? jalriren.biz.Venda.GetPagamentosGerente(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor)
                : jalriren.biz.Venda.GetPagamentos(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor);
            pagamentos = pagamentos.Where(p => !string.IsNullOrEmpty(p.Venda?.Ticket)).ToList();

            // The sales of the filters give each payment its seller.
            var filtrado = chaves != null || cpf != null || ticket != null || totalDe != null || totalAte != null || status != null;
            var vendas = jalriren.biz.Venda.GetAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor)
                .GroupBy(v => v.Ticket).ToDictionary(g => g.Key, g => g.First());

            var cartoesPorVenda = pagamentos.Where(EhCartao).GroupBy(p => p.Venda.Ticket).ToDictionary(g => g.Key, g => g.Count());

            return pagamentos
                .Where(p => !filtrado || vendas.ContainsKey(p.Venda.Ticket))
                .Select(p =>
                {
                    var linha = EhDinheiro(p) ? new PagamentoDinheiro() : new PagamentoRelatorio();
                    linha.Ticket = p.Venda.Ticket;
                    linha.Terminal = p.Venda.Terminal?.Codigo;
                    linha.CpfVendedor = vendas.TryGetValue(p.Venda.Ticket, out var venda) ? venda.Vendedor?.Codigo : null;
                    linha.Total = p.Valor - p.ValorCancelado;
                    linha.Status = p.ValorCancelado >= p.Valor && p.Valor > 0 ? StatusVenda.Cancelado : StatusVenda.Processada;
                    linha.AdministradoraCartao = EhCartao(p) ? p.Cartao.Administradora.Nome : null;
                    linha.TipoPagamento = EhDinheiro(p) ? TipoPagamentoRelatorio.Dinheiro
                        : !EhCartao(p) ? TipoPagamentoRelatorio.Outros
                        : cartoesPorVenda[p.Venda.Ticket] > 1 ? TipoPagamentoRelatorio.MultiplosCartoes : TipoPagamentoRelatorio.Cartao;
                    return linha;
                }).ToList();
        }

        /// <summary>The same payments, for the totals by type.</summary>
        public List<PagamentoRelatorio> ConsultarPagamentosPorType(string chaves, StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string cpf, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            return ConsultarPagamentos(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, cpf, codigoTerminal, periodoFechamento, codigoVendedor);
        }

        static bool EhCartao(Pagamento p)
        {
            return !string.IsNullOrWhiteSpace(p.Cartao?.Administradora?.Codigo);
        }

        static bool EhDinheiro(Pagamento p)
        {
            return !EhCartao(p) && string.Equals(p.Tipo?.Nome?.Trim(), "Dinheiro", StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A product line of the sales: its net unit value and net quantity (sold less exchanged).</summary>
    public class LinhaRelatorio
    {
        public ProdutoLinha p { get; set; }
        public int quantidadeLiquida { get; set; }
    }

    public class ProdutoLinha
    {
        public decimal Valor { get; set; }
        public DescricaoLinha Linha { get; set; }
    }

    public class DescricaoLinha
    {
        public string Descricao { get; set; }
    }

    /// <summary>A seller's consolidated net total.</summary>
    public class ConsolidadoVendedor
    {
        public string Vendedor { get; set; }
        public decimal TotalLiquido { get; set; }
    }

    public class RelatorioBC : IDisposable
    {
        /// <summary>The sales of each product line by seller.</summary>
        public List<LinhaRelatorio> ConsultarLinha(DateTime? emissaoDe, DateTime? emissaoAte, string linha, string vendedor)
        {
            return jalriren.biz.Venda.GetItensLinha(emissaoDe, emissaoAte, linha, vendedor, false)
                .Select(l =>
                {
                    var quantidade = l.Quantidade - l.QuantidadeTrocas;
                    return new LinhaRelatorio
                    {
                        p = new ProdutoLinha { Valor = quantidade == 0 ? 0 : l.Total / quantidade, Linha = new DescricaoLinha { Descricao = l.Linha } },
                        quantidadeLiquida = quantidade
                    };
                }).ToList();
        }

        public List<ConsolidadoVendedor> Consolidar(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor)
        {
            return jalriren.biz.Venda.GetConsolidado(emissaoDe, emissaoAte, codigoTerminal, codigoVendedor)
                .Select(c => new ConsolidadoVendedor { Vendedor = c.Vendedor?.Nome ?? c.Vendedor?.Codigo ?? "", TotalLiquido = c.Total })
                .ToList();
        }

        /// <summary>The till summary of the range, for the seller signed in.</summary>
        public List<ResumoCaixa> ConsultarFechamentoCaixa(DateTime? resumoDe, DateTime? resumoAte, string codigoTerminal)
        {
            return new List<ResumoCaixa> { jalriren.biz.Caixa.GetResumoGerente(jalriren.biz.Vendedor.Get(), resumoDe, resumoAte, codigoTerminal) };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A contingency invoice (printed, no authorisation protocol yet) as the report lists it.</summary>
    public class NotaContingencia
    {
        public Guid Id { get; set; }
        public string CodigoTerminal { get; set; }
        public string CodigoTerminalContingencia { get; set; }
        public string CodigoTicket { get; set; }
        public string VendaId { get; set; }
        public string Documento { get; set; }
        public string Visualizacao { get; set; }
        public TipoEmissaoNFENotaFiscal? TipoEmissao { get; set; }
        public string Tipo { get; set; }
        public string AmbienteEmissao { get; set; }
        public string SerieNotaFiscalEletronica { get; set; }
        public string SerieNotaFiscalEletronicaContingencia { get; set; }
        public string NumeroNotaFiscalEletronicaRelacionada { get; set; }
        public string NumeroNotaFiscalEletronica { get; set; }
        public string NumeroNotaFiscalEletronicaContingencia { get; set; }
        public decimal Total { get; set; }
        public string Situacao { get; set; }
        public string CodigoVendedor { get; set; }
        public DateTime Emissao { get; set; }
        public DestinatarioNota Destinatario { get; set; }
    }

    public class DestinatarioNota
    {
        public string RazaoSocial { get; set; }
        public string CnpjCpf { get; set; }
        public string InscricaoEstadual { get; set; }
        public string Bairro { get; set; }
        public string Endereco { get; set; }
        public string CEP { get; set; }
        public string Pais { get; set; }
        public string Estado { get; set; }
        public string Numero { get; set; }
    }

    public class NotaContingenciaBC : IDisposable
    {
        /// <summary>The notes are the store's, whoever the seller.</summary>
        public NotaContingenciaBC(UsuarioOperante usuario)
        {
        }

        public List<NotaContingencia> Consultar(DateTime? emissaoDe, DateTime? emissaoAte)
        {
            return jalriren.biz.NotaFiscal.GetAllNotaContingencia(emissaoDe, emissaoAte, null, null)
                .Select(n => new NotaContingencia
                {
                    Id = n.ID,
                    CodigoTerminal = n.Terminal?.Codigo,
                    CodigoTerminalContingencia = n.IDEquipamentoSAT,
                    CodigoTicket = n.Ticket,
                    VendaId = n.Ticket,
                    Documento = n.NFE?.Chave,
                    Visualizacao = n.URLNota,
                    TipoEmissao = n.NFE?.TipoEmissao,
                    Tipo = n.NumeroModeloFiscal,
                    SerieNotaFiscalEletronica = n.Serie?.Codigo,
                    NumeroNotaFiscalEletronica = n.Numero,
                    Total = n.Valor,
                    Situacao = n.NFE?.Status,
                    Emissao = n.Emissao,
                    Destinatario = new DestinatarioNota
                    {
                        RazaoSocial = n.Cliente?.NomeCompleto ?? n.Cliente?.Nome,
                        CnpjCpf = n.Cliente?.CPF ?? n.Cpf,
                        Bairro = n.Cliente?.Endereco?.Bairro,
                        Endereco = n.Cliente?.Endereco?.Linha1,
                        CEP = n.Cliente?.Endereco?.CEP,
                        Estado = n.Cliente?.Endereco?.Estado?.Sigla
                    }
                }).ToList();
        }

        public void Dispose()
        {
        }
    }
}
