-- Schema of the database the jalriren.nativedata layer reads (AppSettings Nativo=true).
-- Plainest T-SQL: the tables and columns the layer's queries use, with SQL Server types.
-- Seeded from a static scan of the layer's SQL; keys, indexes and most defaults are left out.
-- Where a bare column in a join could belong to several tables, it was placed in one of them.
-- The C* objects (CPedidoVarejo, CVendaVarejo ...) are views over the English-named tables in the
-- product database; their definitions are not in the repository. Those over what the layer writes (CFilial,
-- CEmpresa, CSerieNF, CNotaFiscal, CItemNotaFiscal, CContato, CVendedor, CTerminal, CLancamentoCaixa, CVendaVarejo, CSaida, CEntrada) are views at
-- the end of this script; the others are still declared as tables with the dotted column names the layer reads.
-- The tables and columns of the later code (authorisation log, card operators, correction letters,
-- ConfigTerminal, print queues of pin codes and of reservations/consignments, promotion engine, OMNI orders
-- and pin code in RetailOrder ...) were added by hand from their queries, with the types the code reads.
-- An empty database: the SQL Server stand-in (stubs/SqlServerStandIn) runs this script when the SQLite
-- file named by the connection string does not exist yet and the connection string has
-- "Schema=<path of this file>"; or call SqlServerStandInFactory.CreateDatabase(file, thisScript).

CREATE TABLE [ACESSO_TERMINAL] (
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [Address] (
    [City] varchar(100) NULL,
    [CityFederalCode] varchar(100) NULL,
    [CONTACTID] uniqueidentifier NULL,
    [CONTACTNAME] varchar(100) NULL,
    [COUNTRY] varchar(100) NULL,
    [CreatedByID] uniqueidentifier NULL,
    [CreatedOn] datetime NULL,
    [FAX] varchar(100) NULL,
    [FREIGHTTERMSCODE] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [LATITUDE] varchar(100) NULL,
    [Line1] varchar(100) NULL,
    [LINE2] varchar(100) NULL,
    [LINE3] varchar(100) NULL,
    [LONGITUDE] varchar(100) NULL,
    [ModifiedByID] uniqueidentifier NULL,
    [ModifiedOn] datetime NULL,
    [Name] varchar(100) NULL,
    [PostalCode] varchar(100) NULL,
    [Region] varchar(100) NULL,
    [SHIPPINGMETHODCODE] varchar(100) NULL,
    [State] varchar(100) NULL,
    [StateFederalCode] varchar(100) NULL,
    [TELEPHONE] varchar(100) NULL,
    [TypeCode] int NULL
);

CREATE TABLE [BarCode] (
    [Active] bit NULL,
    [Code] varchar(100) NULL,
    [SKUID] uniqueidentifier NULL
);

CREATE TABLE [BusinessPartner] (
    [BackofficeID] uniqueidentifier NULL,
    [FederalIdentity] varchar(100) NULL,
    [FullName] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [RegionalIdentity] varchar(100) NULL,
    [shipToID] uniqueidentifier NULL
);

CREATE TABLE [BusinessUnit] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [migrate.chavecliente] varchar(100) NULL,
    [salepresetID] uniqueidentifier NULL,
    [StoreCode] varchar(100) NULL
);

CREATE TABLE [CADASTRO_CLI_FOR] (
    [CGC_CPF] varchar(100) NULL,
    [clifor] varchar(100) NULL,
    [COD_CLIFOR] varchar(100) NULL,
    [NOME_CLIFOR] varchar(100) NULL,
    [RG_IE] varchar(100) NULL
);

CREATE TABLE [Campanha] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Codigo] varchar(100) NULL,
    [Nome] varchar(100) NULL,
    [DataInicio] datetime NULL,
    [DataTermino] datetime NULL,
    [Ativa] bit NULL,
    [TipoCredito] int NULL,
    [ValorNivel1] numeric(14,2) NULL,
    [ValorNivel2] numeric(14,2) NULL,
    [ValorNivel3] numeric(14,2) NULL,
    [ValorNivel4] numeric(14,2) NULL,
    [ValorNivel5] numeric(14,2) NULL,
    [CriadoEm] datetime NULL,
    [CriadoPorID] uniqueidentifier NULL,
    [ModificadoEm] datetime NULL,
    [ModificadoPorID] uniqueidentifier NULL,
    [Restrita] bit NULL,
    [Regras] varchar(max) NULL,
    [SubTitulo] varchar(100) NULL,
    [Texto] varchar(max) NULL,
    [Foto] varchar(max) NULL,
    [NotificarEm] datetime NULL,
    [ConsumidoresNotificados] bit NULL,
    [Url] varchar(100) NULL,
    [TextoNotificacao] varchar(max) NULL,
    [EnvioEmail] bit NULL,
    [EnvioSMS] bit NULL
);

CREATE TABLE [cardbrand] (
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CashRegister] (
    [BusinessUnitID] uniqueidentifier NULL,
    [Code] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IP] varchar(100) NULL,
    [IsCustomerTerminal] bit NULL,
    [IsPresaleTerminal] bit NULL,
    [IsProductTerminal] bit NULL,
    [PrinterCode] varchar(100) NULL,
    [PrinterName] varchar(100) NULL
);

CREATE TABLE [CashRegisterEntry] (
    [Amount] numeric(14,2) NULL,
    [BusinessUnitID] uniqueidentifier NULL,
    [CancelledAmount] numeric(14,2) NULL,
    [CancelledOn] datetime NULL,
    [CancelledReason] varchar(100) NULL,
    [CashRegisterEntryTypeID] uniqueidentifier NULL,
    [CashRegisterID] uniqueidentifier NULL,
    [Code] varchar(100) NULL,
    [Date] datetime NULL,
    [EntryOn] datetime NULL,
    [History] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Period] varchar(100) NULL,
    [SellerID] uniqueidentifier NULL
);

CREATE TABLE [CBandeiraCartao] (
    [AceitaParcelamento] bit NULL,
    [Ativo] bit NULL,
    [Codigo] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaDebito] bit NULL,
    [Nome] varchar(100) NULL,
    [QuantidadeMaximaParcelas] int NULL,
    [Rede.Codigo] varchar(100) NULL
);

CREATE TABLE [CCidade] (
    [CodigoIBGE] varchar(100) NULL,
    [Nome] varchar(100) NULL
);

CREATE TABLE [CCodigoBarra] (
    [Ativo] bit NULL,
    [Codigo] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NotaFiscal.Codigo] varchar(100) NULL,
    [NotaFiscal.Serie.Codigo] varchar(100) NULL,
    [SKU.ID] uniqueidentifier NULL,
    [SKU.Posicao.Codigo] int NULL,
    [SKU.Posicao.ID] uniqueidentifier NULL,
    [SKU.Posicao.Nome] varchar(100) NULL,
    [SKU.Produto.Codigo] varchar(100) NULL,
    [SKU.Produto.ID] uniqueidentifier NULL,
    [SKU.Produto.MapaPrecoPosicao] varchar(100) NULL,
    [SKU.Produto.Nome] varchar(100) NULL,
    [SKU.Produto.VariacaoCusto] varchar(100) NULL,
    [SKU.Produto.VariacaoPreco] varchar(100) NULL,
    [SKU.Variante.Codigo] varchar(100) NULL,
    [SKU.Variante.ID] uniqueidentifier NULL,
    [SKU.Variante.Nome] varchar(100) NULL,
    [Tipo] int NULL,
    [SKU.Produto.Ativo] bit NULL
);

CREATE TABLE [CCodigoFiscalOperacao] (
    [Codigo] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CColecao] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL
);

CREATE TABLE [CCondicaoPagamento] (
    [Codigo] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PercentualDesconto] numeric(14,2) NULL
);

CREATE TABLE [CConsumidor] (
    [Contato.Codigo] varchar(100) NULL,
    [Contato.Email] varchar(100) NULL,
    [Contato.EnderecoCobranca.Bairro] varchar(100) NULL,
    [Contato.EnderecoCobranca.CEP] varchar(100) NULL,
    [Contato.EnderecoCobranca.Cidade.Nome] varchar(100) NULL,
    [Contato.EnderecoCobranca.Estado.Nome] varchar(100) NULL,
    [Contato.EnderecoCobranca.Linha1] varchar(100) NULL,
    [Contato.EnderecoCobranca.Linha2] varchar(100) NULL,
    [Contato.EnderecoCobranca.Linha3] varchar(100) NULL,
    [Contato.EnderecoCobranca.Pais] varchar(100) NULL,
    [Contato.ID] uniqueidentifier NULL,
    [Contato.NomeCompleto] varchar(100) NULL,
    [Contato.Telefones.Celular.DDD] varchar(100) NULL,
    [Contato.Telefones.Celular.Numero] varchar(100) NULL
);

CREATE TABLE [CControleLembrancaSenha] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [STATUS] int NULL,
    [Vendedor.ID] uniqueidentifier NULL
);

CREATE TABLE [CEnumTipoPagamento] (
    [Codigo] int NULL,
    [Nome] varchar(100) NULL
);

CREATE TABLE [CEstado] (
    [LimiteNFCe] varchar(100) NULL,
    [Nome] varchar(100) NULL,
    [Sigla] varchar(100) NULL
);

CREATE TABLE [CEstoque] (
    [Filial.CodigoLoja] varchar(100) NULL,
    [Quantidade] int NULL,
    [UltimaSaida.Emissao] datetime NULL,
    [Variante.Codigo] varchar(100) NULL,
    [Variante.Nome] varchar(100) NULL,
    [Produto.Codigo] varchar(100) NULL,
    [UltimaEntrada.Emissao] datetime NULL
);

CREATE TABLE [CFilaImpressaoTroca] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ImpressoEm] datetime NULL,
    [PedidoVarejo.VendaVarejo.Codigo] varchar(100) NULL,
    [PedidoVarejo.VendaVarejo.Terminal.Codigo] varchar(100) NULL
);

CREATE TABLE [CFilaNotaFiscalCancelamento] (
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CFilaTef] (
    [BandeiraCartao.ID] uniqueidentifier NULL,
    [CodigoAutorizacao] varchar(100) NULL,
    [CupomCliente] varchar(max) NULL,
    [CupomLoja] varchar(max) NULL,
    [Filial.CodigoLoja] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaImpresso] bit NULL,
    [InicioEm] datetime NULL,
    [NSU.Autorizador] varchar(100) NULL,
    [NSU.Sitef] varchar(100) NULL,
    [OperadorCaixa.Contato.Codigo] varchar(100) NULL,
    [Parcelas] int NULL,
    [PedidoVarejo.Codigo] varchar(100) NULL,
    [PROCESSADO] bit NULL,
    [Resultado] varchar(100) NULL,
    [Terminal.Codigo] varchar(100) NULL,
    [Terminal.Impressora.Codigo] varchar(100) NULL,
    [Terminal.Impressora.Nome] varchar(100) NULL,
    [Tipo] int NULL,
    [TransacaoEm] datetime NULL,
    [Valor] numeric(14,2) NULL
);

CREATE TABLE [CFilaTefCancelamento] (
    [Filial.CodigoLoja] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PROCESSADO] varchar(100) NULL,
    [tefrelacionado.id] uniqueidentifier NULL,
    [Terminal.Codigo] varchar(100) NULL
);

CREATE TABLE [CGrade] (
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CGrupo] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL
);

CREATE TABLE [CGrupoFiscalOperacao] (
    [Codigo] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CGrupoFiscalProduto] (
    [Codigo] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CImposto] (
    [AliquotaPadrao] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CImpostoItemNotaFiscal] (
    [Imposto.ID] uniqueidentifier NULL,
    [Item.ID] uniqueidentifier NULL,
    [Imposto.Codigo] int NULL,
    [Imposto.Nome] varchar(100) NULL,
    [BaseCalculo] numeric(14,2) NULL,
    [Aliquota] numeric(14,2) NULL,
    [AliquotaBase] numeric(14,2) NULL,
    [PercentualReducaoAliquota] numeric(14,2) NULL,
    [Valor] numeric(14,2) NULL,
    [SituacaoTributaria.Codigo] varchar(100) NULL
);

CREATE TABLE [citemcomposicaoimposto] (
    [CodigoBeneficiario] varchar(100) NULL,
    [ComposicaoImposto.ID] uniqueidentifier NULL,
    [Imposto.Codigo] int NULL
);

CREATE TABLE [CItemEntrada] (
    [Entrada.Codigo] varchar(100) NULL,
    [Entrada.Destinatario.CodigoLoja] varchar(100) NULL,
    [Entrada.Destinatario.Empresa.Nome] varchar(100) NULL,
    [Entrada.Emitente.Empresa.Codigo] varchar(100) NULL,
    [Entrada.Emitente.Empresa.Nome] varchar(100) NULL,
    [Entrada.Status] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaTroca] bit NULL,
    [ItemPedidoCompra.PedidoCompra.Codigo] varchar(100) NULL,
    [PrecoLiquido1] numeric(14,2) NULL,
    [PrecoLiquido2] numeric(14,2) NULL,
    [PrecoLiquido3] numeric(14,2) NULL,
    [PrecoLiquido4] numeric(14,2) NULL,
    [Produto.Codigo] varchar(100) NULL,
    [Produto.ID] uniqueidentifier NULL,
    [Produto.Nome] varchar(100) NULL,
    [Quantidade] int NULL,
    [ValorTotal] numeric(14,2) NULL,
    [Variante.Codigo] varchar(100) NULL,
    [Variante.Nome] varchar(100) NULL,
    [VarianteBasica.Codigo] varchar(100) NULL
);

CREATE TABLE [citeminventario] (
    [Inventario.id] uniqueidentifier NULL
);

CREATE TABLE [CItemPedidoVarejo] (
    [DescontoUnitario] numeric(14,2) NULL,
    [Estoque.Filial.CodigoLoja] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaCancelado] bit NULL,
    [IndicaTroca] bit NULL,
    [PedidoVarejo.Codigo] varchar(100) NULL,
    [PedidoVarejo.Emissao] datetime NULL,
    [PedidoVarejo.Filial.CodigoLoja] varchar(100) NULL,
    [PedidoVarejo.Filial.Empresa.ID] uniqueidentifier NULL,
    [PedidoVarejo.ID] uniqueidentifier NULL,
    [PrecoLiquido] numeric(14,2) NULL,
    [Quantidade] int NULL,
    [Sequencia] int NULL,
    [SKU.ID] uniqueidentifier NULL,
    [SKU.Posicao.Codigo] int NULL,
    [SKU.Produto.Codigo] varchar(100) NULL,
    [SKU.Produto.ID] uniqueidentifier NULL,
    [SKU.Produto.Imagem.Url] varchar(100) NULL,
    [SKU.Produto.Nome] varchar(100) NULL,
    [SKU.Variante.Codigo] varchar(100) NULL,
    [SKU.Variante.Nome] varchar(100) NULL,
    [ValorTotal] numeric(14,2) NULL,
    [VendaVarejo.Codigo] varchar(100) NULL,
    [VendaVarejo.Emissao] datetime NULL,
    [VendaVarejo.Filial.CodigoLoja] varchar(100) NULL,
    [VendaVarejo.Filial.Empresa.ID] uniqueidentifier NULL,
    [VendaVarejo.ID] uniqueidentifier NULL,
    [Vendedor.Contato.Codigo] varchar(100) NULL,
    [Vendedor.Contato.ID] uniqueidentifier NULL,
    [Vendedor.Contato.Nome] varchar(100) NULL,
    [AcrescimoUnitario] numeric(14,2) NULL,
    [CodigoBarra] varchar(100) NULL,
    [PercentualAcrescimo] numeric(14,2) NULL,
    [PercentualDesconto] numeric(14,2) NULL,
    [PrecoUnitario] numeric(14,2) NULL,
    [SKU.Posicao.Nome] varchar(100) NULL
);

CREATE TABLE [CItemSaida] (
    [Saida.Emitente.CodigoLoja] varchar(100) NULL
);

CREATE TABLE [CItemTransito] (
    [Produto.Codigo] varchar(100) NULL,
    [Produto.Colecao.Nome] varchar(100) NULL,
    [Produto.Grade.Nome] varchar(100) NULL,
    [Produto.Grupo.Nome] varchar(100) NULL,
    [Produto.ID] uniqueidentifier NULL,
    [Produto.Linha.Nome] varchar(100) NULL,
    [Produto.Marca.Nome] varchar(100) NULL,
    [Produto.Nome] varchar(100) NULL,
    [Produto.Subgrupo.Nome] varchar(100) NULL,
    [Produto.Tipo.Nome] varchar(100) NULL,
    [Quantidade] int NULL
);

CREATE TABLE [CItemVendaVarejo] (
    [DescontoUnitario] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaCancelado] bit NULL,
    [IndicaTroca] bit NULL,
    [PedidoVarejo.ID] uniqueidentifier NULL,
    [PrecoLiquido] numeric(14,2) NULL,
    [Quantidade] int NULL,
    [SKU.ID] uniqueidentifier NULL,
    [SKU.Produto.Codigo] varchar(100) NULL,
    [SKU.Produto.ID] uniqueidentifier NULL,
    [SKU.Produto.Imagem.Url] varchar(100) NULL,
    [SKU.Produto.Nome] varchar(100) NULL,
    [ValorTotal] numeric(14,2) NULL,
    [VendaVarejo.Codigo] varchar(100) NULL,
    [VendaVarejo.Emissao] datetime NULL,
    [VendaVarejo.Filial.CodigoLoja] varchar(100) NULL,
    [VendaVarejo.Filial.Empresa.ID] uniqueidentifier NULL,
    [VendaVarejo.ID] uniqueidentifier NULL,
    [VENDEDOR] varchar(100) NULL,
    [Vendedor.Contato.Codigo] varchar(100) NULL,
    [Vendedor.Contato.ID] uniqueidentifier NULL,
    [Vendedor.Contato.Nome] varchar(100) NULL
);

CREATE TABLE [class] (
    [codemask] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Name] varchar(100) NULL,
    [Sequence] int NULL
);

CREATE TABLE [Cliente] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [CodigoCliente] varchar(100) NULL,
    [ClienteVarejo] varchar(100) NULL,
    [CPF] varchar(100) NULL,
    [Email] varchar(100) NULL
);

CREATE TABLE [CLIENTES_VAREJO] (
    [CLIENTE_VAREJO] varchar(100) NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CPF_CGC] varchar(100) NULL
);

CREATE TABLE [CLinha] (
    [Ativo] bit NULL,
    [Codigo] int NULL,
    [Nome] varchar(100) NULL
);

CREATE TABLE [Cluster] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL,
    [CriadoEm] datetime NULL
);

CREATE TABLE [CNaturezaOperacao] (
    [Codigo] int NULL,
    [GrupoFiscalOperacao.ID] uniqueidentifier NULL,
    [GrupoFiscalOperacao.TipoMovimentacao] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CNotificacaoNotaFiscal] (
    [CriadaEm] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NotaFiscal.Codigo] varchar(100) NULL,
    [NotaFiscal.Emitente.Filial.CodigoLoja] varchar(100) NULL,
    [NotaFiscal.NumeroModeloFiscal] varchar(100) NULL,
    [NotaFiscal.Serie.Codigo] varchar(100) NULL,
    [STATUS] int NULL,
    [Terminal.Codigo] varchar(100) NULL,
    [Terminal.Filial.CodigoLoja] varchar(100) NULL,
    [Texto] varchar(100) NULL,
    [VisualizadaEm] datetime NULL
);

CREATE TABLE [CONFERENCIA_CEGA_LANCAMENTOS] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_LANCAMENTO] varchar(100) NULL,
    [divergencia] varchar(100) NULL,
    [ENTRADA_CAIXA] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [LANCAMENTO] varchar(100) NULL,
    [SAIDA_CAIXA] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_LANCAMENTO] varchar(100) NULL
);

CREATE TABLE [CONFERENCIA_CEGA_PAGAMENTOS] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA] datetime NULL,
    [DIVERGENTE] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [ConfigTerminal] (
    [Terminal] varchar(100) NULL,
    [Descricao] varchar(100) NULL,
    [Identificador] varchar(100) NULL
);

CREATE TABLE [Consignment] (
    [BusinessUnitID] uniqueidentifier NULL,
    [consignmenttypeid] uniqueidentifier NULL,
    [CustomerID] uniqueidentifier NULL,
    [FinishOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Notes] varchar(max) NULL,
    [PriceTableID] uniqueidentifier NULL,
    [responsible] varchar(100) NULL,
    [returninvoiceid] uniqueidentifier NULL,
    [returnon] datetime NULL,
    [SellerID] uniqueidentifier NULL,
    [sendinginvoiceid] uniqueidentifier NULL,
    [StartOn] datetime NULL,
    [Totalamount] numeric(14,2) NULL,
    [TotalQtty] int NULL
);

CREATE TABLE [consignmentitem] (
    [Amount] numeric(14,2) NULL,
    [consignmentid] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ProductVariantID] uniqueidentifier NULL,
    [Quantity] int NULL,
    [SKUID] uniqueidentifier NULL,
    [UnitPrice] numeric(14,2) NULL
);

CREATE TABLE [consignmenttype] (
    [Description] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [TypeCode] int NULL
);

CREATE TABLE [Contact] (
    [ANNIVERSARY] datetime NULL,
    [AREACODE1] varchar(100) NULL,
    [AREACODE2] varchar(100) NULL,
    [AREACODE3] varchar(100) NULL,
    [AREACODEFAX] varchar(100) NULL,
    [AREACODEMOBILE] varchar(100) NULL,
    [ASSISTANTAREACODE] varchar(100) NULL,
    [ASSISTANTNAME] varchar(100) NULL,
    [ASSISTANTPHONE] varchar(100) NULL,
    [BillToID] uniqueidentifier NULL,
    [BIRTHDATE] datetime NULL,
    [COMPANYROLECODE] varchar(100) NULL,
    [DEPARTMENT] varchar(100) NULL,
    [DOCUMENTIDENTITY] varchar(100) NULL,
    [EMAIL] varchar(100) NULL,
    [FAMILYSTATUSCODE] int NULL,
    [FAX] varchar(100) NULL,
    [FederalIdentity] varchar(100) NULL,
    [FullName] varchar(100) NULL,
    [GENDERCODE] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ISCOMPANY] bit NULL,
    [ISCUSTOMER] bit NULL,
    [ISSELLER] bit NULL,
    [ISSUPPLIER] bit NULL,
    [JOBTITLE] varchar(100) NULL,
    [MANAGERAREACODE] varchar(100) NULL,
    [MANAGERNAME] varchar(100) NULL,
    [MANAGERPHONE] varchar(100) NULL,
    [MOBILEPHONE] varchar(100) NULL,
    [Notes] varchar(100) NULL,
    [ORIGIN] varchar(100) NULL,
    [SPOUSESNAME] varchar(100) NULL,
    [TELEPHONE1] varchar(100) NULL,
    [TELEPHONE2] varchar(100) NULL,
    [TELEPHONE3] varchar(100) NULL,
    [WEBSITEURL] varchar(100) NULL
);

CREATE TABLE [COperacaoVenda] (
    [Ativo] bit NULL,
    [Desconto.PercentualPadrao] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [COperacaoVendaCondicaoPagamentoPermitida] (
    [CondicaoPagamento.Codigo] varchar(100) NULL,
    [CondicaoPagamento.ID] uniqueidentifier NULL,
    [OperacaoVenda.Codigo] varchar(100) NULL,
    [OperacaoVenda.ID] uniqueidentifier NULL,
    [PercentualDesconto] numeric(14,2) NULL
);

CREATE TABLE [COperacaoVendaTipoClientePermitido] (
    [OperacaoVenda.Codigo] varchar(100) NULL,
    [OperacaoVenda.ID] uniqueidentifier NULL,
    [OperacaoVenda.Nome] int NULL,
    [PercentualDesconto] numeric(14,2) NULL,
    [TipoCliente.Codigo] varchar(100) NULL,
    [TipoCliente.Nome] varchar(100) NULL
);

CREATE TABLE [COrigemTributo] (
    [Codigo] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CPagamentoPedidoVarejo] (
    [Cartao.Autorizacao] varchar(100) NULL,
    [Cartao.BandeiraCartao.Codigo] varchar(100) NULL,
    [Cartao.BandeiraCartao.Nome] varchar(100) NULL,
    [Cartao.NumeroParcelas] int NULL,
    [Carteira.Pay.CarteiraDigital] varchar(100) NULL,
    [Carteira.Pay.Id] uniqueidentifier NULL,
    [Carteira.Pay.PayOrder] varchar(100) NULL,
    [Cheque.Agencia] varchar(100) NULL,
    [Cheque.Banco] varchar(100) NULL,
    [Cheque.CMC7] varchar(100) NULL,
    [Cheque.ContaCorrente] varchar(100) NULL,
    [Cheque.Numero] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PARCELA] varchar(100) NULL,
    [PedidoVarejo.Codigo] varchar(100) NULL,
    [PedidoVarejo.Filial.CodigoLoja] varchar(100) NULL,
    [PedidoVarejo.ID] uniqueidentifier NULL,
    [TEF.ID] uniqueidentifier NULL,
    [Tipo] int NULL,
    [Titulo.Numero] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL,
    [Vencimento] datetime NULL
);

CREATE TABLE [CPagamentoVendaVarejo] (
    [Cartao.Autorizacao] varchar(100) NULL,
    [Cartao.BandeiraCartao.Codigo] varchar(100) NULL,
    [Cartao.BandeiraCartao.ID] uniqueidentifier NULL,
    [Cartao.BandeiraCartao.Nome] varchar(100) NULL,
    [Cartao.Numero] varchar(100) NULL,
    [Cartao.NumeroParcelas] int NULL,
    [Cheque.Agencia] varchar(100) NULL,
    [Cheque.Banco] varchar(100) NULL,
    [Cheque.CMC7] varchar(100) NULL,
    [Cheque.ContaCorrente] varchar(100) NULL,
    [Cheque.Numero] varchar(100) NULL,
    [Confirmado] bit NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PARCELA] varchar(100) NULL,
    [TEF.ID] uniqueidentifier NULL,
    [Tipo] int NULL,
    [Titulo.Numero] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL,
    [Vencimento] datetime NULL,
    [VendaVarejo.Codigo] varchar(100) NULL,
    [VendaVarejo.Filial.CodigoLoja] varchar(100) NULL,
    [VendaVarejo.ID] uniqueidentifier NULL
);

CREATE TABLE [CParcelaPagamento] (
    [Codigo] int NULL,
    [CondicaoPagamento.Codigo] varchar(100) NULL,
    [Percentual] varchar(100) NULL,
    [PrazoEmDias] varchar(100) NULL,
    [TipoPagamento] varchar(100) NULL,
    [ValorMaximo] numeric(14,2) NULL,
    [ValorMinimo] numeric(14,2) NULL
);

CREATE TABLE [CPedidoVarejo] (
    [AgencyCode] varchar(100) NULL,
    [Amount] numeric(14,2) NULL,
    [AuthorizationNumber] varchar(100) NULL,
    [BankAccountCode] varchar(100) NULL,
    [BankCode] varchar(100) NULL,
    [BusinessUnitID] uniqueidentifier NULL,
    [CardBrandID] uniqueidentifier NULL,
    [Cliente.Contato.ID] uniqueidentifier NULL,
    [Codigo] int NULL,
    [CoeficienteDesconto] varchar(100) NULL,
    [CondicaoPagamento.ID] uniqueidentifier NULL,
    [CriadoEm] datetime NULL,
    [DueDate] datetime NULL,
    [EMISSAO] datetime NULL,
    [Filial.CodigoFilial] varchar(100) NULL,
    [Filial.CodigoLoja] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InicioEm] datetime NULL,
    [Installment] varchar(100) NULL,
    [Number] varchar(100) NULL,
    [OperadorCaixa.Contato.Codigo] varchar(100) NULL,
    [PayID] varchar(100) NULL,
    [PeriodoFechamento] varchar(100) NULL,
    [Posicao.Codigo] int NULL,
    [Produto.Codigo] varchar(100) NULL,
    [QuantidadeVenda] int NULL,
    [RetailOrderID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL,
    [STATUS] int NULL,
    [TEFID] uniqueidentifier NULL,
    [TERMINAL] varchar(100) NULL,
    [Terminal.Codigo] varchar(100) NULL,
    [Terminal.ID] uniqueidentifier NULL,
    [TerminoEm] datetime NULL,
    [TypeCode] varchar(100) NULL,
    [ValorAcrescimo] numeric(14,2) NULL,
    [ValorDesconto] numeric(14,2) NULL,
    [ValorDescontoCondicaoPagamento] numeric(14,2) NULL,
    [ValorSubtotal] numeric(14,2) NULL,
    [ValorTotal] numeric(14,2) NULL,
    [Variante.Codigo] varchar(100) NULL,
    [Variante.Nome] varchar(100) NULL,
    [VendaVarejo.Codigo] varchar(100) NULL,
    [VendaVarejo.ID] uniqueidentifier NULL,
    [Vendedor.Contato.Codigo] varchar(100) NULL,
    [Cliente.Contato.CPF] varchar(100) NULL,
    [Cliente.Contato.Codigo] varchar(100) NULL,
    [Cliente.Contato.Nome] varchar(100) NULL,
    [CondicaoPagamento.Codigo] varchar(100) NULL,
    [CondicaoPagamento.Nome] varchar(100) NULL,
    [Filial.Empresa.ID] uniqueidentifier NULL,
    [Filial.Empresa.Nome] varchar(100) NULL,
    [Filial.Endereco.UF] varchar(100) NULL,
    [IndicaNumeracaoAutomatica] bit NULL,
    [OperacaoVenda.Codigo] varchar(100) NULL,
    [OperacaoVenda.ID] uniqueidentifier NULL,
    [OperacaoVenda.Nome] varchar(100) NULL,
    [PercentualAcrescimo] numeric(14,2) NULL,
    [PercentualDesconto] numeric(14,2) NULL,
    [QuantidadeTroca] int NULL,
    [TabelaPreco.Codigo] varchar(100) NULL,
    [TabelaPreco.ID] uniqueidentifier NULL,
    [TabelaPreco.Nome] varchar(100) NULL,
    [Tipo] int NULL,
    [ValorPago] numeric(14,2) NULL,
    [ValorTroca] numeric(14,2) NULL,
    [Vendedor.Contato.ID] uniqueidentifier NULL,
    [Vendedor.Contato.Nome] varchar(100) NULL
);

CREATE TABLE [CPosicao] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Codigo] varchar(100) NULL,
    [Nome] varchar(100) NULL,
    [Grade.Codigo] varchar(100) NULL
);

CREATE TABLE [CPosicaoEntrada] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Item.Entrada.Codigo] varchar(100) NULL,
    [Item.Entrada.Destinatario.Empresa.ID] uniqueidentifier NULL,
    [Item.Entrada.ID] uniqueidentifier NULL,
    [Item.ID] uniqueidentifier NULL,
    [Quantidade] int NULL,
    [SKU.ID] uniqueidentifier NULL,
    [SKU.Posicao.Codigo] int NULL,
    [SKU.Posicao.Nome] varchar(100) NULL,
    [SKU.Produto.Codigo] varchar(100) NULL,
    [SKU.Variante.Codigo] varchar(100) NULL
);

CREATE TABLE [CPosicaoEstoque] (
    [AtualizadoEm] datetime NULL,
    [Estoque.Filial.CodigoLoja] varchar(100) NULL,
    [Estoque.Produto.Codigo] varchar(100) NULL,
    [Estoque.Variante.Codigo] varchar(100) NULL,
    [Quantidade] int NULL,
    [SKU.ID] uniqueidentifier NULL,
    [SKU.Posicao.Codigo] int NULL,
    [SKU.Posicao.Nome] varchar(100) NULL,
    [SKU.Produto.Codigo] varchar(100) NULL,
    [SKU.Variante.Codigo] varchar(100) NULL
);

CREATE TABLE [CPosicaoSaida] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Item.ID] uniqueidentifier NULL,
    [Item.Saida.ID] uniqueidentifier NULL,
    [SKU.Posicao.Codigo] int NULL
);

CREATE TABLE [CPrecoProduto] (
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [Produto.Codigo] varchar(100) NULL,
    [Produto.ID] uniqueidentifier NULL,
    [Produto.MapaPrecoPosicao] varchar(100) NULL,
    [Produto.VariacaoCusto] varchar(100) NULL,
    [Produto.VariacaoPreco] varchar(100) NULL,
    [Promocao.PercentualDesconto] varchar(100) NULL,
    [TabelaPreco.Codigo] varchar(100) NULL,
    [tabelapreco.id] uniqueidentifier NULL,
    [Variante.Codigo] varchar(100) NULL
);

CREATE TABLE [CProduto] (
    [Ativo] bit NULL,
    [CadastradoEm] datetime NULL,
    [Codigo] int NULL,
    [CodigoBarra] varchar(100) NULL,
    [codigoProduto] varchar(100) NULL,
    [Colecao.Codigo] varchar(100) NULL,
    [Colecao.ID] uniqueidentifier NULL,
    [Colecao.Nome] varchar(100) NULL,
    [Composicao.Nome] varchar(100) NULL,
    [COR] varchar(100) NULL,
    [Fabricacao.Fornecedor.Empresa.Nome] varchar(100) NULL,
    [Fabricacao.ReferenciaFabricante] varchar(100) NULL,
    [Fisco.NCM.Codigo] varchar(100) NULL,
    [GRADE] varchar(100) NULL,
    [Grade.Codigo] varchar(100) NULL,
    [Grade.ID] uniqueidentifier NULL,
    [Grade.Nome] varchar(100) NULL,
    [Grupo.ID] uniqueidentifier NULL,
    [Grupo.Nome] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaRevenda] bit NULL,
    [Linha.Nome] varchar(100) NULL,
    [MapaPrecoPosicao] varchar(100) NULL,
    [Marca.Nome] varchar(100) NULL,
    [Nome] varchar(100) NULL,
    [NomeProduto] varchar(100) NULL,
    [ReferenciaFabricante] varchar(100) NULL,
    [Subgrupo.Nome] varchar(100) NULL,
    [Tecido] varchar(100) NULL,
    [Tipo.Codigo] varchar(100) NULL,
    [Tipo.Nome] varchar(100) NULL,
    [Transito.Destinatario.CodigoLoja] varchar(100) NULL,
    [Unidade] varchar(100) NULL,
    [Unidade.Nome] varchar(100) NULL,
    [VariacaoPreco] int NULL
);

CREATE TABLE [CSKU] (
    [BusinessUnitID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Posicao.Codigo] int NULL,
    [Posicao.Nome] varchar(100) NULL,
    [Produto.Codigo] varchar(100) NULL,
    [Produto.ID] uniqueidentifier NULL,
    [Variante.Codigo] varchar(100) NULL
);

CREATE TABLE [CTabelaIBPT] (
    [AliquotaEstadual] numeric(14,2) NULL,
    [AliquotaMunicipal] numeric(14,2) NULL,
    [AliquotaNacional] numeric(14,2) NULL,
    [Codigo] int NULL,
    [Estado.Sigla] varchar(100) NULL,
    [EX] varchar(100) NULL,
    [Tipo] int NULL,
    [VERSAO] varchar(100) NULL,
    [Vigencia.Inicio] datetime NULL,
    [Vigencia.Termino] datetime NULL
);

CREATE TABLE [CTabelaPreco] (
    [Ativo] bit NULL,
    [Codigo] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL,
    [Periodo.Inicio] varchar(100) NULL,
    [Periodo.Termino] varchar(100) NULL
);

CREATE TABLE [CTB_LX_IMPOSTO_TIPO] (
    [ID_IMPOSTO] int NULL,
    [IMPOSTO] varchar(100) NULL
);

CREATE TABLE [CTerminalAplicativoImpressao] (
    [Aplicativo] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Terminal.Codigo] varchar(100) NULL,
    [Terminal.Filial.CodigoLoja] varchar(100) NULL
);

CREATE TABLE [CTipoCliente] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL
);

CREATE TABLE [CTipoEntradaSaida] (
    [Indicador] bit NULL,
    [Nome] varchar(100) NULL
);

CREATE TABLE [CTipoLancamentoCaixa] (
    [Ativo] bit NULL,
    [Codigo] varchar(8) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL,
    [TipoMovimentacao] int NULL
);

CREATE TABLE [CTipoProduto] (
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CTransportadora] (
    [Empresa.Codigo] varchar(100) NULL,
    [Empresa.ID] uniqueidentifier NULL
);

CREATE TABLE [customer] (
    [Active] bit NULL,
    [BusinessUnitID] uniqueidentifier NULL,
    [CREDITLIMIT] varchar(100) NULL,
    [CUSTOMERTYPEID] uniqueidentifier NULL,
    [DiscountRate] numeric(14,2) NULL,
    [DISCOUNTRATE1] varchar(100) NULL,
    [DISCOUNTRATE2] varchar(100) NULL,
    [DISCOUNTRATE3] varchar(100) NULL,
    [DISCOUNTRATE4] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ISBUSINESSDENIED] bit NULL,
    [ISFINANCIALDENIED] bit NULL,
    [ISPACKINGDENIED] bit NULL,
    [NOCREDIT] varchar(100) NULL,
    [Password] varchar(100) NULL,
    [USERNAME] varchar(100) NULL,
    [SellerID] uniqueidentifier NULL
);

CREATE TABLE [CVariante] (
    [Amount] numeric(14,2) NULL,
    [Codigo] int NULL,
    [DiscountRate] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NetPrice1] varchar(100) NULL,
    [NetPrice2] varchar(100) NULL,
    [NetPrice3] varchar(100) NULL,
    [NetPrice4] varchar(100) NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [Produto.Codigo] varchar(100) NULL,
    [Produto.ID] uniqueidentifier NULL,
    [PurchaseInvoiceID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [Sequence] varchar(100) NULL,
    [UnitDiscount1] varchar(100) NULL,
    [UnitDiscount2] varchar(100) NULL,
    [UnitDiscount3] varchar(100) NULL,
    [UnitDiscount4] varchar(100) NULL,
    [UnitPrice1] varchar(100) NULL,
    [UnitPrice2] varchar(100) NULL,
    [UnitPrice3] varchar(100) NULL,
    [UnitPrice4] varchar(100) NULL,
    [Nome] varchar(100) NULL,
    [Ativa] bit NULL,
    [PeriodoVendas.Inicio] datetime NULL,
    [PeriodoVendas.Termino] datetime NULL
);

CREATE TABLE [CVarianteBasica] (
    [Nome] varchar(100) NULL
);

CREATE TABLE [FECHAMENTO_CAIXA] (
    [aceite] bit NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [Fim] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Impresso] bit NULL,
    [inicio] datetime NULL,
    [lancamento_caixa_abertura] varchar(100) NULL,
    [lancamento_caixa_fechamento] varchar(100) NULL,
    [Observacoes] varchar(100) NULL,
    [OPERADOR] varchar(100) NULL,
    [tentativas] int NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [FECHAMENTO_CAIXA_LOJA] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA_EMISSAO] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IMPRESSA] bit NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [fechamento_caixa_valores] (
    [divergencia] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [id_fechamento_caixa] uniqueidentifier NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [valor_contabilizado] numeric(14,2) NULL,
    [valor_em_caixa] numeric(14,2) NULL
);

CREATE TABLE [FILA_IMPRESSAO_RESERVA] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [FILIAL] varchar(100) NULL,
    [NUMERO_RESERVA] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [DATA] datetime NULL,
    [TIPO] varchar(100) NULL,
    [IMPRESSO] bit NULL
);

CREATE TABLE [FilaImpressaoPinCode] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [PinCode] varchar(100) NULL,
    [Vencimento] datetime NULL,
    [Desconto] numeric(14,2) NULL,
    [TipoDesconto] int NULL,
    [Terminal] varchar(100) NULL,
    [DataInicial] datetime NULL,
    [Impresso] bit NULL
);

CREATE TABLE [File] (
    [ContentBase64] varchar(max) NULL,
    [ContentType] varchar(100) NULL,
    [IconBase64] varchar(100) NULL,
    [IconLength] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IsSystemObject] bit NULL,
    [LastWriteTime] varchar(100) NULL,
    [Length] int NULL,
    [ThumbBase64] varchar(100) NULL,
    [ThumbLength] varchar(100) NULL,
    [Url] varchar(100) NULL
);

CREATE TABLE [FILIAIS] (
    [CGC_CPF] varchar(100) NULL,
    [COD_FILIAL] varchar(100) NULL,
    [FILIAL] varchar(100) NULL
);

CREATE TABLE [GridOfProductItem] (
    [Code] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Name] varchar(100) NULL
);

CREATE TABLE [InstanciaServico] (
    [caminhoFisico] varchar(100) NULL,
    [CaminhoFisicoAntigo] varchar(100) NULL,
    [configuracao] varchar(100) NULL,
    [ConfiguracaoAntiga] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Maquina] varchar(100) NULL,
    [MaquinaAntiga] varchar(100) NULL,
    [servico] varchar(100) NULL,
    [ServicoAntigo] varchar(100) NULL
);

CREATE TABLE [Inventario] (
    [CODIGO_INVENTARIO] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [FILIAL] varchar(100) NULL
);

CREATE TABLE [INVENTARIO_PRODUTO] (
    [CODIGO_INVENTARIO] varchar(100) NULL,
    [COR_PRODUTO] int NULL,
    [FILIAL] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL
);

CREATE TABLE [inventory] (
    [AllProducts] varchar(100) NULL,
    [BusinessUnitID] uniqueidentifier NULL,
    [Checked] varchar(100) NULL,
    [Date] datetime NULL,
    [DateofAdjustment] varchar(100) NULL,
    [DepartmentName] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IsAdjusted] bit NULL,
    [LocalName] varchar(100) NULL,
    [ResponsibleName] varchar(100) NULL,
    [TotalQtty] numeric(14,2) NULL
);

CREATE TABLE [InventoryItem] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InventoryID] uniqueidentifier NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [skuid] uniqueidentifier NULL,
    [TotalQtty] numeric(14,2) NULL
);

CREATE TABLE [InventorySKU] (
    [BarCode] varchar(100) NULL,
    [CreatedOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InventoryItemID] uniqueidentifier NULL,
    [ModifiedOn] datetime NULL,
    [Qtty] int NULL,
    [SKUID] uniqueidentifier NULL
);

CREATE TABLE [Invoice] (
    [a] varchar(100) NULL,
    [Amount] numeric(14,2) NULL,
    [BusinessPartnerDestinationID] uniqueidentifier NULL,
    [BusinessPartnerOriginID] uniqueidentifier NULL,
    [ChargeAmount] numeric(14,2) NULL,
    [CustomerID] uniqueidentifier NULL,
    [DateOfIssue] varchar(100) NULL,
    [DiscountAmount] numeric(14,2) NULL,
    [eDocAuthorizationDate] datetime NULL,
    [eDocAuthorizationTicket] varchar(100) NULL,
    [eDocCancelationIsStoredInCloud] varchar(100) NULL,
    [eDocCancellationDate] datetime NULL,
    [eDocCancellationKey] varchar(100) NULL,
    [eDocCancellationTicket] varchar(100) NULL,
    [eDocEmail] varchar(100) NULL,
    [eDocIsStoredInCloud] varchar(100) NULL,
    [eDocIssuanceTypeCode] varchar(100) NULL,
    [eDocKey] varchar(100) NULL,
    [eDocPdfID] uniqueidentifier NULL,
    [eDocQRCode] varchar(max) NULL,
    [eDocStatusCode] int NULL,
    [eDocTypeCode] varchar(100) NULL,
    [eDocXmlCancelContentBase64] varchar(100) NULL,
    [eDocXmlContentBase64] varchar(max) NULL,
    [FreightAmount] numeric(14,2) NULL,
    [IBPTAmount] numeric(14,2) NULL,
    [IBPTFederalAmount] numeric(14,2) NULL,
    [IBPTMunicipalAmount] numeric(14,2) NULL,
    [IBPTStateAmount] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InsuranceAmount] numeric(14,2) NULL,
    [InvoiceSerieCode] varchar(100) NULL,
    [InvoiceSerieID] uniqueidentifier NULL,
    [IOTypeCode] varchar(100) NULL,
    [IsCancelled] bit NULL,
    [IsConsumer] bit NULL,
    [IsDraft] bit NULL,
    [IsPrinted] bit NULL,
    [ItensAmount] numeric(14,2) NULL,
    [ModelNumber] varchar(100) NULL,
    [MovementDate] datetime NULL,
    [Notes] varchar(max) NULL,
    [OriginCode] varchar(100) NULL,
    [Quantity] varchar(100) NULL,
    [RetailTicket] varchar(100) NULL,
    [SATEquipmentNumber] varchar(100) NULL,
    [Sefaz.Inutilizacao.Data] datetime NULL,
    [Sefaz.Inutilizacao.Motivo] varchar(100) NULL,
    [Sefaz.Inutilizacao.XmlBase64] varchar(100) NULL,
    [SKU.Posicao.Codigo] int NULL,
    [SKU.Produto.Codigo] varchar(100) NULL,
    [SKU.Variante.Codigo] varchar(100) NULL,
    [TaxOperationID] uniqueidentifier NULL,
    [TaxOperationTypeID] uniqueidentifier NULL,
    [VolumeQuantity] varchar(100) NULL,
    [GrossWeight] numeric(14,3) NULL,
    [Carrier] varchar(100) NULL,
    [FreightTypeCode] varchar(10) NULL,
    [IsBuyerPresent] bit NULL,
    [SAT.QuantidadeFalhas] int NULL
);

CREATE TABLE [InvoiceCancellationQueue] (
    [CashRegisterCode] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceID] uniqueidentifier NULL,
    [Justification] varchar(100) NULL,
    [ProcessedOn] datetime NULL,
    [Result] varchar(100) NULL,
    [StartOn] datetime NULL
);

CREATE TABLE [InvoiceItem] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceID] uniqueidentifier NULL,
    [Sequence] int NULL,
    [SKUID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [Quantity] numeric(14,3) NULL,
    [UnitPrice] numeric(14,2) NULL,
    [Amount] numeric(14,2) NULL
);

CREATE TABLE [InvoiceReference] (
    [InvoiceID] uniqueidentifier NULL,
    [InvoiceKey] varchar(100) NULL
);

CREATE TABLE [invoiceserie] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [kindserieid] uniqueidentifier NULL
);

CREATE TABLE [InvoiceTax] (
    [ID] uniqueidentifier NULL,
    [InvoiceItemID] uniqueidentifier NULL
);

CREATE TABLE [ItemCluster] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ClusterID] uniqueidentifier NULL,
    [CodigoProduto] varchar(100) NULL
);

CREATE TABLE [KindSerie] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ModelNumber] varchar(100) NULL
);

CREATE TABLE [LOG] (
    [CreatedByID] uniqueidentifier NULL,
    [CustomerID] uniqueidentifier NULL,
    [Event] varchar(100) NULL,
    [GetOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [Logpay] (
    [CriadoEm] datetime NULL,
    [Filial.Empresa.ID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Pay.ID] uniqueidentifier NULL,
    [PedidoVarejo.ID] uniqueidentifier NULL,
    [REQUEST] varchar(100) NULL,
    [RESPONSE] varchar(100) NULL,
    [STATUS] int NULL
);

CREATE TABLE [LogsEnvioSAT] (
    [Erro] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NfNumero] varchar(100) NULL,
    [NotaFiscal.ID] uniqueidentifier NULL,
    [OBS] varchar(100) NULL,
    [SAT.QuantidadeFalhas] int NULL,
    [SerieNF] varchar(100) NULL,
    [STATUS] int NULL,
    [Terminal.Codigo] varchar(100) NULL
);

CREATE TABLE [LogTrocaCaminhoServico] (
    [CaminhoFisicoAntigo] varchar(100) NULL,
    [CaminhoFisicoNovo] varchar(100) NULL,
    [ConfiguracaoAntiga] varchar(100) NULL,
    [ConfiguracaoNova] varchar(100) NULL,
    [DATA] datetime NULL,
    [MaquinaAntiga] varchar(100) NULL,
    [MaquinaNova] varchar(100) NULL,
    [ServicoAntigo] varchar(100) NULL,
    [ServicoNovo] varchar(100) NULL
);

CREATE TABLE [LOJA_AUTORIZACAO_LOG] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [CODIGO_FILIAL] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL,
    [GERENTE] varchar(100) NULL,
    [AUTORIZACAO] varchar(100) NULL,
    [MOTIVO] varchar(max) NULL,
    [MOTIVOPREDEFINIDO] varchar(100) NULL,
    [DATA_HORA] datetime NULL
);

CREATE TABLE [LojaFormaPgto] (
    [CodFormaPgto] varchar(100) NULL,
    [FormaPgto] varchar(100) NULL
);

CREATE TABLE [LOJAS_VAREJO] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [SEQUENCIA_PRE_VENDA] varchar(100) NULL
);

CREATE TABLE [LOJA_ACESSO_TERMINAL] (
    [ID_ACESSO_TERMINAL] varchar(100) NULL,
    [ID_LOJA_ACESSO_TERMINAL] varchar(100) NULL
);

CREATE TABLE [LOJA_CAIXA_LANCAMENTOS] (
    [CAIXA_VENDEDOR] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA] datetime NULL,
    [DATA_HORA_CANCELAMENTO] varchar(100) NULL,
    [DIGITACAO] varchar(100) NULL,
    [ENTRADA_CAIXA] varchar(100) NULL,
    [HISTORICO] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [MOTIVO_CANCELAMENTO] varchar(100) NULL,
    [PERIODO_FECHAMENTO] varchar(100) NULL,
    [QTDE_CLIENTES_ATENDIDOS] numeric(14,2) NULL,
    [SAIDA_CAIXA] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_LANCAMENTO_CAIXA] varchar(100) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL
);

CREATE TABLE [LOJA_CAIXA_TIPOS] (
    [DESC_LANC_CAIXA] varchar(100) NULL,
    [INATIVO] bit NULL,
    [INDICADOR_MOV_CAIXA] bit NULL,
    [TIPO_LANCAMENTO_CAIXA] varchar(100) NULL
);

CREATE TABLE [LOJA_ENTRADAS] (
    [EMISSAO] datetime NULL,
    [FILIAL] varchar(100) NULL,
    [QTDE_TOTAL] int NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL
);

CREATE TABLE [LOJA_ENTRADAS_PRODUTO] (
    [FILIAL] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL
);

CREATE TABLE [LOJA_MOTIVOS_CANCELAMENTOS] (
    [DESC_MOTIVO] varchar(100) NULL,
    [MOTIVO_CANCELAMENTO] varchar(100) NULL
);

CREATE TABLE [LOJA_NF_COMPLEMENTAR] (
    [DATA_CRIACAO] datetime NULL,
    [DATA_EMISSAO] datetime NULL,
    [FILIAL_NF_ORIGEM] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InformacaoAdicional] varchar(max) NULL,
    [NF_NUMERO_GERADO] varchar(100) NULL,
    [NF_NUMERO_ORIGEM] varchar(100) NULL,
    [NF_SERIE_GERADO] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [SERIE_NF_ORIGEM] varchar(100) NULL
);

CREATE TABLE [LOJA_NF_COMPLEMENTAR_IMPOSTO] (
    [AGREGA_APOS_DESCONTO] varchar(100) NULL,
    [AGREGA_APOS_ENCARGO] varchar(100) NULL,
    [BASE_IMPOSTO] numeric(14,2) NULL,
    [DATA_PARA_TRANSFERENCIA] varchar(100) NULL,
    [ID_IMPOSTO] int NULL,
    [ID_NF_COMPLEMENTAR_ITEM] datetime NULL,
    [INCIDENCIA] int NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [TAXA_IMPOSTO] numeric(14,2) NULL,
    [VALOR_IMPOSTO] numeric(14,2) NULL
);

CREATE TABLE [LOJA_NF_COMPLEMENTAR_ITEM] (
    [CODIGO_FISCAL_OPERACAO] varchar(100) NULL,
    [CODIGO_ITEM] datetime NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [DESCRICAO_ITEM] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ID_EXCECAO_IMPOSTO] int NULL,
    [ID_NF_COMPLEMENTAR] varchar(100) NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [PESO] varchar(100) NULL,
    [PORCENTAGEM_ITEM_RATEIO] varchar(100) NULL,
    [PRECO_UNITARIO] numeric(14,2) NULL,
    [QTDE_ITEM] int NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [UNIDADE] varchar(100) NULL,
    [VALOR_ITEM] numeric(14,2) NULL
);

CREATE TABLE [LOJA_NOTA_FISCAL] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [STATUS_NFE] varchar(100) NULL
);

CREATE TABLE [LOJA_PEDIDO] (
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [DATA] datetime NULL,
    [DATA_DIGITACAO] varchar(100) NULL,
    [PEDIDO] varchar(100) NULL,
    [sequencial_pre_venda] varchar(100) NULL,
    [SUSPENSO] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [LOJA_PEDIDO_PGTO] (
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [PEDIDO] varchar(100) NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_PEDIDO_PRODUTO] (
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [COR] varchar(100) NULL,
    [COR_PRODUTO] int NULL,
    [DATA_INCLUSAO] datetime NULL,
    [Impresso] bit NULL,
    [PEDIDO] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE] int NULL,
    [TAMANHO] varchar(100) NULL
);

CREATE TABLE [LOJA_SAIDAS] (
    [EMISSAO] datetime NULL,
    [FILIAL] varchar(100) NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL
);

CREATE TABLE [LOJA_SAIDAS_PRODUTO] (
    [COR_PRODUTO] int NULL,
    [FILIAL] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_SAIDA] int NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL
);

CREATE TABLE [LOJA_TERMINAIS] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_IMPRESSORA] varchar(100) NULL,
    [Impressora] varchar(100) NULL,
    [IP] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_ACESSO_TERMINAL] varchar(100) NULL
);

CREATE TABLE [LOJA_VENDA] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TICKET] varchar(100) NULL
);

CREATE TABLE [LOJA_VENDA_PARCELAS] (
    [AGENCIA] varchar(100) NULL,
    [BANCO] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CONTA_CORRENTE] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [NUMERO_TITULO] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_VENDEDORES] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [NOME_VENDEDOR] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL,
    [VENDEDOR_APELIDO] varchar(100) NULL
);

CREATE TABLE [MotorPromocao] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [CampanhaID] uniqueidentifier NULL,
    [Codigo] varchar(100) NULL,
    [Titulo] varchar(100) NULL,
    [Descricao] varchar(max) NULL,
    [Aniversario] bit NULL,
    [BeneficioAniversario] numeric(14,2) NULL,
    [TipoDescontoAniversario] int NULL,
    [ValidadeDe] datetime NULL,
    [ValidadeAte] datetime NULL,
    [Ativo] bit NULL,
    [TextoPromocional] varchar(max) NULL,
    [LojasPermitidasTipo] int NULL,
    [FormasPgtoPermitidasTipo] int NULL,
    [CriadoEm] datetime NULL,
    [CriadoPor] uniqueidentifier NULL,
    [ModificadoEm] datetime NULL,
    [ModificadoPor] uniqueidentifier NULL
);

CREATE TABLE [MotorPromocaoBeneficios] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoRegraID] uniqueidentifier NULL,
    [BeneficioTipo] int NULL,
    [TipoDesconto1] int NULL,
    [BeneficioValor1] numeric(14,2) NULL,
    [TipoDesconto2] int NULL,
    [BeneficioValor2] numeric(14,2) NULL,
    [TipoDesconto3] int NULL,
    [BeneficioValor3] numeric(14,2) NULL,
    [TipoDesconto4] int NULL,
    [BeneficioValor4] numeric(14,2) NULL,
    [TipoDesconto5] int NULL,
    [BeneficioValor5] numeric(14,2) NULL,
    [Brinde] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoConsumidor] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] uniqueidentifier NULL,
    [ClienteID] uniqueidentifier NULL,
    [CodigoCliente] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoFormaPgto] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] uniqueidentifier NULL,
    [CodFormaPgto] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoLojas] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] uniqueidentifier NULL,
    [Filial] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoRegras] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] uniqueidentifier NULL,
    [Descricao] varchar(100) NULL,
    [NomeAtributo1] varchar(100) NULL,
    [ValorAtributo1] varchar(100) NULL,
    [QuantidadeAtributo1] int NULL,
    [NomeAtributo2] varchar(100) NULL,
    [ValorAtributo2] varchar(100) NULL,
    [QuantidadeAtributo2] int NULL,
    [NomeAtributo3] varchar(100) NULL,
    [ValorAtributo3] varchar(100) NULL,
    [QuantidadeAtributo3] int NULL,
    [NomeAtributo4] varchar(100) NULL,
    [ValorAtributo4] varchar(100) NULL,
    [QuantidadeAtributo4] int NULL,
    [NomeAtributo5] varchar(100) NULL,
    [ValorAtributo5] varchar(100) NULL,
    [QuantidadeAtributo5] int NULL,
    [TipoRegra] int NULL
);

CREATE TABLE [MovementType] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Indicator] bit NULL,
    [InterstateTaxOperationID] uniqueidentifier NULL,
    [StateTaxOperationID] uniqueidentifier NULL
);

CREATE TABLE [NOTA_FISCAL_CORRECAO] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [SEQUENCIAL_CORRECAO] int NULL,
    [EMISSAO_CORRECAO] datetime NULL,
    [TEXTO_CORRECAO] varchar(1000) NULL,
    [XML_CORRECAO] varchar(max) NULL,
    [PDF_BASE64] varchar(max) NULL
);

CREATE TABLE [NotificacaoNotaFiscal] (
    [CriadaEm] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NotaFiscal.ID] uniqueidentifier NULL,
    [STATUS] int NULL,
    [Terminal.ID] uniqueidentifier NULL,
    [Texto] varchar(100) NULL,
    [Tipo] int NULL,
    [VisualizadaEm] datetime NULL
);

CREATE TABLE [Object] (
    [Active] bit NULL,
    [BusinessPartnerDestinationID] uniqueidentifier NULL,
    [BusinessUnitOriginID] uniqueidentifier NULL,
    [ClassID] uniqueidentifier NULL,
    [Code] varchar(100) NULL,
    [CommissionRate] numeric(14,2) NULL,
    [CreatedByID] uniqueidentifier NULL,
    [CreatedOn] datetime NULL,
    [Date] datetime NULL,
    [DeliveredAmount] numeric(14,2) NULL,
    [DeliveredQtty] numeric(14,2) NULL,
    [Description] varchar(100) NULL,
    [FromStore] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaDevolucao] bit NULL,
    [IndicaTransferencia] bit NULL,
    [invoicecode] varchar(100) NULL,
    [InvoiceeDocKey] varchar(100) NULL,
    [InvoiceSerieModelNumber] varchar(100) NULL,
    [lastfollowupid] uniqueidentifier NULL,
    [ManagerID] uniqueidentifier NULL,
    [ManagerRate] numeric(14,2) NULL,
    [ModifiedByID] uniqueidentifier NULL,
    [ModifiedOn] datetime NULL,
    [MovementTypeCode] varchar(100) NULL,
    [MovementTypeID] uniqueidentifier NULL,
    [Name] varchar(100) NULL,
    [OriginBusinessUnitID] uniqueidentifier NULL,
    [PartnerID] uniqueidentifier NULL,
    [pictureid] uniqueidentifier NULL,
    [PriceFactor] varchar(100) NULL,
    [PriceTableID] uniqueidentifier NULL,
    [processmodelid] uniqueidentifier NULL,
    [Quantity] varchar(100) NULL,
    [rate] numeric(14,2) NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [SaleInvoiceCode] varchar(100) NULL,
    [SKUID] uniqueidentifier NULL,
    [TaxOperationID] uniqueidentifier NULL,
    [Totalamount] numeric(14,2) NULL,
    [TotalCharges] varchar(100) NULL,
    [UnitCost] varchar(100) NULL
);

CREATE TABLE [OperadoraCartao] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [CodigoOperadora] varchar(100) NULL,
    [CodigoRede] varchar(100) NULL,
    [CodigoBandeira] varchar(100) NULL,
    [TipoCartao] int NULL,
    [AceitaParcelamento] bit NULL,
    [CriadoEm] datetime NULL
);

CREATE TABLE [Parameter] (
    [Code] varchar(100) NULL,
    [CreatedByID] uniqueidentifier NULL,
    [CreatedOn] datetime NULL,
    [Description] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ModifiedByID] uniqueidentifier NULL,
    [ModifiedOn] datetime NULL,
    [Name] varchar(100) NULL,
    [NOTA_PROGRAMADOR] varchar(100) NULL,
    [PARAMETRO] varchar(100) NULL,
    [systemtype] varchar(100) NULL,
    [VALOR_ATUAL] varchar(250) NULL,
    [Value] varchar(100) NULL
);

CREATE TABLE [ParametrosMotorDesconto] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Valor] bit NULL,
    [Nome] varchar(100) NULL,
    [CriadoEm] datetime NULL
);

CREATE TABLE [Pay] (
    [AprovadoEm] datetime NULL,
    [CanceladoEm] datetime NULL,
    [CarteiraDigital] varchar(100) NULL,
    [ChaveExterna] varchar(100) NULL,
    [CriadoEm] datetime NULL,
    [Filial.Empresa.ID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [OPERADOR] varchar(100) NULL,
    [PayOrder] varchar(100) NULL,
    [PEDIDO] varchar(100) NULL,
    [PedidoVarejo.ID] uniqueidentifier NULL,
    [STATUS] int NULL,
    [Terminal.ID] uniqueidentifier NULL,
    [VALOR] numeric(14,2) NULL,
    [Vendador.Contato.ID] uniqueidentifier NULL,
    [WALLET] varchar(100) NULL
);

CREATE TABLE [PaymentMethod] (
    [CardBrandID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MaximumInstallments] int NULL,
    [MinimumAmount] numeric(14,2) NULL,
    [PaymentTermID] uniqueidentifier NULL,
    [TermInDays] varchar(100) NULL,
    [TypeCode] varchar(100) NULL
);

CREATE TABLE [PaymentTerm] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [isPreSale] bit NULL,
    [MinimumAllowed] numeric(14,2) NULL
);

CREATE TABLE [PriceTable] (
    [FreightAmount] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PaymentTermID] uniqueidentifier NULL,
    [SellerID] uniqueidentifier NULL,
    [Subtotal] numeric(14,2) NULL,
    [Total] numeric(14,2) NULL,
    [TotalDiscount] varchar(100) NULL,
    [TotalQtty] numeric(14,2) NULL,
    [VolumeQuantity] varchar(100) NULL
);

CREATE TABLE [PrintTag] (
    [CodigoBarra] varchar(100) NULL,
    [codigoProduto] varchar(100) NULL,
    [COR] varchar(100) NULL,
    [CriadoEm] datetime NULL,
    [DescontoProduto] numeric(14,2) NULL,
    [Dimensao] int NULL,
    [GRADE] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NomeProduto] varchar(100) NULL,
    [Preco] numeric(14,2) NULL,
    [Quantidade] int NULL,
    [StatusImpressao] int NULL,
    [Tecido] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [Product] (
    [Code] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PricePositionMap] varchar(100) NULL
);

CREATE TABLE [ProductMedia] (
    [MediaID] uniqueidentifier NULL,
    [ProductID] uniqueidentifier NULL
);

CREATE TABLE [ProductPrice] (
    [discount] numeric(14,2) NULL,
    [griditemid] uniqueidentifier NULL,
    [limitdiscount] varchar(100) NULL,
    [price1] varchar(100) NULL,
    [price2] varchar(100) NULL,
    [price3] varchar(100) NULL,
    [price4] varchar(100) NULL,
    [PriceTableID] uniqueidentifier NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL
);

CREATE TABLE [ProductVariant] (
    [Code] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Name] varchar(100) NULL,
    [ProductID] uniqueidentifier NULL
);

CREATE TABLE [ProductVoucher] (
    [BusinessUnitID] uniqueidentifier NULL,
    [Code] varchar(100) NULL,
    [CreatedOn] datetime NULL,
    [CustomerID] uniqueidentifier NULL,
    [DueDate] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [OriginalAmount] numeric(14,2) NULL,
    [RemainingAmount] numeric(14,2) NULL
);

CREATE TABLE [ProductVoucherOrder] (
    [Printed] varchar(100) NULL,
    [ProductVoucherID] uniqueidentifier NULL,
    [RetailOrderID] uniqueidentifier NULL
);

CREATE TABLE [PRODUTOS] (
    [DESC_PRODUTO] varchar(100) NULL,
    [GRADE] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL
);

CREATE TABLE [PRODUTOS_TAMANHOS] (
    [GRADE] varchar(100) NULL,
    [TAMANHOS_DIGITADOS] int NULL
);

CREATE TABLE [PRODUTO_CORES] (
    [COR] varchar(100) NULL,
    [DESC_COR_PRODUTO] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL
);

CREATE TABLE [PromocaoPedido] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PEDIDO] int NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [Desconto] numeric(14,2) NULL,
    [IdPromocao] uniqueidentifier NULL,
    [DataPedido] datetime NULL,
    [ClienteCPF] varchar(100) NULL
);

CREATE TABLE [PromocaoProduto] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PEDIDO] int NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [Desconto] numeric(14,2) NULL,
    [CODIGO_BARRA] varchar(100) NULL,
    [IdPromocao] uniqueidentifier NULL
);

CREATE TABLE [PurchaseInvoice] (
    [Amount] numeric(14,2) NULL,
    [BusinessPartnerOriginID] uniqueidentifier NULL,
    [BusinessUnitDestinationID] uniqueidentifier NULL,
    [CONSUMERID] uniqueidentifier NULL,
    [Date] datetime NULL,
    [DiscountRate] numeric(14,2) NULL,
    [FreightAmount] numeric(14,2) NULL,
    [FREIGHTTYPECODE] varchar(100) NULL,
    [GridOfProductItemID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaDevolucao] bit NULL,
    [IndicaTransferencia] bit NULL,
    [invoicecode] varchar(100) NULL,
    [InvoiceeDocKey] varchar(100) NULL,
    [InvoiceID] uniqueidentifier NULL,
    [InvoiceSerieCode] varchar(100) NULL,
    [InvoiceSerieModelNumber] varchar(100) NULL,
    [MovementTypeID] uniqueidentifier NULL,
    [NetPrice1] varchar(100) NULL,
    [NetPrice2] varchar(100) NULL,
    [NetPrice3] varchar(100) NULL,
    [NetPrice4] varchar(100) NULL,
    [Notes] varchar(100) NULL,
    [PRESENCE] varchar(100) NULL,
    [PriceTableID] uniqueidentifier NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [PurchaseInvoiceID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [SaleInvoiceCode] varchar(100) NULL,
    [Sequence] varchar(100) NULL,
    [SHIPPERID] uniqueidentifier NULL,
    [StatusMovimentacao] varchar(100) NULL,
    [StockIOID] uniqueidentifier NULL,
    [StoreCode] varchar(100) NULL,
    [Subtotal] numeric(14,2) NULL,
    [TaxOperationID] uniqueidentifier NULL,
    [Total] numeric(14,2) NULL,
    [TotalCharges] varchar(100) NULL,
    [TotalDiscount] varchar(100) NULL,
    [TotalQtty] numeric(14,2) NULL,
    [UnitDiscount1] varchar(100) NULL,
    [UnitDiscount2] varchar(100) NULL,
    [UnitDiscount3] varchar(100) NULL,
    [UnitDiscount4] varchar(100) NULL,
    [UnitPrice] numeric(14,2) NULL,
    [UnitPrice1] varchar(100) NULL,
    [UnitPrice2] varchar(100) NULL,
    [UnitPrice3] varchar(100) NULL,
    [UnitPrice4] varchar(100) NULL,
    [VOLUMEBRAND] varchar(100) NULL,
    [VOLUMEKIND] varchar(100) NULL,
    [VolumeQuantity] varchar(100) NULL
);

CREATE TABLE [PurchaseInvoiceItem] (
    [Amount] numeric(14,2) NULL,
    [DeliveredAmount] numeric(14,2) NULL,
    [DeliveredQtty] numeric(14,2) NULL,
    [DiscountRate] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NetPrice1] varchar(100) NULL,
    [NetPrice2] varchar(100) NULL,
    [NetPrice3] varchar(100) NULL,
    [NetPrice4] varchar(100) NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [PurchaseInvoiceID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [Sequence] varchar(100) NULL,
    [UnitDiscount1] varchar(100) NULL,
    [UnitDiscount2] varchar(100) NULL,
    [UnitDiscount3] varchar(100) NULL,
    [UnitDiscount4] varchar(100) NULL,
    [UnitPrice1] varchar(100) NULL,
    [UnitPrice2] varchar(100) NULL,
    [UnitPrice3] varchar(100) NULL,
    [UnitPrice4] varchar(100) NULL
);

CREATE TABLE [PurchaseInvoiceReference] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceKey] varchar(100) NULL,
    [PurchaseInvoiceID] uniqueidentifier NULL,
    [SaleInvoiceID] uniqueidentifier NULL
);

CREATE TABLE [PurchaseInvoiceSKU] (
    [CreatedOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ModifiedOn] datetime NULL,
    [PurchaseInvoiceItemID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [SKUID] uniqueidentifier NULL
);

CREATE TABLE [PurchaseOrder] (
    [BusinessPartnerOriginID] uniqueidentifier NULL,
    [BusinessUnitDestinationID] uniqueidentifier NULL,
    [Date] datetime NULL,
    [DeliveredAmount] numeric(14,2) NULL,
    [DeliveredQtty] numeric(14,2) NULL,
    [DeliveredQuantity] varchar(100) NULL,
    [DeliveringAmount] numeric(14,2) NULL,
    [DeliveringQtty] numeric(14,2) NULL,
    [DiscountRate] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Notes] varchar(100) NULL,
    [StoreCode] varchar(100) NULL,
    [Total] numeric(14,2) NULL,
    [TotalQtty] numeric(14,2) NULL
);

CREATE TABLE [PurchaseOrderItem] (
    [Amount] numeric(14,2) NULL,
    [DeliveredAmount] numeric(14,2) NULL,
    [DeliveredQtty] numeric(14,2) NULL,
    [DeliveringQtty] numeric(14,2) NULL,
    [DeliveryDate] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [PurchaseOrderID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [Sequence] varchar(100) NULL,
    [UnitCost] varchar(100) NULL
);

CREATE TABLE [PurchaseOrdersku] (
    [DeliveredQtty] numeric(14,2) NULL,
    [DeliveringQtty] numeric(14,2) NULL,
    [PurchaseOrderitemid] uniqueidentifier NULL,
    [Qtty] int NULL,
    [SKUID] uniqueidentifier NULL
);

CREATE TABLE [RememberPasswordControl] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [SellerID] uniqueidentifier NULL,
    [SentOn] datetime NULL,
    [STATUS] int NULL,
    [userid] uniqueidentifier NULL
);

CREATE TABLE [RetailOrder] (
    [AddedOnRate] numeric(14,2) NULL,
    [BillToID] uniqueidentifier NULL,
    [BusinessUnitID] uniqueidentifier NULL,
    [CancelledQtty] numeric(14,2) NULL,
    [CardMessage] varchar(100) NULL,
    [CashRegisterID] uniqueidentifier NULL,
    [ChangeAmount] numeric(14,2) NULL,
    [ChangeQtty] numeric(14,2) NULL,
    [CommissionRate] numeric(14,2) NULL,
    [CPF] varchar(100) NULL,
    [CustomerID] uniqueidentifier NULL,
    [DateOfIssue] varchar(100) NULL,
    [DestinationBusinessUnitID] uniqueidentifier NULL,
    [Discharged] varchar(100) NULL,
    [DiscountRate] numeric(14,2) NULL,
    [EMISSAO] datetime NULL,
    [FinishedOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ImpressoOMNI] bit NULL,
    [IsAutoNumber] bit NULL,
    [ManagerID] uniqueidentifier NULL,
    [OperatorID] uniqueidentifier NULL,
    [PaidAmount] numeric(14,2) NULL,
    [PaymentTermDiscount] varchar(100) NULL,
    [PaymentTermID] uniqueidentifier NULL,
    [PedidoOMNI] varchar(100) NULL,
    [Period] varchar(100) NULL,
    [PinCode] varchar(100) NULL,
    [PinCodeImpresso] varchar(100) NULL,
    [PriceTableID] uniqueidentifier NULL,
    [RetailTicketID] uniqueidentifier NULL,
    [salepresetID] uniqueidentifier NULL,
    [SellerID] uniqueidentifier NULL,
    [shipToID] uniqueidentifier NULL,
    [StartedOn] datetime NULL,
    [StatusCode] varchar(100) NULL,
    [Subtotal] numeric(14,2) NULL,
    [Total] numeric(14,2) NULL,
    [TotalAddedOn] datetime NULL,
    [TotalDiscount] varchar(100) NULL,
    [totalfreight] varchar(100) NULL,
    [TotalQtty] numeric(14,2) NULL,
    [trackingcode] varchar(100) NULL,
    [TypeCode] varchar(100) NULL,
    [ValorTotal] numeric(14,2) NULL
);

CREATE TABLE [RetailOrderItem] (
    [AdditionRate] numeric(14,2) NULL,
    [Amount] numeric(14,2) NULL,
    [BarCode] varchar(100) NULL,
    [CommissionRate] numeric(14,2) NULL,
    [DiscountRate] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IsCancelled] bit NULL,
    [IsChanged] bit NULL,
    [NetPrice] numeric(14,2) NULL,
    [Qtty] int NULL,
    [RetailOrderID] uniqueidentifier NULL,
    [SellerID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL,
    [SKUID] uniqueidentifier NULL,
    [UnitAddition] varchar(100) NULL,
    [UnitCost] varchar(100) NULL,
    [UnitDiscount] varchar(100) NULL,
    [UnitPrice] numeric(14,2) NULL
);

CREATE TABLE [RetailOrderPayment] (
    [AgencyCode] varchar(100) NULL,
    [Amount] numeric(14,2) NULL,
    [AuthorizationNumber] varchar(100) NULL,
    [BankAccountCode] varchar(100) NULL,
    [BankCode] varchar(100) NULL,
    [CardBrandID] uniqueidentifier NULL,
    [DueDate] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Installment] varchar(100) NULL,
    [Number] varchar(100) NULL,
    [PayID] varchar(100) NULL,
    [RetailOrderID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL,
    [TEFID] uniqueidentifier NULL,
    [TypeCode] varchar(100) NULL
);

CREATE TABLE [RetailTicket] (
    [BusinessUnitID] uniqueidentifier NULL,
    [CancelledQtty] numeric(14,2) NULL,
    [CustomerID] uniqueidentifier NULL,
    [DateOfIssue] datetime NULL,
    [FinishedOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceID] uniqueidentifier NULL,
    [SellerID] uniqueidentifier NULL,
    [StartedOn] datetime NULL,
    [StatusCode] varchar(100) NULL,
    [StockIOID] uniqueidentifier NULL,
    [StockIOTrocaID] uniqueidentifier NULL,
    [TotalQtty] numeric(14,2) NULL,
    [CashRegisterID] uniqueidentifier NULL,
    [Period] varchar(8) NULL,
    [OperatorID] uniqueidentifier NULL,
    [RetailOrderID] uniqueidentifier NULL,
    [PaymentTermID] uniqueidentifier NULL,
    [PriceTableID] uniqueidentifier NULL,
    [SalePresetID] uniqueidentifier NULL,
    [ReferencedInvoiceID] uniqueidentifier NULL,
    [Subtotal] numeric(14,2) NULL,
    [TotalAmount] numeric(14,2) NULL,
    [DiscountAmount] numeric(14,2) NULL,
    [IncreaseAmount] numeric(14,2) NULL,
    [PaymentTermDiscountAmount] numeric(14,2) NULL,
    [ChangeAmount] numeric(14,2) NULL,
    [DiscountRate] numeric(14,6) NULL,
    [ChangeQtty] numeric(14,2) NULL,
    [DiscountSlips] varchar(250) NULL
);

CREATE TABLE [RetailTicketItem] (
    [Amount] numeric(14,2) NULL,
    [ChangedInvoiceID] uniqueidentifier NULL,
    [changedkeyreferenced] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IsCancelled] bit NULL,
    [IsChanged] bit NULL,
    [ItemID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [RetailTicketID] uniqueidentifier NULL,
    [SellerID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL,
    [SKUID] uniqueidentifier NULL,
    [UnitPrice] numeric(14,2) NULL
);

CREATE TABLE [RetailTicketPayment] (
    [Amount] numeric(14,2) NULL,
    [RetailTicketID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL
);

CREATE TABLE [SaleInvoice] (
    [Amount] numeric(14,2) NULL,
    [BusinessPartnerDestinationID] uniqueidentifier NULL,
    [BusinessUnitOriginID] uniqueidentifier NULL,
    [CommissionRate] numeric(14,2) NULL,
    [CONSUMERID] uniqueidentifier NULL,
    [Date] datetime NULL,
    [DiscountRate] numeric(14,2) NULL,
    [FreightAmount] numeric(14,2) NULL,
    [FREIGHTTYPECODE] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaDevolucao] bit NULL,
    [IndicaTransferencia] bit NULL,
    [invoicecode] varchar(100) NULL,
    [InvoiceeDocKey] varchar(100) NULL,
    [InvoiceID] uniqueidentifier NULL,
    [InvoiceKey] varchar(100) NULL,
    [InvoiceSerieCode] varchar(100) NULL,
    [InvoiceSerieModelNumber] varchar(100) NULL,
    [ManagerID] uniqueidentifier NULL,
    [ManagerRate] numeric(14,2) NULL,
    [MovementTypeID] uniqueidentifier NULL,
    [NetPrice1] varchar(100) NULL,
    [NetPrice2] varchar(100) NULL,
    [NetPrice3] varchar(100) NULL,
    [NetPrice4] varchar(100) NULL,
    [PaymentTermID] uniqueidentifier NULL,
    [PRESENCE] varchar(100) NULL,
    [PriceTableID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [SaleInvoiceID] uniqueidentifier NULL,
    [SellerID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL,
    [SHIPPERID] uniqueidentifier NULL,
    [StatusMovimentacao] varchar(100) NULL,
    [StockIOID] uniqueidentifier NULL,
    [Subtotal] numeric(14,2) NULL,
    [TaxOperationID] uniqueidentifier NULL,
    [Total] numeric(14,2) NULL,
    [TotalCharges] varchar(100) NULL,
    [TotalDiscount] varchar(100) NULL,
    [TotalQtty] numeric(14,2) NULL,
    [UnitDiscount1] varchar(100) NULL,
    [UnitDiscount2] varchar(100) NULL,
    [UnitDiscount3] varchar(100) NULL,
    [UnitDiscount4] varchar(100) NULL,
    [UnitPrice1] varchar(100) NULL,
    [UnitPrice2] varchar(100) NULL,
    [UnitPrice3] varchar(100) NULL,
    [UnitPrice4] varchar(100) NULL,
    [VOLUMEBRAND] varchar(100) NULL,
    [VOLUMEKIND] varchar(100) NULL,
    [VolumeQuantity] varchar(100) NULL
);

CREATE TABLE [SaleInvoiceItem] (
    [Amount] numeric(14,2) NULL,
    [DiscountRate] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NetPrice1] varchar(100) NULL,
    [NetPrice2] varchar(100) NULL,
    [NetPrice3] varchar(100) NULL,
    [NetPrice4] varchar(100) NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [SaleInvoiceID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL,
    [UnitDiscount1] varchar(100) NULL,
    [UnitDiscount2] varchar(100) NULL,
    [UnitDiscount3] varchar(100) NULL,
    [UnitDiscount4] varchar(100) NULL,
    [UnitPrice1] varchar(100) NULL,
    [UnitPrice2] varchar(100) NULL,
    [UnitPrice3] varchar(100) NULL,
    [UnitPrice4] varchar(100) NULL
);

CREATE TABLE [SaleInvoiceItemOrigin] (
    [Amount] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceID] uniqueidentifier NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [PurchaseInvoiceID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [Sequence] varchar(100) NULL,
    [UnitCost] varchar(100) NULL,
    [UnitPrice] numeric(14,2) NULL
);

CREATE TABLE [SaleInvoiceReference] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceKey] varchar(100) NULL,
    [SaleInvoiceID] uniqueidentifier NULL
);

CREATE TABLE [SaleInvoiceSKU] (
    [CreatedOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ModifiedOn] datetime NULL,
    [Qtty] int NULL,
    [SaleInvoiceItemID] uniqueidentifier NULL,
    [SKUID] uniqueidentifier NULL
);

CREATE TABLE [SaleInvoiceSKUOrigin] (
    [CreatedOn] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ModifiedOn] datetime NULL,
    [Qtty] int NULL,
    [SaleInvoiceItemOriginID] uniqueidentifier NULL,
    [SKUID] uniqueidentifier NULL
);

CREATE TABLE [salepreset] (
    [canchangediscount] bit NULL,
    [canchangeprice] bit NULL,
    [canchangepricetable] bit NULL,
    [canregistercustomer] bit NULL,
    [DiscountRate] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [itemlimitdiscount] numeric(14,2) NULL,
    [limitdiscount] numeric(14,2) NULL,
    [manageritemlimitdiscount] numeric(14,2) NULL,
    [managerlimitdiscount] numeric(14,2) NULL,
    [PriceTableID] uniqueidentifier NULL
);

CREATE TABLE [Seller] (
    [Active] bit NULL,
    [AllowsConfiguration] bit NULL,
    [Amount] numeric(14,2) NULL,
    [BarCode] varchar(100) NULL,
    [BusinessUnitID] uniqueidentifier NULL,
    [CancelledQtty] numeric(14,2) NULL,
    [CardMessage] varchar(100) NULL,
    [CashRegisterID] uniqueidentifier NULL,
    [ChangeAmount] numeric(14,2) NULL,
    [ChangeQtty] numeric(14,2) NULL,
    [CustomerID] uniqueidentifier NULL,
    [DateOfIssue] varchar(100) NULL,
    [Discharged] varchar(100) NULL,
    [DiscountRate] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IsAutoNumber] bit NULL,
    [IsCancelled] bit NULL,
    [ManagerID] uniqueidentifier NULL,
    [NetPrice] numeric(14,2) NULL,
    [PaidAmount] numeric(14,2) NULL,
    [Password] varchar(100) NULL,
    [Qtty] int NULL,
    [RetailOrderID] uniqueidentifier NULL,
    [SellerID] uniqueidentifier NULL,
    [Sequence] varchar(100) NULL,
    [StatusCode] varchar(100) NULL,
    [TypeCode] varchar(100) NULL,
    [UnitDiscount] varchar(100) NULL,
    [UnitPrice] numeric(14,2) NULL,
    [IsCashier] bit NULL
);

CREATE TABLE [SequenciaNotaFiscal] (
    [Ativa] bit NULL,
    [Filial.Empresa.ID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [SerieNF.ID] uniqueidentifier NULL,
    [Ultima] int NULL
);

CREATE TABLE [SKU] (
    [GridOfProductItemID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceID] uniqueidentifier NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [PurchaseInvoiceID] uniqueidentifier NULL,
    [PurchaseInvoiceItemID] uniqueidentifier NULL,
    [QTDE_ENTREGAR] int NULL,
    [QTDE_ENTREGUE] int NULL,
    [SaleInvoiceID] uniqueidentifier NULL,
    [SaleInvoiceItemID] uniqueidentifier NULL,
    [SaleInvoiceItemOriginID] uniqueidentifier NULL,
    [TransitStoreID] uniqueidentifier NULL
);

CREATE TABLE [StockIO] (
    [BusinessUnitID] uniqueidentifier NULL,
    [Date] datetime NULL,
    [GridOfProductItemID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceID] uniqueidentifier NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [StatusCode] varchar(100) NULL,
    [StockIOID] uniqueidentifier NULL,
    [Total] numeric(14,2) NULL,
    [TotalQtty] numeric(14,2) NULL
);

CREATE TABLE [StockIOItem] (
    [Amount] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Price] numeric(14,2) NULL,
    [PurchaseInvoiceItemID] uniqueidentifier NULL,
    [Qtty] int NULL,
    [Quantity] varchar(100) NULL,
    [SKUID] uniqueidentifier NULL,
    [StockIOID] uniqueidentifier NULL,
    [Total] numeric(14,2) NULL,
    [TransitStoreID] uniqueidentifier NULL
);

CREATE TABLE [StockIOSKU] (
    [Qtty] int NULL,
    [StockIOItemID] uniqueidentifier NULL
);

CREATE TABLE [SuggestionTransfer] (
    [Date] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Limit] varchar(100) NULL,
    [Notes] varchar(100) NULL
);

CREATE TABLE [SuggestionTransferItem] (
    [BusinessUnitID] uniqueidentifier NULL,
    [DestinationBusinessUnitID] uniqueidentifier NULL,
    [FromStore] varchar(100) NULL,
    [GridOfProductItemID] uniqueidentifier NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [Quantity] varchar(100) NULL,
    [SKUID] uniqueidentifier NULL,
    [StockIOID] uniqueidentifier NULL,
    [SuggestionTransferID] uniqueidentifier NULL
);

CREATE TABLE [SuggestionTransferSKU] (
    [Qtty] int NULL,
    [SKUID] uniqueidentifier NULL,
    [suggestiontransferitemID] uniqueidentifier NULL
);

CREATE TABLE [TaxOperation] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [TaxOperationTypeID] uniqueidentifier NULL
);

CREATE TABLE [taxoperationtype] (
    [Active] bit NULL,
    [Code] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IOTypeCode] varchar(100) NULL,
    [Name] varchar(100) NULL,
    [selfreferencecode] varchar(100) NULL
);

CREATE TABLE [TEFCancel] (
    [CustomerSlipCancel] varchar(max) NULL,
    [FinishOn] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NSUCancel] varchar(100) NULL,
    [Processed] bit NULL,
    [RELATEDTEFID] uniqueidentifier NULL,
    [Result] varchar(100) NULL,
    [StartOn] datetime NULL,
    [StoreSlipCancel] varchar(100) NULL
);

CREATE TABLE [TEFQueue] (
    [Amount] numeric(14,2) NULL,
    [Answer] varchar(100) NULL,
    [AuthorizationCode] varchar(100) NULL,
    [BusinessUnitID] uniqueidentifier NULL,
    [CardBrandID] uniqueidentifier NULL,
    [CashRegisterID] uniqueidentifier NULL,
    [CustomerSlip] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Installment] varchar(100) NULL,
    [InstitutionCode] varchar(100) NULL,
    [InstitutionName] varchar(100) NULL,
    [NSUAuthorizer] varchar(100) NULL,
    [NSUSITEF] varchar(100) NULL,
    [OperatorUserID] uniqueidentifier NULL,
    [Printed] bit NULL,
    [Processed] bit NULL,
    [Result] varchar(100) NULL,
    [RetailOrderID] uniqueidentifier NULL,
    [StartOn] datetime NULL,
    [StoreSlip] varchar(100) NULL,
    [TransactionOn] varchar(100) NULL,
    [TypeCode] varchar(100) NULL
);

CREATE TABLE [TEF_QUEUE] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PROCESSADO] bit NULL
);

CREATE TABLE [TerminalAplicativoImpressao] (
    [Aplicativo] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Impressora] varchar(100) NULL,
    [NomeImpressora] varchar(100) NULL,
    [Terminal.ID] uniqueidentifier NULL
);

CREATE TABLE [TIPOS_PGTO] (
    [CREDITO] bit NULL,
    [DESC_TIPO_PGTO] varchar(100) NULL,
    [DEVOLUCAO] int NULL,
    [INATIVO] bit NULL,
    [TIPO_A_VISTA] bit NULL,
    [TIPO_PGTO] varchar(100) NULL
);

CREATE TABLE [TradeInPrintingQueue] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [JustPrintOrder] varchar(100) NULL,
    [PrintedOn] datetime NULL,
    [PrintType] varchar(100) NULL,
    [RetailOrderID] uniqueidentifier NULL,
    [SentOn] datetime NULL
);

CREATE TABLE [TransitStore] (
    [BusinessUnitID] uniqueidentifier NULL,
    [Date] datetime NULL,
    [FromStore] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [InvoiceID] uniqueidentifier NULL,
    [MovementTypeCode] varchar(100) NULL,
    [Notes] varchar(100) NULL,
    [OriginBusinessUnitID] uniqueidentifier NULL,
    [PartnerID] uniqueidentifier NULL,
    [Price] numeric(14,2) NULL,
    [PriceFactor] varchar(100) NULL,
    [PriceTableID] uniqueidentifier NULL,
    [SaleInvoiceCode] varchar(100) NULL,
    [StatusMovimentacao] varchar(100) NULL,
    [StockIOID] uniqueidentifier NULL,
    [Totalamount] numeric(14,2) NULL,
    [TotalQtty] numeric(14,2) NULL
);

CREATE TABLE [TransitStoreItem] (
    [Amount] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Price] numeric(14,2) NULL,
    [ProductID] uniqueidentifier NULL,
    [ProductVariantID] uniqueidentifier NULL,
    [PurchaseInvoiceItemID] uniqueidentifier NULL,
    [Quantity] varchar(100) NULL,
    [SKUID] uniqueidentifier NULL,
    [TransitStoreID] uniqueidentifier NULL
);

CREATE TABLE [transitstoresku] (
    [qtty] int NULL,
    [skuid] uniqueidentifier NULL,
    [transitstoreitemid] uniqueidentifier NULL
);

CREATE TABLE [user] (
    [EMAIL] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

-- ---- Views: the C* objects the layer reads, over the tables it writes ------------------------------
-- Every record is an [Object] (ID, Code, Name); a store is a BusinessUnit whose BusinessPartner (the
-- company) has the same ID; contacts (Contact), clients (Customer) and sellers (Seller, [user]) share the
-- ID of their Object; a terminal is a CashRegister of a store; a ticket is a RetailTicket.

GO
CREATE VIEW [CFilial] AS
SELECT bu.[ID] AS [ID], o.[Code] AS [CodigoLoja], o.[Name] AS [Nome], cast(1 as bit) AS [indicaloja],
    bu.[ID] AS [Empresa.ID], o.[Code] AS [Empresa.Codigo], o.[Name] AS [Empresa.Nome], bp.[FullName] AS [Empresa.RazaoSocial],
    bp.[FederalIdentity] AS [Empresa.CNPJ], bp.[RegionalIdentity] AS [Empresa.InscricaoEstadual], mo.[Name] AS [Empresa.Matriz.Nome],
    ad.[Line1] AS [Empresa.EnderecoEntrega.Linha1], ad.[LINE2] AS [Empresa.EnderecoEntrega.Linha2], ad.[LINE3] AS [Empresa.EnderecoEntrega.Linha3],
    ad.[PostalCode] AS [Empresa.EnderecoEntrega.CEP], ad.[CityFederalCode] AS [Empresa.EnderecoEntrega.Cidade.CodigoIBGE],
    ad.[StateFederalCode] AS [Empresa.EnderecoEntrega.Estado.CodigoIBGE], ad.[State] AS [Empresa.EnderecoEntrega.Estado.Sigla],
    ad.[Region] AS [Empresa.EnderecoCobranca.Bairro], ad.[City] AS [Empresa.EnderecoCobranca.Cidade.Nome],
    ad.[CONTACTNAME] AS [Empresa.Telefones.Telefone.DDD], ad.[TELEPHONE] AS [Empresa.Telefones.Telefone.Numero]
FROM [BusinessUnit] bu
    JOIN [Object] o ON o.[ID] = bu.[ID]
    LEFT JOIN [BusinessPartner] bp ON bp.[ID] = bu.[ID]
    LEFT JOIN [Object] mo ON mo.[ID] = bp.[BackofficeID]
    LEFT JOIN [Address] ad ON ad.[ID] = bp.[shipToID];

GO
CREATE VIEW [CEmpresa] AS
SELECT bp.[ID], o.[Code] AS [Codigo], o.[Name] AS [Nome], bp.[FullName] AS [RazaoSocial], bp.[FederalIdentity] AS [CNPJ]
FROM [BusinessPartner] bp
    JOIN [Object] o ON o.[ID] = bp.[ID];

GO
CREATE VIEW [CSerieNF] AS
SELECT s.[ID], o.[Code] AS [Codigo], o.[Name] AS [Nome]
FROM [invoiceserie] s
    JOIN [Object] o ON o.[ID] = s.[ID];

GO
CREATE VIEW [CNotaFiscal] AS
SELECT a.[ID], o.[Code] AS [Codigo], a.[MovementDate] AS [DataMovimentacao], convert(datetime, a.[DateOfIssue]) AS [Emissao],
    a.[InvoiceSerieID] AS [Serie.ID], a.[InvoiceSerieCode] AS [Serie.Codigo], so.[Name] AS [Serie.Nome], s.[kindserieid] AS [Serie.Especie.ID],
    ko.[Code] AS [Serie.Especie.Codigo], ko.[Name] AS [Serie.Especie.Nome], k.[ModelNumber] AS [Serie.Especie.NumeroModeloFiscal],
    coalesce(a.[ModelNumber], k.[ModelNumber]) AS [NumeroModeloFiscal],
    a.[BusinessPartnerOriginID] AS [Emitente.ID], eo.[Code] AS [Emitente.Codigo], eo.[Name] AS [Emitente.Nome], eo.[Code] AS [Emitente.Filial.CodigoLoja],
    ep.[FullName] AS [Emitente.RazaoSocial], ep.[FederalIdentity] AS [Emitente.CNPJ], ep.[RegionalIdentity] AS [Emitente.InscricaoEstadual],
    ea.[Line1] AS [Emitente.EnderecoCobranca.Linha1], ea.[LINE2] AS [Emitente.EnderecoCobranca.Linha2], ea.[LINE3] AS [Emitente.EnderecoCobranca.Linha3],
    ea.[Region] AS [Emitente.EnderecoCobranca.Bairro], ea.[PostalCode] AS [Emitente.EnderecoCobranca.CEP],
    ea.[CityFederalCode] AS [Emitente.EnderecoCobranca.Cidade.CodigoIBGE], ea.[City] AS [Emitente.EnderecoCobranca.Cidade.Nome],
    ea.[StateFederalCode] AS [Emitente.EnderecoCobranca.Estado.CodigoIBGE], ea.[State] AS [Emitente.EnderecoCobranca.Estado.Sigla],
    a.[CustomerID] AS [Consumidor.ID], co.[Code] AS [Consumidor.Codigo], co.[Name] AS [Consumidor.Nome], coalesce(cc.[FullName], co.[Name]) AS [Consumidor.NomeCompleto],
    cc.[FederalIdentity] AS [Consumidor.CPF], cc.[DocumentIdentity] AS [Consumidor.RG], cc.[EMAIL] AS [Consumidor.Email],
    cast(case when cc.[ISCOMPANY] = 1 then 0 else 1 end as bit) AS [Consumidor.PessoaFisica],
    ca.[Line1] AS [Consumidor.EnderecoCobranca.Linha1], ca.[LINE2] AS [Consumidor.EnderecoCobranca.Linha2], ca.[LINE3] AS [Consumidor.EnderecoCobranca.Linha3],
    ca.[Region] AS [Consumidor.EnderecoCobranca.Bairro], ca.[PostalCode] AS [Consumidor.EnderecoCobranca.CEP],
    ca.[CityFederalCode] AS [Consumidor.EnderecoCobranca.Cidade.CodigoIBGE], ca.[City] AS [Consumidor.EnderecoCobranca.Cidade.Nome],
    ca.[StateFederalCode] AS [Consumidor.EnderecoCobranca.Estado.CodigoIBGE], ca.[State] AS [Consumidor.EnderecoCobranca.Estado.Sigla],
    cc.[FederalIdentity] AS [CPF],
    a.[BusinessPartnerDestinationID] AS [Destinatario.ID], dd.[Code] AS [Destinatario.Codigo], dd.[Name] AS [Destinatario.Nome],
    dp.[FederalIdentity] AS [Destinatario.CNPJ], dp.[RegionalIdentity] AS [Destinatario.InscricaoEstadual], dp.[FullName] AS [Destinatario.RazaoSocial],
    da.[Line1] AS [Destinatario.EnderecoCobranca.Linha1], da.[LINE2] AS [Destinatario.EnderecoCobranca.Linha2], da.[LINE3] AS [Destinatario.EnderecoCobranca.Linha3],
    da.[Region] AS [Destinatario.EnderecoCobranca.Bairro], da.[PostalCode] AS [Destinatario.EnderecoCobranca.CEP],
    da.[CityFederalCode] AS [Destinatario.EnderecoCobranca.Cidade.CodigoIBGE], da.[City] AS [Destinatario.EnderecoCobranca.Cidade.Nome],
    da.[StateFederalCode] AS [Destinatario.EnderecoCobranca.Estado.CodigoIBGE], da.[State] AS [Destinatario.EnderecoCobranca.Estado.Sigla],
    a.[TaxOperationID] AS [NaturezaOperacao.ID], n.[Codigo] AS [NaturezaOperacao.Codigo], o.[Name] AS [NaturezaOperacao.Nome],
    case when a.[IOTypeCode] = 'E' then 0 else 1 end AS [TipoMovimentacao],
    a.[eDocKey] AS [Sefaz.Chave], a.[eDocStatusCode] AS [Sefaz.Status], a.[eDocIssuanceTypeCode] AS [Sefaz.TipoEmissao], a.[eDocQRCode] AS [Sefaz.QRCode],
    a.[eDocAuthorizationTicket] AS [Sefaz.ProtocoloAutorizacao], a.[eDocAuthorizationDate] AS [Sefaz.DataAutorizacao],
    a.[eDocCancellationTicket] AS [Sefaz.Cancelamento.Protocolo], (select max(q.[Justification]) from [InvoiceCancellationQueue] q where q.[InvoiceID] = a.[ID]) AS [Sefaz.Cancelamento.Motivo], a.[eDocCancellationDate] AS [DataCancelamento],
    cast(null as varchar(100)) AS [sefaz.finalidade],
    a.[Sefaz.Inutilizacao.Data], a.[Sefaz.Inutilizacao.Motivo],
    a.[SATEquipmentNumber] AS [SAT.NumeroEquipamento], a.[SAT.QuantidadeFalhas],
    a.[IsCancelled] AS [IndicaCancelada], a.[IsConsumer] AS [IndicaConsumidor], a.[IsPrinted] AS [IndicaImpressa], a.[IsBuyerPresent] AS [IndicaPresencaComprador],
    cast(0 as bit) AS [IndicaConsumivel], a.[Notes] AS [Notas], a.[OriginCode] AS [Origem],
    convert(int, a.[VolumeQuantity]) AS [Volume.Quantidade], cast(null as varchar(100)) AS [Volume.Marca], cast(null as varchar(100)) AS [Volume.Tipo],
    a.[GrossWeight] AS [Peso.Bruto], cast(null as numeric(14,3)) AS [Peso.Liquido], a.[FreightTypeCode] AS [TipoFrete],
    cast(null as varchar(100)) AS [Transportadora.Empresa.Codigo], a.[Carrier] AS [Transportadora.Empresa.Nome], cast(null as varchar(100)) AS [Transportadora.Empresa.CNPJ],
    cast(null as varchar(100)) AS [Transportadora.Empresa.IE], cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.CEP],
    cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Linha1], cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Linha2],
    cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Linha3], cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Bairro],
    cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Cidade.Nome], cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Cidade.CodigoIBGE],
    cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Estado.Sigla], cast(null as varchar(100)) AS [Transportadora.EnderecoCobranca.Estado.CodigoIBGE],
    convert(numeric(14,3), a.[Quantity]) AS [Quantidade], a.[ItensAmount] AS [ValorItens], a.[DiscountAmount] AS [ValorDesconto], a.[ChargeAmount] AS [ValorEncargo],
    a.[FreightAmount] AS [ValorFrete], a.[InsuranceAmount] AS [ValorSeguro], a.[Amount] AS [ValorTotal]
FROM [Invoice] a
    JOIN [Object] o ON o.[ID] = a.[ID]
    LEFT JOIN [Object] so ON so.[ID] = a.[InvoiceSerieID]
    LEFT JOIN [invoiceserie] s ON s.[ID] = a.[InvoiceSerieID]
    LEFT JOIN [Object] ko ON ko.[ID] = s.[kindserieid]
    LEFT JOIN [KindSerie] k ON k.[ID] = s.[kindserieid]
    LEFT JOIN [Object] eo ON eo.[ID] = a.[BusinessPartnerOriginID]
    LEFT JOIN [BusinessPartner] ep ON ep.[ID] = a.[BusinessPartnerOriginID]
    LEFT JOIN [Address] ea ON ea.[ID] = ep.[shipToID]
    LEFT JOIN [Object] co ON co.[ID] = a.[CustomerID]
    LEFT JOIN [Contact] cc ON cc.[ID] = a.[CustomerID]
    LEFT JOIN [Address] ca ON ca.[ID] = cc.[BillToID]
    LEFT JOIN [Object] dd ON dd.[ID] = a.[BusinessPartnerDestinationID]
    LEFT JOIN [BusinessPartner] dp ON dp.[ID] = a.[BusinessPartnerDestinationID]
    LEFT JOIN [Address] da ON da.[ID] = dp.[shipToID]
    LEFT JOIN [CNaturezaOperacao] n ON n.[ID] = a.[TaxOperationID];

GO
CREATE VIEW [CItemNotaFiscal] AS
SELECT i.[ID], i.[InvoiceID] AS [NotaFiscal.ID], no.[Code] AS [NotaFiscal.Codigo], a.[InvoiceSerieCode] AS [NotaFiscal.Serie.Codigo],
    eo.[Code] AS [NotaFiscal.Emitente.Filial.CodigoLoja], i.[Sequence] AS [Sequencia], convert(int, g.[Code]) AS [Posicao.Codigo],
    coalesce(po.[Code], p.[Code]) AS [Codigo], coalesce(cp.[Nome], po.[Name]) AS [Nome], coalesce(po.[Code], p.[Code]) AS [Referencia],
    v.[Code] AS [Variante.Codigo], convert(varchar(10), n.[Codigo]) AS [CFOP], cp.[Unidade.Nome],
    cast(null as uniqueidentifier) AS [ComposicaoImposto.ID], cast(null as varchar(100)) AS [ComposicaoImposto.Codigo],
    cp.[Fisco.NCM.Codigo], cast(null as varchar(100)) AS [Fisco.SubstituicaoTributaria.Codigo], cast(null as varchar(100)) AS [Fisco.SituacaoTributaria.Codigo],
    cast(null as varchar(100)) AS [SituacaoTributariaIBSCBS], cast(null as varchar(100)) AS [ClassificacaoTributariaIBSCBS],
    (select max(r.[InvoiceKey]) from [InvoiceReference] r where r.[InvoiceID] = i.[InvoiceID]) AS [SEFAZ.ChaveNotaReferenciada],
    i.[Quantity] AS [Quantidade], i.[UnitPrice] AS [PrecoLiquido], cast(0 as numeric(14,2)) AS [DescontoUnitario], i.[Amount] AS [ValorTotal]
FROM [InvoiceItem] i
    JOIN [Invoice] a ON a.[ID] = i.[InvoiceID]
    JOIN [Object] no ON no.[ID] = a.[ID]
    LEFT JOIN [Object] eo ON eo.[ID] = a.[BusinessPartnerOriginID]
    LEFT JOIN [CNaturezaOperacao] n ON n.[ID] = a.[TaxOperationID]
    LEFT JOIN [SKU] s ON s.[ID] = i.[SKUID]
    LEFT JOIN [Product] p ON p.[ID] = s.[ProductID]
    LEFT JOIN [Object] po ON po.[ID] = s.[ProductID]
    LEFT JOIN [CProduto] cp ON cp.[ID] = s.[ProductID]
    LEFT JOIN [ProductVariant] v ON v.[ID] = coalesce(i.[ProductVariantID], s.[ProductVariantID])
    LEFT JOIN [GridOfProductItem] g ON g.[ID] = s.[GridOfProductItemID];

GO
CREATE VIEW [CSaida] AS
SELECT a.[ID], o.[Code] AS [Codigo], o.[Description] AS [DESCRICAO], o.[ModifiedOn] AS [ModificadoEm], a.[Date] AS [EMISSAO],
    bo.[Code] AS [Emitente.CodigoLoja], bo.[Code] AS [Emitente.Empresa.Codigo], bo.[Name] AS [Emitente.Empresa.Nome],
    do.[Code] AS [Destinatario.Codigo], do.[Name] AS [Destinatario.Nome], a.[IndicaDevolucao], a.[RESPONSAVEL],
    convert(int, coalesce(a.[StatusMovimentacao], 0)) AS [STATUS], convert(int, a.[TotalQtty]) AS [Quantidade], a.[Total] AS [ValorTotal],
    nf.[Codigo] AS [NotaFiscal.Codigo], nf.[Serie.Codigo] AS [NotaFiscal.Serie.Codigo], nf.[Sefaz.Chave] AS [NotaFiscal.Sefaz.Chave], nf.[Sefaz.Status] AS [NotaFiscal.Sefaz.Status],
    a.[StockIOID] AS [Romaneio.ID], ro.[Code] AS [Romaneio.Codigo], pto.[Code] AS [TabelaPreco.Codigo], pto.[Name] AS [TabelaPreco.Nome],
    mo.[Code] AS [TipoEntradaSaida.Codigo], mo.[Name] AS [TipoEntradaSaida.Descricao]
FROM [SaleInvoice] a
    JOIN [Object] o ON o.[ID] = a.[ID]
    LEFT JOIN [Object] bo ON bo.[ID] = a.[BusinessUnitOriginID]
    LEFT JOIN [Object] do ON do.[ID] = a.[BusinessPartnerDestinationID]
    LEFT JOIN [CNotaFiscal] nf ON nf.[ID] = a.[InvoiceID]
    LEFT JOIN [Object] ro ON ro.[ID] = a.[StockIOID]
    LEFT JOIN [Object] pto ON pto.[ID] = a.[PriceTableID]
    LEFT JOIN [Object] mo ON mo.[ID] = a.[MovementTypeID];

GO
CREATE VIEW [CEntrada] AS
SELECT a.[ID], o.[Code] AS [Codigo], o.[ModifiedOn] AS [ModificadoEm], a.[Date] AS [EMISSAO],
    coalesce(bu.[StoreCode], bo.[Code]) AS [Destinatario.CodigoLoja], coalesce(bu.[StoreCode], bo.[Code]) AS [Destinatario.Empresa.Codigo], bo.[Name] AS [Destinatario.Empresa.Nome],
    eo.[Code] AS [Emitente.Codigo], eo.[Name] AS [Emitente.Nome], a.[IndicaDevolucao], a.[IndicaTransferencia], a.[Notes] AS [Notas], a.[RESPONSAVEL],
    convert(int, coalesce(a.[StatusMovimentacao], 0)) AS [STATUS], convert(int, a.[TotalQtty]) AS [Quantidade], a.[Total] AS [ValorTotal],
    nf.[Codigo] AS [NotaFiscal.Codigo], nf.[Serie.Codigo] AS [NotaFiscal.Serie.Codigo], nf.[Serie.Especie.NumeroModeloFiscal] AS [NotaFiscal.Serie.Especie.NumeroModeloFiscal],
    nf.[Sefaz.Chave] AS [NotaFiscal.Sefaz.Chave], nf.[Sefaz.Status] AS [NotaFiscal.Sefaz.Status],
    a.[invoicecode] AS [SugestaoNotaFiscal.Codigo], a.[InvoiceSerieCode] AS [SugestaoNotaFiscal.CodigoSerie],
    a.[InvoiceSerieModelNumber] AS [SugestaoNotaFiscal.NumeroModeloFiscal], a.[InvoiceeDocKey] AS [SugestaoNotaFiscal.ChaveAcesso],
    a.[SaleInvoiceCode] AS [SaidaReferenciada.Codigo], a.[StockIOID] AS [Romaneio.ID], pto.[Code] AS [TabelaPreco.Codigo],
    mo.[Code] AS [TipoEntradaSaida.Codigo], mo.[Name] AS [TipoEntradaSaida.Nome]
FROM [PurchaseInvoice] a
    JOIN [Object] o ON o.[ID] = a.[ID]
    LEFT JOIN [BusinessUnit] bu ON bu.[ID] = a.[BusinessUnitDestinationID]
    LEFT JOIN [Object] bo ON bo.[ID] = a.[BusinessUnitDestinationID]
    LEFT JOIN [Object] eo ON eo.[ID] = a.[BusinessPartnerOriginID]
    LEFT JOIN [CNotaFiscal] nf ON nf.[ID] = a.[InvoiceID]
    LEFT JOIN [Object] pto ON pto.[ID] = a.[PriceTableID]
    LEFT JOIN [Object] mo ON mo.[ID] = a.[MovementTypeID];

GO
CREATE VIEW [CContato] AS
SELECT o.[ID], o.[Code] AS [Codigo], o.[Name] AS [Nome], coalesce(c.[FullName], o.[Name]) AS [NomeCompleto], o.[Active] AS [Ativo], o.[CreatedOn] AS [CriadoEm],
    c.[FederalIdentity] AS [CPF], c.[DocumentIdentity] AS [RG], c.[BIRTHDATE] AS [Nascimento], coalesce(u.[EMAIL], c.[EMAIL]) AS [Email],
    c.[FAMILYSTATUSCODE] AS [EstadoCivil], c.[GENDERCODE] AS [Genero], c.[Notes] AS [OBS], c.[JOBTITLE] AS [Cargo], c.[ISCOMPANY] AS [IndicaEmpresa],
    cast(case when cu.[ID] is null then 0 else 1 end as bit) AS [IndicaCliente],
    cast(case when s.[ID] is null then 0 else 1 end as bit) AS [IndicaVendedor],
    cu.[Active] AS [Cliente.Ativo], cbo.[Name] AS [Cliente.Filial.Nome], cto.[Name] AS [Cliente.TipoCliente.Nome],
    cso.[Code] AS [Cliente.Vendedor.Codigo], cso.[Name] AS [Cliente.Vendedor.Nome],
    s.[Active] AS [Vendedor.Ativo], s.[AllowsConfiguration] AS [Vendedor.PossuiAcessoGerencial], s.[IsCashier] AS [Vendedor.IndicaCaixa],
    s.[BusinessUnitID] AS [Vendedor.Filial.Empresa.ID], sbo.[Code] AS [Vendedor.Filial.CodigoLoja], sbo.[Name] AS [Vendedor.Filial.Empresa.Nome],
    c.[BillToID] AS [EnderecoCobranca.ID], ad.[Line1] AS [EnderecoCobranca.Linha1], ad.[LINE2] AS [EnderecoCobranca.Linha2], ad.[LINE3] AS [EnderecoCobranca.Linha3],
    ad.[Region] AS [EnderecoCobranca.Bairro], ad.[PostalCode] AS [EnderecoCobranca.CEP], ad.[City] AS [EnderecoCobranca.Cidade.Nome],
    ad.[State] AS [EnderecoCobranca.Estado.Nome], ad.[COUNTRY] AS [EnderecoCobranca.Pais],
    c.[AREACODE1] AS [Telefones.Comercial.DDD], c.[TELEPHONE1] AS [Telefones.Comercial.Numero],
    c.[AREACODE2] AS [Telefones.Residencial.DDD], c.[TELEPHONE2] AS [Telefones.Residencial.Numero],
    c.[AREACODE3] AS [Telefones.Outro.DDD], c.[TELEPHONE3] AS [Telefones.Outro.Numero],
    c.[AREACODEFAX] AS [Telefones.Fax.DDD], c.[FAX] AS [Telefones.Fax.Numero],
    c.[AREACODEMOBILE] AS [Telefones.Celular.DDD], c.[MOBILEPHONE] AS [Telefones.Celular.Numero]
FROM [Object] o
    LEFT JOIN [Contact] c ON c.[ID] = o.[ID]
    LEFT JOIN [customer] cu ON cu.[ID] = o.[ID]
    LEFT JOIN [Seller] s ON s.[ID] = o.[ID]
    LEFT JOIN [user] u ON u.[ID] = o.[ID]
    LEFT JOIN [Object] cbo ON cbo.[ID] = cu.[BusinessUnitID]
    LEFT JOIN [Object] cto ON cto.[ID] = cu.[CUSTOMERTYPEID]
    LEFT JOIN [Object] cso ON cso.[ID] = cu.[SellerID]
    LEFT JOIN [Object] sbo ON sbo.[ID] = s.[BusinessUnitID]
    LEFT JOIN [Address] ad ON ad.[ID] = c.[BillToID]
WHERE c.[ID] IS NOT NULL OR cu.[ID] IS NOT NULL OR s.[ID] IS NOT NULL;

GO
CREATE VIEW [CVendedor] AS
SELECT s.[ID], s.[ID] AS [Contato.ID], o.[Code] AS [Contato.Codigo], o.[Name] AS [Contato.Nome], coalesce(c.[FullName], o.[Name]) AS [Contato.NomeCompleto],
    c.[FederalIdentity] AS [Contato.CPF], c.[DocumentIdentity] AS [Contato.RG], s.[Active] AS [Ativo],
    s.[AllowsConfiguration] AS [PossuiAcessoGerencial], s.[IsCashier] AS [IndicaCaixa],
    s.[BusinessUnitID] AS [Filial.Empresa.ID], bo.[Code] AS [Filial.CodigoLoja], bo.[Name] AS [Filial.Empresa.Nome]
FROM [Seller] s
    JOIN [Object] o ON o.[ID] = s.[ID]
    LEFT JOIN [Contact] c ON c.[ID] = s.[ID]
    LEFT JOIN [Object] bo ON bo.[ID] = s.[BusinessUnitID];

GO
CREATE VIEW [CTerminal] AS
SELECT a.[ID], a.[Code] AS [Codigo], a.[IP], a.[BusinessUnitID] AS [Filial.Empresa.ID], bo.[Code] AS [Filial.CodigoLoja], bo.[Code] AS [Filial.CodigoFilial],
    a.[PrinterCode] AS [Impressora.Codigo], a.[PrinterName] AS [Impressora.Nome],
    a.[IsCustomerTerminal] AS [IndicaTerminalConsultaCliente], a.[IsProductTerminal] AS [IndicaTerminalConsultaProduto], a.[IsPresaleTerminal] AS [IndicaTerminalPreVenda]
FROM [CashRegister] a
    LEFT JOIN [Object] bo ON bo.[ID] = a.[BusinessUnitID];

GO
CREATE VIEW [CLancamentoCaixa] AS
SELECT a.[ID], a.[Code] AS [Codigo], a.[Date] AS [Emissao], a.[EntryOn] AS [LancadoEm], a.[Period] AS [PeriodoFechamento], a.[History] AS [Historico],
    cast(abs(a.[Amount]) as numeric(14,2)) AS [Valor],
    a.[BusinessUnitID] AS [Filial.Empresa.ID], bo.[Code] AS [Filial.CodigoLoja], bo.[Name] AS [Filial.Empresa.Nome],
    a.[CashRegisterID] AS [Terminal.ID], t.[Code] AS [Terminal.Codigo], t.[IP] AS [Terminal.IP],
    a.[SellerID] AS [OperadorCaixa.Contato.ID], so.[Code] AS [OperadorCaixa.Contato.Codigo], so.[Name] AS [OperadorCaixa.Contato.Nome],
    s.[BusinessUnitID] AS [OperadorCaixa.Filial.Empresa.ID], sbo.[Code] AS [OperadorCaixa.Filial.CodigoLoja], sbo.[Name] AS [OperadorCaixa.Filial.Empresa.Nome],
    a.[CashRegisterEntryTypeID] AS [TipoLancamentoCaixa.ID], tp.[Codigo] AS [TipoLancamentoCaixa.Codigo], tp.[Nome] AS [TipoLancamentoCaixa.Nome],
    tp.[TipoMovimentacao] AS [TipoLancamentoCaixa.TipoMovimentacao], tp.[Ativo] AS [TipoLancamentoCaixa.Ativo],
    a.[CancelledOn] AS [Cancelamento.Em], a.[CancelledAmount] AS [Cancelamento.Valor], a.[CancelledReason] AS [Cancelamento.Motivo]
FROM [CashRegisterEntry] a
    LEFT JOIN [Object] bo ON bo.[ID] = a.[BusinessUnitID]
    LEFT JOIN [CashRegister] t ON t.[ID] = a.[CashRegisterID]
    LEFT JOIN [Seller] s ON s.[ID] = a.[SellerID]
    LEFT JOIN [Object] so ON so.[ID] = a.[SellerID]
    LEFT JOIN [Object] sbo ON sbo.[ID] = s.[BusinessUnitID]
    LEFT JOIN [CTipoLancamentoCaixa] tp ON tp.[ID] = a.[CashRegisterEntryTypeID];

GO
CREATE VIEW [CVendaVarejo] AS
SELECT a.[ID], a.[ID] AS [VendaVarejo.ID], o.[Code] AS [Codigo], a.[DateOfIssue] AS [Emissao], a.[StartedOn] AS [InicioEm], a.[FinishedOn] AS [TerminoEm],
    o.[CreatedOn] AS [CriadoEm], a.[Period] AS [PeriodoFechamento], a.[StatusCode] AS [Status],
    a.[TotalQtty] AS [QuantidadeVenda], a.[ChangeQtty] AS [QuantidadeTroca], a.[CancelledQtty] AS [QuantidadeCancelada],
    a.[Subtotal] AS [ValorSubtotal], a.[TotalAmount] AS [ValorTotal], a.[DiscountAmount] AS [ValorDesconto], a.[IncreaseAmount] AS [ValorAcrescimo],
    a.[PaymentTermDiscountAmount] AS [ValorDescontoCondicaoPagamento], a.[ChangeAmount] AS [ValorTroca], a.[DiscountRate] AS [CoeficienteDesconto],
    a.[DiscountSlips] AS [NotasCupomDesconto],
    a.[BusinessUnitID] AS [Filial.Empresa.ID], bo.[Code] AS [Filial.CodigoLoja], bo.[Name] AS [Filial.Empresa.Nome],
    a.[CashRegisterID] AS [Terminal.ID], t.[Code] AS [Terminal.Codigo], t.[IP] AS [Terminal.IP], t.[PrinterCode] AS [Terminal.CodigoImpressora], t.[PrinterName] AS [Terminal.NomeImpressora],
    a.[CustomerID] AS [Cliente.Contato.ID], co.[Code] AS [Cliente.Contato.Codigo], co.[Name] AS [Cliente.Contato.Nome], cc.[FederalIdentity] AS [Cliente.Contato.CPF],
    a.[SellerID] AS [Vendedor.Contato.ID], so.[Code] AS [Vendedor.Contato.Codigo], so.[Name] AS [Vendedor.Contato.Nome],
    a.[OperatorID] AS [OperadorCaixa.Contato.ID], oo.[Code] AS [OperadorCaixa.Contato.Codigo], oo.[Name] AS [OperadorCaixa.Contato.Nome],
    a.[PaymentTermID] AS [CondicaoPagamento.ID], po.[Code] AS [CondicaoPagamento.Codigo], po.[Name] AS [CondicaoPagamento.Nome],
    a.[PriceTableID] AS [TabelaPreco.ID], pto.[Code] AS [TabelaPreco.Codigo], pto.[Name] AS [TabelaPreco.Nome],
    a.[SalePresetID] AS [OperacaoVenda.ID], spo.[Code] AS [OperacaoVenda.Codigo], spo.[Name] AS [OperacaoVenda.Nome],
    a.[RetailOrderID] AS [PedidoVarejo.ID], ro.[Code] AS [PedidoVarejo.Codigo],
    a.[InvoiceID] AS [NotaFiscal.ID], nf.[Codigo] AS [NotaFiscal.Codigo], nf.[Serie.Codigo] AS [NotaFiscal.Serie.Codigo], nf.[Serie.Nome] AS [NotaFiscal.Serie.Nome],
    nf.[Serie.Especie.ID] AS [NotaFiscal.Serie.Especie.ID], nf.[Serie.Especie.Codigo] AS [NotaFiscal.Serie.Especie.Codigo],
    nf.[Serie.Especie.Nome] AS [NotaFiscal.Serie.Especie.Nome], nf.[Serie.Especie.NumeroModeloFiscal] AS [NotaFiscal.Serie.Especie.NumeroModeloFiscal],
    nf.[SAT.NumeroEquipamento] AS [NotaFiscal.SAT.NumeroEquipamento], nf.[Sefaz.Chave] AS [NotaFiscal.Sefaz.Chave],
    nf.[Sefaz.ProtocoloAutorizacao] AS [NotaFiscal.Sefaz.ProtocoloAutorizacao], nf.[Sefaz.DataAutorizacao] AS [NotaFiscal.Sefaz.DataAutorizacao], nf.[Sefaz.Status] AS [NotaFiscal.Sefaz.Status],
    a.[ReferencedInvoiceID] AS [NotaReferenciada.ID], nr.[Codigo] AS [NotaReferenciada.Codigo], nr.[Serie.Codigo] AS [NotaReferenciada.Serie.Codigo]
FROM [RetailTicket] a
    JOIN [Object] o ON o.[ID] = a.[ID]
    LEFT JOIN [Object] bo ON bo.[ID] = a.[BusinessUnitID]
    LEFT JOIN [CashRegister] t ON t.[ID] = a.[CashRegisterID]
    LEFT JOIN [Object] co ON co.[ID] = a.[CustomerID]
    LEFT JOIN [Contact] cc ON cc.[ID] = a.[CustomerID]
    LEFT JOIN [Object] so ON so.[ID] = a.[SellerID]
    LEFT JOIN [Object] oo ON oo.[ID] = a.[OperatorID]
    LEFT JOIN [Object] po ON po.[ID] = a.[PaymentTermID]
    LEFT JOIN [Object] pto ON pto.[ID] = a.[PriceTableID]
    LEFT JOIN [Object] spo ON spo.[ID] = a.[SalePresetID]
    LEFT JOIN [Object] ro ON ro.[ID] = a.[RetailOrderID]
    LEFT JOIN [CNotaFiscal] nf ON nf.[ID] = a.[InvoiceID]
    LEFT JOIN [CNotaFiscal] nr ON nr.[ID] = a.[ReferencedInvoiceID];
GO

-- ---- Functions and procedures that the layer calls ----------------------------------------------

-- The next cash entry code of the store's terminal ('000001', '000002' ...): LancamentoCaixa.GetNewCodigo
-- (record, open, close) and the automatic closing; an entry is found again by terminal and code.
CREATE FUNCTION [dbo].[GetNewCodigoLancamentoCaixa] (@codigoFilial varchar(8), @codigoTerminal varchar(8), @emissao datetime)
RETURNS varchar(8)
AS
BEGIN
    DECLARE @ultimo int
    SELECT @ultimo = max(convert(int, a.[Code]))
        FROM [CashRegisterEntry] a
            JOIN [CashRegister] t ON t.[ID] = a.[CashRegisterID]
            JOIN [Object] b ON b.[ID] = t.[BusinessUnitID]
        WHERE b.[Code] = @codigoFilial AND t.[Code] = @codigoTerminal
    RETURN right('000000' + convert(varchar(8), isnull(@ultimo, 0) + 1), 6)
END
GO

-- The note of a consignment (sending, or return of what came back): the next number of the series for the
-- store's company (SequenciaNotaFiscal, as NotaFiscal.GetNextNumeroNota keeps it), the consignment's items
-- and totals, waiting to be sent (eDocStatusCode 2); the consignment then points at it (sendinginvoiceid /
-- returninvoiceid), which Consignacao.Get reads as numero_nf / serie_nf. Gives the note's ID.
CREATE PROCEDURE [dbo].[GenerateNotaFiscalConsignacao]
    @consignmentID uniqueidentifier, @serie varchar(10), @natureza varchar(10), @transportadora uniqueidentifier = NULL,
    @peso numeric(14,3) = 0, @tipoFrete varchar(10) = NULL, @volumes int = 0, @retorno bit = 0
AS
BEGIN
    DECLARE @empresaID uniqueidentifier, @clienteID uniqueidentifier, @serieNFID uniqueidentifier, @sequenciaID uniqueidentifier,
        @numero int, @notaID uniqueidentifier
    SELECT @empresaID = [BusinessUnitID], @clienteID = [CustomerID] FROM [Consignment] WHERE [ID] = @consignmentID
    IF @empresaID IS NULL
    BEGIN
        RAISERROR('Consignação não encontrada.', 16, 1)
        RETURN
    END
    SELECT TOP 1 @serieNFID = [ID] FROM [CSerieNF] WHERE [Codigo] = @serie
    IF @serieNFID IS NULL
    BEGIN
        RAISERROR('Série de nota fiscal não encontrada.', 16, 1)
        RETURN
    END

    EXEC [dbo].[GetNextNumeroNotaFiscal] @empresaID, @serieNFID, @numero OUTPUT

    SET @notaID = newid()
    INSERT INTO [Object] ([ID], [Code], [Name], [CreatedOn])
        VALUES (@notaID, convert(varchar(16), @numero), CASE WHEN @retorno = 1 THEN 'Retorno de consignação' ELSE 'Remessa em consignação' END, getdate())
    INSERT INTO [Invoice] ([ID], [InvoiceSerieID], [InvoiceSerieCode], [DateOfIssue], [MovementDate], [CustomerID],
            [BusinessPartnerOriginID], [BusinessPartnerDestinationID], [TaxOperationID], [IOTypeCode], [Quantity], [ItensAmount], [Amount],
            [VolumeQuantity], [IsCancelled], [IsDraft], [IsPrinted], [eDocStatusCode])
        SELECT @notaID, @serieNFID, @serie, getdate(), getdate(), @clienteID,
            CASE WHEN @retorno = 1 THEN @clienteID ELSE @empresaID END, CASE WHEN @retorno = 1 THEN @empresaID ELSE @clienteID END,
            (SELECT TOP 1 [ID] FROM [CNaturezaOperacao] WHERE [Codigo] = @natureza), CASE WHEN @retorno = 1 THEN 'E' ELSE 'S' END,
            (SELECT sum([Quantity]) FROM [consignmentitem] WHERE [consignmentid] = @consignmentID),
            (SELECT sum([Amount]) FROM [consignmentitem] WHERE [consignmentid] = @consignmentID),
            (SELECT sum([Amount]) FROM [consignmentitem] WHERE [consignmentid] = @consignmentID),
            @volumes, 0, 0, 0, 2
    INSERT INTO [InvoiceItem] ([ID], [InvoiceID], [Sequence], [SKUID], [ProductVariantID], [Quantity], [UnitPrice], [Amount])
        SELECT newid(), @notaID, row_number() OVER (ORDER BY [ID]), [SKUID], [ProductVariantID], [Quantity], [UnitPrice], [Amount]
            FROM [consignmentitem] WHERE [consignmentid] = @consignmentID

    IF @retorno = 1
        UPDATE [Consignment] SET [returninvoiceid] = @notaID WHERE [ID] = @consignmentID
    ELSE
        UPDATE [Consignment] SET [sendinginvoiceid] = @notaID WHERE [ID] = @consignmentID
    SELECT @notaID
END
GO

CREATE PROCEDURE [dbo].[GenerateNotaFiscalConsignacaoRetorno]
    @consignmentID uniqueidentifier, @serie varchar(10), @natureza varchar(10), @transportadora uniqueidentifier = NULL,
    @peso numeric(14,3) = 0, @tipoFrete varchar(10) = NULL, @volumes int = 0
AS
BEGIN
    EXEC [dbo].[GenerateNotaFiscalConsignacao] @consignmentID, @serie, @natureza, @transportadora, @peso, @tipoFrete, @volumes, 1
END
GO

-- ---- Notes of the retail sales -------------------------------------------------------------------

-- The next number of a series for the store's company, kept in SequenciaNotaFiscal as NotaFiscal.GetNextNumeroNota keeps it.
CREATE PROCEDURE [dbo].[GetNextNumeroNotaFiscal] @empresaID uniqueidentifier, @serieNFID uniqueidentifier, @numero int OUTPUT
AS
BEGIN
    DECLARE @sequenciaID uniqueidentifier
    SELECT @sequenciaID = [ID], @numero = [Ultima] + 1
        FROM [SequenciaNotaFiscal] WHERE [Filial.Empresa.ID] = @empresaID AND [SerieNF.ID] = @serieNFID
    IF @sequenciaID IS NULL
    BEGIN
        SET @numero = 1
        INSERT INTO [SequenciaNotaFiscal] ([ID], [Filial.Empresa.ID], [SerieNF.ID], [Ultima], [Ativa]) VALUES (newid(), @empresaID, @serieNFID, @numero, 1)
    END
    ELSE
        UPDATE [SequenciaNotaFiscal] SET [Ultima] = @numero WHERE [ID] = @sequenciaID
END
GO

-- The note of a retail sale (RetailTicket): an NF-e (@tipoEmissaoNFe 1: the store's series for companies, parameter
-- POS.SeriePj, and its sale nature POS.NaturezaVendaNFe) or the consumer's NFC-e (0: POS.SerieNFNFCe), with the series'
-- next number, the sale's items that were not cancelled, its totals and the freight, volumes, weight, carrier and
-- additional information given; not sent yet (eDocStatusCode 1). The sale's own note (@notaDaVenda 1, GenerateVendaVarejo)
-- is its InvoiceID; else the note refers to the sale (ReferencedInvoiceID, CVendaVarejo's NotaReferenciada.ID, which
-- NotaFiscal.EmitirNotaReferencia reads) and to the key of the sale's note. Gives the note's ID.
CREATE PROCEDURE [dbo].[GenerateNotaFiscalVendaVarejo]
    @vendaVarejoID uniqueidentifier, @tipoEmissaoNFe int = 0, @volumes int = 0, @peso numeric(14,3) = 0, @transportadora varchar(100) = NULL,
    @tipoFrete varchar(10) = NULL, @InformacaoAdicional varchar(max) = NULL, @indicaPresencial bit = 1, @frete numeric(14,2) = 0, @notaDaVenda bit = 0
AS
BEGIN
    DECLARE @empresaID uniqueidentifier, @clienteID uniqueidentifier, @serie varchar(10), @serieNFID uniqueidentifier, @modelo varchar(10),
        @numero int, @notaID uniqueidentifier
    SELECT @empresaID = [BusinessUnitID], @clienteID = [CustomerID] FROM [RetailTicket] WHERE [ID] = @vendaVarejoID
    IF @empresaID IS NULL
    BEGIN
        RAISERROR('Venda não encontrada.', 16, 1)
        RETURN
    END
    SELECT @serie = [Value] FROM [Parameter] WHERE [Name] = CASE WHEN @tipoEmissaoNFe = 1 THEN 'POS.SeriePj' ELSE 'POS.SerieNFNFCe' END
    SELECT TOP 1 @serieNFID = s.[ID], @modelo = k.[ModelNumber]
        FROM [CSerieNF] s
            JOIN [invoiceserie] i ON i.[ID] = s.[ID]
            LEFT JOIN [KindSerie] k ON k.[ID] = i.[kindserieid]
        WHERE s.[Codigo] = @serie
    IF @serieNFID IS NULL
    BEGIN
        RAISERROR('Série de nota fiscal não encontrada.', 16, 1)
        RETURN
    END
    EXEC [dbo].[GetNextNumeroNotaFiscal] @empresaID, @serieNFID, @numero OUTPUT

    SET @notaID = newid()
    INSERT INTO [Object] ([ID], [Code], [Name], [CreatedOn])
        SELECT @notaID, convert(varchar(16), @numero), 'Venda ' + o.[Code], getdate() FROM [Object] o WHERE o.[ID] = @vendaVarejoID
    INSERT INTO [Invoice] ([ID], [InvoiceSerieID], [InvoiceSerieCode], [ModelNumber], [DateOfIssue], [MovementDate], [CustomerID],
            [BusinessPartnerOriginID], [BusinessPartnerDestinationID], [TaxOperationID], [IOTypeCode], [Quantity], [ItensAmount], [DiscountAmount],
            [FreightAmount], [Amount], [VolumeQuantity], [GrossWeight], [Carrier], [FreightTypeCode], [IsBuyerPresent], [Notes], [RetailTicket],
            [IsConsumer], [IsCancelled], [IsDraft], [IsPrinted], [eDocStatusCode])
        SELECT @notaID, @serieNFID, @serie, coalesce(@modelo, CASE WHEN @tipoEmissaoNFe = 1 THEN '55' ELSE '65' END), getdate(), getdate(), @clienteID,
            @empresaID, @clienteID,
            CASE WHEN @tipoEmissaoNFe = 1 THEN (SELECT TOP 1 n.[ID] FROM [CNaturezaOperacao] n JOIN [Parameter] p ON p.[Value] = n.[Codigo] WHERE p.[Name] = 'POS.NaturezaVendaNFe') END,
            'S', (SELECT sum([Qtty]) FROM [RetailTicketItem] WHERE [RetailTicketID] = @vendaVarejoID AND isnull([IsCancelled], 0) = 0),
            (SELECT sum([Amount]) FROM [RetailTicketItem] WHERE [RetailTicketID] = @vendaVarejoID AND isnull([IsCancelled], 0) = 0),
            isnull(v.[DiscountAmount], 0), isnull(@frete, 0), isnull(v.[TotalAmount], 0) + isnull(@frete, 0), @volumes, @peso, nullif(@transportadora, ''),
            @tipoFrete, @indicaPresencial, nullif(@InformacaoAdicional, ''), o.[Code],
            CASE WHEN @tipoEmissaoNFe = 1 THEN 0 ELSE 1 END, 0, 0, 0, 1
            FROM [RetailTicket] v JOIN [Object] o ON o.[ID] = v.[ID] WHERE v.[ID] = @vendaVarejoID
    INSERT INTO [InvoiceItem] ([ID], [InvoiceID], [Sequence], [SKUID], [ProductVariantID], [Quantity], [UnitPrice], [Amount])
        SELECT newid(), @notaID, row_number() OVER (ORDER BY convert(int, i.[Sequence]), i.[ID]), i.[SKUID], s.[ProductVariantID], i.[Qtty], i.[UnitPrice], i.[Amount]
            FROM [RetailTicketItem] i LEFT JOIN [SKU] s ON s.[ID] = i.[SKUID]
            WHERE i.[RetailTicketID] = @vendaVarejoID AND isnull(i.[IsCancelled], 0) = 0

    IF @notaDaVenda = 1
        UPDATE [RetailTicket] SET [InvoiceID] = @notaID WHERE [ID] = @vendaVarejoID
    ELSE
    BEGIN
        INSERT INTO [InvoiceReference] ([InvoiceID], [InvoiceKey])
            SELECT @notaID, n.[eDocKey] FROM [RetailTicket] v JOIN [Invoice] n ON n.[ID] = v.[InvoiceID] WHERE v.[ID] = @vendaVarejoID AND n.[eDocKey] IS NOT NULL
        UPDATE [RetailTicket] SET [ReferencedInvoiceID] = @notaID WHERE [ID] = @vendaVarejoID
    END
    SELECT @notaID
END
GO

-- An order (RetailOrder) turned into a sale: the ticket (code given, else the order's own number) with the order's
-- customer, sellers, terminal, terms, items, payments and totals, finished (status 1); the order then points at it
-- (RetailTicketID), and the sale gets its note (GenerateNotaFiscalVendaVarejo, @tipoEmissaoNFe 1 an NF-e, else the
-- consumer's NFC-e). Callers: Pedido.GenerateTicket (web app's sale) and Pedido.FaturarPedido (OMNI's invoicing).
CREATE PROCEDURE [dbo].[GenerateVendaVarejo]
    @pedidoVarejoID uniqueidentifier, @codigo varchar(20) = NULL, @tipoEmissaoNFe int = 0, @transportadora varchar(100) = NULL, @volumes int = 0,
    @peso numeric(14,3) = 0, @tipoFrete varchar(10) = NULL, @InformacaoAdicional varchar(max) = NULL, @indicaPresencial bit = 1, @frete numeric(14,2) = 0
AS
BEGIN
    DECLARE @vendaID uniqueidentifier, @pedido varchar(100), @vendido uniqueidentifier
    SELECT @pedido = o.[Code], @vendido = p.[RetailTicketID] FROM [RetailOrder] p JOIN [Object] o ON o.[ID] = p.[ID] WHERE p.[ID] = @pedidoVarejoID
    IF @pedido IS NULL
    BEGIN
        RAISERROR('Pedido não encontrado.', 16, 1)
        RETURN
    END
    IF @vendido IS NOT NULL
    BEGIN
        RAISERROR('O pedido %s já foi faturado.', 16, 1, @pedido)
        RETURN
    END

    SET @vendaID = newid()
    INSERT INTO [Object] ([ID], [Code], [Name], [CreatedOn]) VALUES (@vendaID, coalesce(nullif(@codigo, ''), @pedido), coalesce(nullif(@codigo, ''), @pedido), getdate())
    INSERT INTO [RetailTicket] ([ID], [BusinessUnitID], [CashRegisterID], [CustomerID], [SellerID], [OperatorID], [PaymentTermID], [PriceTableID],
            [SalePresetID], [RetailOrderID], [DateOfIssue], [StartedOn], [FinishedOn], [Period], [StatusCode], [TotalQtty], [CancelledQtty], [ChangeQtty],
            [Subtotal], [DiscountAmount], [ChangeAmount], [DiscountRate], [TotalAmount])
        SELECT @vendaID, [BusinessUnitID], [CashRegisterID], [CustomerID], [SellerID], [OperatorID], [PaymentTermID], [PriceTableID],
            [salepresetID], [ID], getdate(), [StartedOn], getdate(), [Period], '1', [TotalQtty], [CancelledQtty], [ChangeQtty],
            [Subtotal], convert(numeric(14,2), [TotalDiscount]), [ChangeAmount], [DiscountRate], coalesce([ValorTotal], [Total])
            FROM [RetailOrder] WHERE [ID] = @pedidoVarejoID
    INSERT INTO [RetailTicketItem] ([ID], [RetailTicketID], [Sequence], [SKUID], [SellerID], [Qtty], [UnitPrice], [Amount], [IsCancelled], [IsChanged])
        SELECT newid(), @vendaID, [Sequence], [SKUID], [SellerID], [Qtty], [UnitPrice], [Amount], [IsCancelled], [IsChanged]
            FROM [RetailOrderItem] WHERE [RetailOrderID] = @pedidoVarejoID
    INSERT INTO [RetailTicketPayment] ([RetailTicketID], [Sequence], [Amount])
        SELECT @vendaID, [Sequence], [Amount] FROM [RetailOrderPayment] WHERE [RetailOrderID] = @pedidoVarejoID
    UPDATE [RetailOrder] SET [RetailTicketID] = @vendaID, [FinishedOn] = getdate() WHERE [ID] = @pedidoVarejoID

    EXEC [dbo].[GenerateNotaFiscalVendaVarejo] @vendaID, @tipoEmissaoNFe, @volumes, @peso, @transportadora, @tipoFrete, @InformacaoAdicional,
        @indicaPresencial, @frete, 1
END
GO

-- A note put to be sent as an NFC-e (eDocStatusCode 2, which the emission service takes), e.g. when the SAT device
-- failed or for the note just made for a sale: a consumer note becomes model 65; with a new series it takes that
-- series' next number. Gives the note's ID.
CREATE PROCEDURE [dbo].[ConvertNotaFiscalEmissaoNFCe] @notaFiscalID uniqueidentifier, @serieNova varchar(10) = NULL
AS
BEGIN
    DECLARE @empresaID uniqueidentifier, @serieNFID uniqueidentifier, @numero int
    SELECT @empresaID = [BusinessPartnerOriginID] FROM [Invoice] WHERE [ID] = @notaFiscalID
    IF @@ROWCOUNT = 0
    BEGIN
        RAISERROR('Nota fiscal não encontrada.', 16, 1)
        RETURN
    END
    IF nullif(@serieNova, '') IS NOT NULL
    BEGIN
        SELECT TOP 1 @serieNFID = [ID] FROM [CSerieNF] WHERE [Codigo] = @serieNova
        IF @serieNFID IS NULL
        BEGIN
            RAISERROR('Série de nota fiscal não encontrada.', 16, 1)
            RETURN
        END
        EXEC [dbo].[GetNextNumeroNotaFiscal] @empresaID, @serieNFID, @numero OUTPUT
        UPDATE [Object] SET [Code] = convert(varchar(16), @numero) WHERE [ID] = @notaFiscalID
        UPDATE [Invoice] SET [InvoiceSerieID] = @serieNFID, [InvoiceSerieCode] = @serieNova WHERE [ID] = @notaFiscalID
    END
    UPDATE [Invoice] SET
            [ModelNumber] = CASE WHEN [IsConsumer] = 1 THEN '65' ELSE [ModelNumber] END,
            [SATEquipmentNumber] = NULL, [IsDraft] = 0, [IsPrinted] = 0, [eDocStatusCode] = 2
        WHERE [ID] = @notaFiscalID
    SELECT @notaFiscalID
END
GO

-- The note issued by the SAT device as a CF-e (NotaFiscal.UpdateNFESAT, after the emission service recorded its
-- authorisation): it takes the CF-e's number, the store's SAT series (POS.SerieNFSAT), model 59, the device's number,
-- the QR code and the CF-e's XML; the service then finds it by that number and series.
CREATE PROCEDURE [dbo].[ConvertNotaFiscalEmissaoCFeSAT]
    @notaFiscalID uniqueidentifier, @numeroCFeSAT varchar(20), @numeroEquipamentoCFeSAT varchar(100), @QRCode varchar(max) = NULL, @xmlBase64 varchar(max) = NULL
AS
BEGIN
    DECLARE @serie varchar(10), @serieNFID uniqueidentifier
    IF NOT EXISTS (SELECT 1 FROM [Invoice] WHERE [ID] = @notaFiscalID)
    BEGIN
        RAISERROR('Nota fiscal não encontrada.', 16, 1)
        RETURN
    END
    SELECT @serie = nullif([Value], '') FROM [Parameter] WHERE [Name] = 'POS.SerieNFSAT'
    SELECT TOP 1 @serieNFID = [ID] FROM [CSerieNF] WHERE [Codigo] = @serie
    UPDATE [Object] SET [Code] = @numeroCFeSAT WHERE [ID] = @notaFiscalID
    UPDATE [Invoice] SET
            [InvoiceSerieCode] = coalesce(@serie, [InvoiceSerieCode]), [InvoiceSerieID] = coalesce(@serieNFID, [InvoiceSerieID]), [ModelNumber] = '59',
            [SATEquipmentNumber] = @numeroEquipamentoCFeSAT, [eDocQRCode] = coalesce(nullif(@QRCode, ''), [eDocQRCode]),
            [eDocXmlContentBase64] = coalesce(nullif(@xmlBase64, ''), [eDocXmlContentBase64]), [IsConsumer] = 1, [IsDraft] = 0
        WHERE [ID] = @notaFiscalID
END
GO

-- A rejected note sent again (NotaFiscal.ReemitirNota): the notes of that number and series (of the access keys
-- given, comma-separated, where given) that are neither authorised nor cancelled wait to be sent again. Gives how many.
CREATE PROCEDURE [dbo].[ReenviarNotaFiscal] @numero varchar(20), @serie varchar(10), @chaves varchar(max) = NULL
AS
BEGIN
    UPDATE a SET [eDocStatusCode] = 2, [IsPrinted] = 0
        FROM [Invoice] a
            JOIN [Object] o ON o.[ID] = a.[ID]
        WHERE o.[Code] = @numero AND a.[InvoiceSerieCode] = @serie
            AND isnull(a.[IsCancelled], 0) = 0 AND isnull(a.[eDocStatusCode], 0) <> 5
            AND (@chaves IS NULL OR a.[eDocKey] IS NULL OR charindex(a.[eDocKey], @chaves) > 0)
    SELECT @@ROWCOUNT
END
GO

-- Text put inside an XML element.
CREATE FUNCTION [dbo].[XmlTexto] (@texto varchar(max))
RETURNS varchar(max)
AS
BEGIN
    RETURN replace(replace(replace(isnull(@texto, ''), '&', '&amp;'), '<', '&lt;'), '>', '&gt;')
END
GO

-- The NF-e's XML of a note of the store (by its code or name) to be sent to SEFAZ (NotaFiscal.EmitirNota,
-- EmitirNotaDevolucao, EmitirNotaComplementar): identification, issuer, recipient, items, totals, transport and
-- additional information, with the access keys it refers to (@referencia and the note's references). The note's state
-- stays as it is: the caller records what the gateway answers. Gives the XML when @retornaXml is 1.
CREATE PROCEDURE [dbo].[GERAR_NFE_SEFAZ]
    @numero varchar(20), @serie varchar(10), @filial varchar(100), @retornaXml int = 1, @referencia varchar(100) = NULL
AS
BEGIN
    DECLARE @notaID uniqueidentifier, @xml varchar(max), @itens varchar(max) = '', @refs varchar(max) = '', @item int, @codigo varchar(100),
        @nome varchar(250), @quantidade numeric(14,3), @preco numeric(14,2), @valor numeric(14,2), @chave varchar(100)
    SELECT TOP 1 @notaID = a.[ID]
        FROM [Invoice] a
            JOIN [Object] o ON o.[ID] = a.[ID]
            JOIN [Object] e ON e.[ID] = a.[BusinessPartnerOriginID]
        WHERE o.[Code] = @numero AND a.[InvoiceSerieCode] = @serie AND (e.[Code] = @filial OR e.[Name] = @filial)
    IF @notaID IS NULL
    BEGIN
        RAISERROR('Nota fiscal %s série %s não encontrada na filial %s.', 16, 1, @numero, @serie, @filial)
        RETURN
    END

    DECLARE itens CURSOR FOR
        SELECT i.[Sequence], coalesce(po.[Code], so.[Code]), coalesce(po.[Name], so.[Name]), i.[Quantity], i.[UnitPrice], i.[Amount]
            FROM [InvoiceItem] i
                LEFT JOIN [SKU] s ON s.[ID] = i.[SKUID]
                LEFT JOIN [Object] po ON po.[ID] = s.[ProductID]
                LEFT JOIN [Object] so ON so.[ID] = i.[SKUID]
            WHERE i.[InvoiceID] = @notaID
            ORDER BY i.[Sequence]
    OPEN itens
    FETCH NEXT FROM itens INTO @item, @codigo, @nome, @quantidade, @preco, @valor
    WHILE @@FETCH_STATUS = 0
    BEGIN
        SET @itens = @itens + '<det nItem="' + convert(varchar(10), @item) + '"><prod><cProd>' + dbo.XmlTexto(@codigo) + '</cProd><xProd>' + dbo.XmlTexto(@nome)
            + '</xProd><qCom>' + convert(varchar(20), @quantidade) + '</qCom><vUnCom>' + convert(varchar(20), @preco) + '</vUnCom><vProd>'
            + convert(varchar(20), @valor) + '</vProd></prod></det>'
        FETCH NEXT FROM itens INTO @item, @codigo, @nome, @quantidade, @preco, @valor
    END
    CLOSE itens
    DEALLOCATE itens

    DECLARE referencias CURSOR FOR
        SELECT [InvoiceKey] FROM [InvoiceReference] WHERE [InvoiceID] = @notaID AND [InvoiceKey] <> isnull(@referencia, '')
    OPEN referencias
    FETCH NEXT FROM referencias INTO @chave
    WHILE @@FETCH_STATUS = 0
    BEGIN
        SET @refs = @refs + '<NFref><refNFe>' + @chave + '</refNFe></NFref>'
        FETCH NEXT FROM referencias INTO @chave
    END
    CLOSE referencias
    DEALLOCATE referencias
    IF nullif(@referencia, '') IS NOT NULL
        SET @refs = '<NFref><refNFe>' + @referencia + '</refNFe></NFref>' + @refs

    SELECT @xml = '<NFe xmlns="http://www.portalfiscal.inf.br/nfe"><infNFe versao="4.00"><ide><cUF>' + isnull(ea.[StateFederalCode], '')
            + '</cUF><cNF>' + right('00000000' + o.[Code], 8) + '</cNF><natOp>' + dbo.XmlTexto(o.[Name]) + '</natOp><mod>'
            + isnull(a.[ModelNumber], '55') + '</mod><serie>' + a.[InvoiceSerieCode] + '</serie><nNF>' + o.[Code] + '</nNF><dhEmi>'
            + convert(varchar(19), convert(datetime, a.[DateOfIssue]), 126) + '</dhEmi><tpNF>' + CASE WHEN a.[IOTypeCode] = 'E' THEN '0' ELSE '1' END
            + '</tpNF><tpEmis>1</tpEmis><finNFe>1</finNFe><indFinal>' + CASE WHEN a.[IsConsumer] = 1 THEN '1' ELSE '0' END + '</indFinal><indPres>'
            + CASE WHEN isnull(a.[IsBuyerPresent], 1) = 1 THEN '1' ELSE '0' END + '</indPres>' + @refs + '</ide><emit><CNPJ>' + isnull(ep.[FederalIdentity], '')
            + '</CNPJ><xNome>' + dbo.XmlTexto(coalesce(ep.[FullName], e.[Name])) + '</xNome><IE>' + isnull(ep.[RegionalIdentity], '') + '</IE></emit>'
            + CASE WHEN a.[BusinessPartnerDestinationID] IS NULL THEN '' ELSE '<dest>'
                + CASE WHEN len(isnull(dc.[FederalIdentity], dp.[FederalIdentity])) > 11 THEN '<CNPJ>' ELSE '<CPF>' END + isnull(dc.[FederalIdentity], isnull(dp.[FederalIdentity], ''))
                + CASE WHEN len(isnull(dc.[FederalIdentity], dp.[FederalIdentity])) > 11 THEN '</CNPJ>' ELSE '</CPF>' END
                + '<xNome>' + dbo.XmlTexto(coalesce(dc.[FullName], dp.[FullName], d.[Name])) + '</xNome></dest>' END
            + @itens + '<total><ICMSTot><vProd>' + convert(varchar(20), isnull(a.[ItensAmount], 0)) + '</vProd><vFrete>' + convert(varchar(20), isnull(a.[FreightAmount], 0))
            + '</vFrete><vDesc>' + convert(varchar(20), isnull(a.[DiscountAmount], 0)) + '</vDesc><vNF>' + convert(varchar(20), isnull(a.[Amount], 0))
            + '</vNF></ICMSTot></total><transp><modFrete>' + isnull(a.[FreightTypeCode], '9') + '</modFrete>'
            + CASE WHEN a.[Carrier] IS NULL THEN '' ELSE '<transporta><xNome>' + dbo.XmlTexto(a.[Carrier]) + '</xNome></transporta>' END
            + '<vol><qVol>' + isnull(a.[VolumeQuantity], '0') + '</qVol><pesoB>' + convert(varchar(20), isnull(a.[GrossWeight], 0)) + '</pesoB></vol></transp>'
            + CASE WHEN a.[Notes] IS NULL THEN '' ELSE '<infAdic><infCpl>' + dbo.XmlTexto(a.[Notes]) + '</infCpl></infAdic>' END
            + '</infNFe></NFe>'
        FROM [Invoice] a
            JOIN [Object] o ON o.[ID] = a.[ID]
            JOIN [Object] e ON e.[ID] = a.[BusinessPartnerOriginID]
            LEFT JOIN [BusinessPartner] ep ON ep.[ID] = a.[BusinessPartnerOriginID]
            LEFT JOIN [Address] ea ON ea.[ID] = ep.[shipToID]
            LEFT JOIN [Object] d ON d.[ID] = a.[BusinessPartnerDestinationID]
            LEFT JOIN [Contact] dc ON dc.[ID] = a.[BusinessPartnerDestinationID]
            LEFT JOIN [BusinessPartner] dp ON dp.[ID] = a.[BusinessPartnerDestinationID]
        WHERE a.[ID] = @notaID
    IF @retornaXml = 1
        SELECT @xml
END
GO

-- ---- Stock movements (romaneios) and the notes of goods-out, goods-in and returns ----------------
-- A romaneio is a StockIO (an [Object] coded as its document) with one StockIOItem per SKU and its quantity in
-- StockIOSKU; a goods-out (SaleInvoice), goods-in (PurchaseInvoice) or sale (RetailTicket) points at it by StockIOID
-- (a sale's returned items by StockIOTrocaID). StockIOPosting keeps what each romaneio has put into the store's stock
-- (CPosicaoEstoque per SKU, CEstoque per product and colour), so that adjusting it again moves only the difference.
CREATE TABLE [StockIOPosting] (
    [StockIOID] uniqueidentifier NULL,
    [SKUID] uniqueidentifier NULL,
    [Qtty] int NULL
);
GO

-- Brings the store's stock to what the romaneio now holds: its quantities out of (goods-out, sale) or into (goods-in,
-- returned items, transit) the stock, nothing once cancelled (StatusCode 0, or its quantities zeroed by
-- Romaneio.CancelRomaneio); less what it had already moved.
CREATE PROCEDURE [dbo].[AdjustEstoqueRomaneio] @stockIOID uniqueidentifier
AS
BEGIN
    DECLARE @lojaID uniqueidentifier, @loja varchar(100), @data datetime, @sinal int, @ativo int, @skuID uniqueidentifier, @quantidade int,
        @produto varchar(100), @cor varchar(100), @corNome varchar(100), @posicao varchar(100), @posicaoNome varchar(100)
    SELECT @lojaID = [BusinessUnitID], @data = coalesce([Date], getdate()), @ativo = CASE WHEN [StatusCode] = '0' THEN 0 ELSE 1 END
        FROM [StockIO] WHERE [ID] = @stockIOID
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Romaneio não encontrado.', 16, 1)
        RETURN
    END
    SELECT @loja = [Code] FROM [Object] WHERE [ID] = @lojaID
    SET @sinal = CASE WHEN EXISTS (SELECT 1 FROM [PurchaseInvoice] WHERE [StockIOID] = @stockIOID)
        OR EXISTS (SELECT 1 FROM [RetailTicket] WHERE [StockIOTrocaID] = @stockIOID)
        OR EXISTS (SELECT 1 FROM [TransitStore] WHERE [StockIOID] = @stockIOID) THEN 1 ELSE -1 END

    DECLARE movimentos CURSOR FOR
        SELECT m.[SKUID], sum(m.[Qtty]) FROM (
                SELECT i.[SKUID], s.[Qtty] * @sinal * @ativo AS [Qtty]
                    FROM [StockIOItem] i JOIN [StockIOSKU] s ON s.[StockIOItemID] = i.[ID]
                    WHERE i.[StockIOID] = @stockIOID
                UNION ALL
                SELECT [SKUID], -[Qtty] FROM [StockIOPosting] WHERE [StockIOID] = @stockIOID) m
            GROUP BY m.[SKUID]
            HAVING sum(m.[Qtty]) <> 0
    OPEN movimentos
    FETCH NEXT FROM movimentos INTO @skuID, @quantidade
    WHILE @@FETCH_STATUS = 0
    BEGIN
        SELECT @produto = NULL, @cor = NULL, @corNome = NULL, @posicao = NULL, @posicaoNome = NULL
        SELECT @produto = coalesce(po.[Code], p.[Code]), @cor = v.[Code], @corNome = v.[Name], @posicao = g.[Code], @posicaoNome = g.[Name]
            FROM [SKU] k
                LEFT JOIN [Product] p ON p.[ID] = k.[ProductID]
                LEFT JOIN [Object] po ON po.[ID] = k.[ProductID]
                LEFT JOIN [ProductVariant] v ON v.[ID] = k.[ProductVariantID]
                LEFT JOIN [GridOfProductItem] g ON g.[ID] = k.[GridOfProductItemID]
            WHERE k.[ID] = @skuID

        UPDATE [CPosicaoEstoque] SET [Quantidade] = coalesce([Quantidade], 0) + @quantidade, [AtualizadoEm] = getdate()
            WHERE [Estoque.Filial.CodigoLoja] = @loja AND [SKU.ID] = @skuID
        IF @@ROWCOUNT = 0
            INSERT INTO [CPosicaoEstoque] ([Estoque.Filial.CodigoLoja], [Estoque.Produto.Codigo], [Estoque.Variante.Codigo], [SKU.ID],
                    [SKU.Produto.Codigo], [SKU.Variante.Codigo], [SKU.Posicao.Codigo], [SKU.Posicao.Nome], [Quantidade], [AtualizadoEm])
                VALUES (@loja, @produto, @cor, @skuID, @produto, @cor, @posicao, @posicaoNome, @quantidade, getdate())

        UPDATE [CEstoque] SET [Quantidade] = coalesce([Quantidade], 0) + @quantidade,
                [UltimaEntrada.Emissao] = CASE WHEN @sinal = 1 THEN @data ELSE [UltimaEntrada.Emissao] END,
                [UltimaSaida.Emissao] = CASE WHEN @sinal = -1 THEN @data ELSE [UltimaSaida.Emissao] END
            WHERE [Filial.CodigoLoja] = @loja AND [Produto.Codigo] = @produto AND [Variante.Codigo] = @cor
        IF @@ROWCOUNT = 0
            INSERT INTO [CEstoque] ([Filial.CodigoLoja], [Produto.Codigo], [Variante.Codigo], [Variante.Nome], [Quantidade], [UltimaEntrada.Emissao], [UltimaSaida.Emissao])
                VALUES (@loja, @produto, @cor, @corNome, @quantidade, CASE WHEN @sinal = 1 THEN @data END, CASE WHEN @sinal = -1 THEN @data END)

        FETCH NEXT FROM movimentos INTO @skuID, @quantidade
    END
    CLOSE movimentos
    DEALLOCATE movimentos

    DELETE FROM [StockIOPosting] WHERE [StockIOID] = @stockIOID
    INSERT INTO [StockIOPosting] ([StockIOID], [SKUID], [Qtty])
        SELECT @stockIOID, i.[SKUID], sum(s.[Qtty]) * @sinal * @ativo
            FROM [StockIOItem] i JOIN [StockIOSKU] s ON s.[StockIOItemID] = i.[ID]
            WHERE i.[StockIOID] = @stockIOID
            GROUP BY i.[SKUID]
END
GO

-- The romaneio of a document: a new one (coded as the document), or the one it has, emptied to be written again; in
-- force (StatusCode 1). The caller writes its StockIOItem rows (SKU, quantity, price) and closes it with CloseRomaneio.
CREATE PROCEDURE [dbo].[OpenRomaneio]
    @romaneioID uniqueidentifier OUTPUT, @lojaID uniqueidentifier, @codigo varchar(100), @nome varchar(100), @data datetime = NULL, @notaID uniqueidentifier = NULL
AS
BEGIN
    IF @romaneioID IS NULL
    BEGIN
        SET @romaneioID = newid()
        INSERT INTO [Object] ([ID], [Code], [Name], [CreatedOn]) VALUES (@romaneioID, @codigo, @nome, getdate())
        INSERT INTO [StockIO] ([ID], [BusinessUnitID], [Date], [InvoiceID], [StatusCode], [TotalQtty], [Total])
            VALUES (@romaneioID, @lojaID, coalesce(@data, getdate()), @notaID, '1', 0, 0)
    END
    ELSE
    BEGIN
        DELETE FROM [StockIOSKU] WHERE [StockIOItemID] IN (SELECT [ID] FROM [StockIOItem] WHERE [StockIOID] = @romaneioID)
        DELETE FROM [StockIOItem] WHERE [StockIOID] = @romaneioID
        UPDATE [StockIO] SET [StatusCode] = '1', [InvoiceID] = coalesce(@notaID, [InvoiceID]) WHERE [ID] = @romaneioID
    END
END
GO

-- The quantities and totals of the romaneio's items, and the stock adjusted to them.
CREATE PROCEDURE [dbo].[CloseRomaneio] @romaneioID uniqueidentifier
AS
BEGIN
    INSERT INTO [StockIOSKU] ([StockIOItemID], [Qtty]) SELECT [ID], [Qtty] FROM [StockIOItem] WHERE [StockIOID] = @romaneioID
    UPDATE [StockIO] SET
            [TotalQtty] = (SELECT coalesce(sum([Qtty]), 0) FROM [StockIOItem] WHERE [StockIOID] = @romaneioID),
            [Total] = (SELECT coalesce(sum([Total]), 0) FROM [StockIOItem] WHERE [StockIOID] = @romaneioID)
        WHERE [ID] = @romaneioID
    EXEC [dbo].[AdjustEstoqueRomaneio] @romaneioID
END
GO

-- A goods-out closed (Saida.SetEncerrada): its romaneio from the sizes of its items (SaleInvoiceSKU), out of the
-- sending store's stock.
CREATE PROCEDURE [dbo].[GenerateRomaneioSaidaPOS] @saidaID uniqueidentifier
AS
BEGIN
    DECLARE @lojaID uniqueidentifier, @romaneioID uniqueidentifier, @codigo varchar(100), @data datetime, @notaID uniqueidentifier
    SELECT @lojaID = a.[BusinessUnitOriginID], @romaneioID = a.[StockIOID], @data = a.[Date], @notaID = a.[InvoiceID], @codigo = o.[Code]
        FROM [SaleInvoice] a JOIN [Object] o ON o.[ID] = a.[ID]
        WHERE a.[ID] = @saidaID
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Saída não encontrada.', 16, 1)
        RETURN
    END
    EXEC [dbo].[OpenRomaneio] @romaneioID OUTPUT, @lojaID, @codigo, 'Romaneio de saída', @data, @notaID
    INSERT INTO [StockIOItem] ([ID], [StockIOID], [SKUID], [Qtty], [Price], [Amount], [Total])
        SELECT newid(), @romaneioID, s.[SKUID], s.[Qtty], convert(numeric(14,2), i.[UnitPrice1]),
                s.[Qtty] * convert(numeric(14,2), i.[UnitPrice1]), s.[Qtty] * convert(numeric(14,2), i.[UnitPrice1])
            FROM [SaleInvoiceItem] i JOIN [SaleInvoiceSKU] s ON s.[SaleInvoiceItemID] = i.[ID]
            WHERE i.[SaleInvoiceID] = @saidaID AND s.[SKUID] IS NOT NULL AND s.[Qtty] > 0
    UPDATE [SaleInvoice] SET [StockIOID] = @romaneioID WHERE [ID] = @saidaID
    EXEC [dbo].[CloseRomaneio] @romaneioID
END
GO

-- A goods-in closed (Entrada.SetEncerrada): its romaneio from the sizes of its items (PurchaseInvoiceSKU), into the
-- receiving store's stock.
CREATE PROCEDURE [dbo].[GenerateRomaneioEntradaPOS] @entradaID uniqueidentifier
AS
BEGIN
    DECLARE @lojaID uniqueidentifier, @romaneioID uniqueidentifier, @codigo varchar(100), @data datetime, @notaID uniqueidentifier
    SELECT @lojaID = a.[BusinessUnitDestinationID], @romaneioID = a.[StockIOID], @data = a.[Date], @notaID = a.[InvoiceID], @codigo = o.[Code]
        FROM [PurchaseInvoice] a JOIN [Object] o ON o.[ID] = a.[ID]
        WHERE a.[ID] = @entradaID
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Entrada não encontrada.', 16, 1)
        RETURN
    END
    EXEC [dbo].[OpenRomaneio] @romaneioID OUTPUT, @lojaID, @codigo, 'Romaneio de entrada', @data, @notaID
    INSERT INTO [StockIOItem] ([ID], [StockIOID], [SKUID], [Qtty], [Price], [Amount], [Total], [PurchaseInvoiceItemID])
        SELECT newid(), @romaneioID, s.[SKUID], s.[Qtty], convert(numeric(14,2), i.[UnitPrice1]),
                s.[Qtty] * convert(numeric(14,2), i.[UnitPrice1]), s.[Qtty] * convert(numeric(14,2), i.[UnitPrice1]), i.[ID]
            FROM [PurchaseInvoiceItem] i JOIN [PurchaseInvoiceSKU] s ON s.[PurchaseInvoiceItemID] = i.[ID]
            WHERE i.[PurchaseInvoiceID] = @entradaID AND s.[SKUID] IS NOT NULL AND s.[Qtty] > 0
    UPDATE [PurchaseInvoice] SET [StockIOID] = @romaneioID WHERE [ID] = @entradaID
    EXEC [dbo].[CloseRomaneio] @romaneioID
END
GO

-- A sale (RetailTicket): the romaneio of what it sold, out of the store's stock (StockIOID), and the one of the items
-- the client brought back (IsChanged), into it (StockIOTrocaID); cancelled items move nothing.
CREATE PROCEDURE [dbo].[GenerateRomaneioVendaVarejo] @vendaID uniqueidentifier
AS
BEGIN
    DECLARE @lojaID uniqueidentifier, @romaneioID uniqueidentifier, @trocaID uniqueidentifier, @codigo varchar(100), @data datetime, @notaID uniqueidentifier
    SELECT @lojaID = a.[BusinessUnitID], @romaneioID = a.[StockIOID], @trocaID = a.[StockIOTrocaID], @data = a.[DateOfIssue], @notaID = a.[InvoiceID], @codigo = o.[Code]
        FROM [RetailTicket] a JOIN [Object] o ON o.[ID] = a.[ID]
        WHERE a.[ID] = @vendaID
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Venda não encontrada.', 16, 1)
        RETURN
    END
    IF @romaneioID IS NOT NULL OR EXISTS (SELECT 1 FROM [RetailTicketItem] WHERE [RetailTicketID] = @vendaID AND coalesce([IsChanged], 0) = 0)
    BEGIN
        EXEC [dbo].[OpenRomaneio] @romaneioID OUTPUT, @lojaID, @codigo, 'Romaneio de venda', @data, @notaID
        INSERT INTO [StockIOItem] ([ID], [StockIOID], [SKUID], [Qtty], [Price], [Amount], [Total])
            SELECT newid(), @romaneioID, [SKUID], [Qtty], [UnitPrice], [Amount], [Amount]
                FROM [RetailTicketItem]
                WHERE [RetailTicketID] = @vendaID AND coalesce([IsChanged], 0) = 0 AND coalesce([IsCancelled], 0) = 0 AND [SKUID] IS NOT NULL AND [Qtty] > 0
        UPDATE [RetailTicket] SET [StockIOID] = @romaneioID WHERE [ID] = @vendaID
        EXEC [dbo].[CloseRomaneio] @romaneioID
    END
    IF @trocaID IS NOT NULL OR EXISTS (SELECT 1 FROM [RetailTicketItem] WHERE [RetailTicketID] = @vendaID AND [IsChanged] = 1)
    BEGIN
        EXEC [dbo].[OpenRomaneio] @trocaID OUTPUT, @lojaID, @codigo, 'Romaneio de troca', @data, NULL
        INSERT INTO [StockIOItem] ([ID], [StockIOID], [SKUID], [Qtty], [Price], [Amount], [Total])
            SELECT newid(), @trocaID, [SKUID], [Qtty], [UnitPrice], [Amount], [Amount]
                FROM [RetailTicketItem]
                WHERE [RetailTicketID] = @vendaID AND [IsChanged] = 1 AND coalesce([IsCancelled], 0) = 0 AND [SKUID] IS NOT NULL AND [Qtty] > 0
        UPDATE [RetailTicket] SET [StockIOTrocaID] = @trocaID WHERE [ID] = @vendaID
        EXEC [dbo].[CloseRomaneio] @trocaID
    END
END
GO

-- A note of the store's company, waiting to be sent (eDocStatusCode 2), with the next number of the series
-- (SequenciaNotaFiscal, as GenerateNotaFiscalConsignacao takes it); the caller writes its items and totals
-- (TotalizeNotaFiscal).
CREATE PROCEDURE [dbo].[InsertNotaFiscal]
    @notaID uniqueidentifier OUTPUT, @empresaID uniqueidentifier, @serie varchar(10), @natureza varchar(10), @entrada bit,
    @origemID uniqueidentifier, @destinoID uniqueidentifier, @clienteID uniqueidentifier, @nome varchar(100),
    @frete numeric(14,2) = 0, @volumes varchar(10) = NULL, @notas varchar(max) = NULL
AS
BEGIN
    DECLARE @serieNFID uniqueidentifier, @sequenciaID uniqueidentifier, @numero int
    SELECT TOP 1 @serieNFID = [ID] FROM [CSerieNF] WHERE [Codigo] = @serie
    IF @serieNFID IS NULL
    BEGIN
        RAISERROR('Série de nota fiscal não encontrada.', 16, 1)
        RETURN
    END
    EXEC [dbo].[GetNextNumeroNotaFiscal] @empresaID, @serieNFID, @numero OUTPUT

    SET @notaID = newid()
    INSERT INTO [Object] ([ID], [Code], [Name], [CreatedOn]) VALUES (@notaID, convert(varchar(16), @numero), @nome, getdate())
    INSERT INTO [Invoice] ([ID], [InvoiceSerieID], [InvoiceSerieCode], [DateOfIssue], [MovementDate], [CustomerID],
            [BusinessPartnerOriginID], [BusinessPartnerDestinationID], [TaxOperationID], [IOTypeCode], [FreightAmount], [VolumeQuantity], [Notes],
            [IsCancelled], [IsDraft], [IsPrinted], [eDocStatusCode])
        VALUES (@notaID, @serieNFID, @serie, getdate(), getdate(), @clienteID, @origemID, @destinoID,
            (SELECT TOP 1 [ID] FROM [CNaturezaOperacao] WHERE [Codigo] = @natureza), CASE WHEN @entrada = 1 THEN 'E' ELSE 'S' END,
            coalesce(@frete, 0), coalesce(nullif(@volumes, ''), '0'), @notas, 0, 0, 0, 2)
END
GO

CREATE PROCEDURE [dbo].[TotalizeNotaFiscal] @notaID uniqueidentifier
AS
BEGIN
    UPDATE [Invoice] SET
            [Quantity] = (SELECT convert(int, coalesce(sum([Quantity]), 0)) FROM [InvoiceItem] WHERE [InvoiceID] = @notaID),
            [ItensAmount] = (SELECT coalesce(sum([Amount]), 0) FROM [InvoiceItem] WHERE [InvoiceID] = @notaID),
            [Amount] = (SELECT coalesce(sum([Amount]), 0) FROM [InvoiceItem] WHERE [InvoiceID] = @notaID) + coalesce([FreightAmount], 0)
        WHERE [ID] = @notaID
END
GO

-- The note of a goods-out (Saida.GerarNotaSaida: transfer to another store, return to a supplier) or of a consumable
-- sent (Consumivel.GerarNotaConsumivel): from the sending store to the destination (store, supplier or client), the
-- items by size (SaleInvoiceSKU, else the item), freight and volumes; the goods-out (and its romaneio) then point at
-- it. A goods-out with a note not cancelled gets no second one. Gives the note's ID.
CREATE PROCEDURE [dbo].[GenerateNotaFiscalTransferencia]
    @saidaID uniqueidentifier, @serie varchar(10), @natureza varchar(10), @transportadora varchar(36) = NULL, @pesoBruto varchar(20) = NULL,
    @pesoLiquido varchar(20) = NULL, @tipoFrete varchar(10) = NULL, @volumes varchar(10) = NULL, @informacaoAdicional varchar(max) = NULL,
    @frete varchar(20) = NULL, @indicaPresencial varchar(10) = NULL, @consumivel bit = 0
AS
BEGIN
    DECLARE @lojaID uniqueidentifier, @destinoID uniqueidentifier, @clienteID uniqueidentifier, @notaAtualID uniqueidentifier, @notaID uniqueidentifier
    SELECT @lojaID = [BusinessUnitOriginID], @destinoID = coalesce([BusinessPartnerDestinationID], [CONSUMERID]), @clienteID = [CONSUMERID],
            @notaAtualID = [InvoiceID]
        FROM [SaleInvoice] WHERE [ID] = @saidaID
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Saída não encontrada.', 16, 1)
        RETURN
    END
    IF EXISTS (SELECT 1 FROM [Invoice] WHERE [ID] = @notaAtualID AND coalesce([IsCancelled], 0) = 0)
    BEGIN
        RAISERROR('A saída já tem nota fiscal.', 16, 1)
        RETURN
    END
    EXEC [dbo].[InsertNotaFiscal] @notaID OUTPUT, @lojaID, @serie, @natureza, 0, @lojaID, @destinoID, @clienteID, 'Nota fiscal de saída',
        @frete, @volumes, @informacaoAdicional
    INSERT INTO [InvoiceItem] ([ID], [InvoiceID], [Sequence], [SKUID], [ProductVariantID], [Quantity], [UnitPrice], [Amount])
        SELECT newid(), @notaID, row_number() OVER (ORDER BY i.[ID], s.[ID]), s.[SKUID], i.[ProductVariantID], coalesce(s.[Qtty], i.[Qtty]),
                convert(numeric(14,2), i.[UnitPrice1]), coalesce(s.[Qtty], i.[Qtty]) * convert(numeric(14,2), i.[UnitPrice1])
            FROM [SaleInvoiceItem] i LEFT JOIN [SaleInvoiceSKU] s ON s.[SaleInvoiceItemID] = i.[ID]
            WHERE i.[SaleInvoiceID] = @saidaID AND coalesce(s.[Qtty], i.[Qtty]) > 0
    EXEC [dbo].[TotalizeNotaFiscal] @notaID
    UPDATE [SaleInvoice] SET [InvoiceID] = @notaID, [invoicecode] = (SELECT [Code] FROM [Object] WHERE [ID] = @notaID), [InvoiceSerieCode] = @serie,
            [SHIPPERID] = coalesce(convert(uniqueidentifier, nullif(@transportadora, '')), [SHIPPERID])
        WHERE [ID] = @saidaID
    UPDATE [StockIO] SET [InvoiceID] = @notaID WHERE [ID] = (SELECT [StockIOID] FROM [SaleInvoice] WHERE [ID] = @saidaID)
    SELECT @notaID
END
GO

-- The note of a consumable received (Consumivel.GerarNotaConsumivel, a PurchaseInvoice): the store issues it (the
-- store is BusinessPartnerOriginID there, else BusinessUnitDestinationID), from the other party into the store.
CREATE PROCEDURE [dbo].[GenerateNotaFiscalEntrada]
    @entradaID uniqueidentifier, @serie varchar(10), @natureza varchar(10), @transportadora varchar(36) = NULL, @pesoBruto varchar(20) = NULL,
    @pesoLiquido varchar(20) = NULL, @tipoFrete varchar(10) = NULL, @volumes varchar(10) = NULL, @informacaoAdicional varchar(max) = NULL,
    @frete varchar(20) = NULL, @indicaPresencial varchar(10) = NULL, @consumivel bit = 0
AS
BEGIN
    DECLARE @lojaID uniqueidentifier, @origemID uniqueidentifier, @clienteID uniqueidentifier, @notaAtualID uniqueidentifier, @notaID uniqueidentifier
    SELECT @lojaID = CASE WHEN bu.[ID] IS NOT NULL THEN a.[BusinessPartnerOriginID] ELSE a.[BusinessUnitDestinationID] END,
            @origemID = coalesce(CASE WHEN bu.[ID] IS NOT NULL THEN a.[BusinessUnitDestinationID] ELSE a.[BusinessPartnerOriginID] END, a.[CONSUMERID]),
            @clienteID = a.[CONSUMERID], @notaAtualID = a.[InvoiceID]
        FROM [PurchaseInvoice] a LEFT JOIN [BusinessUnit] bu ON bu.[ID] = a.[BusinessPartnerOriginID]
        WHERE a.[ID] = @entradaID
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Entrada não encontrada.', 16, 1)
        RETURN
    END
    IF EXISTS (SELECT 1 FROM [Invoice] WHERE [ID] = @notaAtualID AND coalesce([IsCancelled], 0) = 0)
    BEGIN
        RAISERROR('A entrada já tem nota fiscal.', 16, 1)
        RETURN
    END
    EXEC [dbo].[InsertNotaFiscal] @notaID OUTPUT, @lojaID, @serie, @natureza, 1, @origemID, @lojaID, @clienteID, 'Nota fiscal de entrada',
        @frete, @volumes, @informacaoAdicional
    INSERT INTO [InvoiceItem] ([ID], [InvoiceID], [Sequence], [SKUID], [ProductVariantID], [Quantity], [UnitPrice], [Amount])
        SELECT newid(), @notaID, row_number() OVER (ORDER BY i.[ID], s.[ID]), s.[SKUID], i.[ProductVariantID], coalesce(s.[Qtty], i.[Qtty]),
                convert(numeric(14,2), i.[UnitPrice1]), coalesce(s.[Qtty], i.[Qtty]) * convert(numeric(14,2), i.[UnitPrice1])
            FROM [PurchaseInvoiceItem] i LEFT JOIN [PurchaseInvoiceSKU] s ON s.[PurchaseInvoiceItemID] = i.[ID]
            WHERE i.[PurchaseInvoiceID] = @entradaID AND coalesce(s.[Qtty], i.[Qtty]) > 0
    EXEC [dbo].[TotalizeNotaFiscal] @notaID
    UPDATE [PurchaseInvoice] SET [InvoiceID] = @notaID, [invoicecode] = (SELECT [Code] FROM [Object] WHERE [ID] = @notaID), [InvoiceSerieCode] = @serie,
            [SHIPPERID] = coalesce(convert(uniqueidentifier, nullif(@transportadora, '')), [SHIPPERID])
        WHERE [ID] = @entradaID
    UPDATE [StockIO] SET [InvoiceID] = @notaID WHERE [ID] = (SELECT [StockIOID] FROM [PurchaseInvoice] WHERE [ID] = @entradaID)
    SELECT @notaID
END
GO

-- The return note of items a client brought back (NFeDevolucao.EmitirNota): @ItemTrocaID is the returned item
-- (RetailTicketItem, POS.NFETrocaPorItem) or the sale (RetailTicket) whose returned items go together. From the client
-- into the store, series POS.SerieNFETroca and nature POS.NaturezaTrocaNFe, referring to the keys of the sale notes
-- the items came from (changedkeyreferenced); the items then point at it (ChangedInvoiceID). Items that have their
-- note already give that one (it is sent again). Gives the note's ID.
CREATE PROCEDURE [dbo].[GenerateNotaFiscalVendaTroca] @ItemTrocaID uniqueidentifier
AS
BEGIN
    DECLARE @vendaID uniqueidentifier, @lojaID uniqueidentifier, @clienteID uniqueidentifier, @notaID uniqueidentifier,
        @serie varchar(10), @natureza varchar(10)
    SELECT @vendaID = [RetailTicketID] FROM [RetailTicketItem] WHERE [ID] = @ItemTrocaID
    SELECT @lojaID = [BusinessUnitID], @clienteID = [CustomerID] FROM [RetailTicket] WHERE [ID] = coalesce(@vendaID, @ItemTrocaID)
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Venda não encontrada.', 16, 1)
        RETURN
    END
    SELECT TOP 1 @notaID = [ChangedInvoiceID] FROM [RetailTicketItem]
        WHERE ([ID] = @ItemTrocaID OR [RetailTicketID] = @ItemTrocaID) AND [IsChanged] = 1 AND coalesce([IsCancelled], 0) = 0 AND [ChangedInvoiceID] IS NOT NULL
    IF @notaID IS NOT NULL
    BEGIN
        SELECT @notaID
        RETURN
    END
    IF NOT EXISTS (SELECT 1 FROM [RetailTicketItem] WHERE ([ID] = @ItemTrocaID OR [RetailTicketID] = @ItemTrocaID) AND [IsChanged] = 1 AND coalesce([IsCancelled], 0) = 0)
    BEGIN
        RAISERROR('Nenhum item trocado para a nota de devolução.', 16, 1)
        RETURN
    END
    SELECT @serie = [Value] FROM [Parameter] WHERE [Name] = 'POS.SerieNFETroca'
    SELECT @natureza = [Value] FROM [Parameter] WHERE [Name] = 'POS.NaturezaTrocaNFe'
    EXEC [dbo].[InsertNotaFiscal] @notaID OUTPUT, @lojaID, @serie, @natureza, 1, @clienteID, @lojaID, @clienteID, 'Devolução de venda'
    INSERT INTO [InvoiceItem] ([ID], [InvoiceID], [Sequence], [SKUID], [ProductVariantID], [Quantity], [UnitPrice], [Amount])
        SELECT newid(), @notaID, row_number() OVER (ORDER BY t.[Sequence], t.[ID]), t.[SKUID], k.[ProductVariantID], t.[Qtty], t.[UnitPrice],
                coalesce(t.[Amount], t.[Qtty] * t.[UnitPrice])
            FROM [RetailTicketItem] t LEFT JOIN [SKU] k ON k.[ID] = t.[SKUID]
            WHERE (t.[ID] = @ItemTrocaID OR t.[RetailTicketID] = @ItemTrocaID) AND t.[IsChanged] = 1 AND coalesce(t.[IsCancelled], 0) = 0
    INSERT INTO [InvoiceReference] ([InvoiceID], [InvoiceKey])
        SELECT DISTINCT @notaID, [changedkeyreferenced] FROM [RetailTicketItem]
            WHERE ([ID] = @ItemTrocaID OR [RetailTicketID] = @ItemTrocaID) AND [IsChanged] = 1 AND coalesce([IsCancelled], 0) = 0
                AND coalesce([changedkeyreferenced], '') <> ''
    UPDATE [RetailTicketItem] SET [ChangedInvoiceID] = @notaID
        WHERE ([ID] = @ItemTrocaID OR [RetailTicketID] = @ItemTrocaID) AND [IsChanged] = 1 AND coalesce([IsCancelled], 0) = 0
    EXEC [dbo].[TotalizeNotaFiscal] @notaID
    SELECT @notaID
END
GO

-- A consignment closed with what stayed with the client (Consignacao.ConverterConsignacao, Reserva.ConverterReserva):
-- its items become a pre-sale order (RetailOrder, TipoPedido.PreVenda, Concluído: waiting at the cash register) of the
-- consignment's store, client, seller and price table, numbered as Pedido.GetNextPed numbers the store's orders (the
-- sequence and code mask of the orders' class). Gives the order's number; nothing stayed, no order.
CREATE PROCEDURE [dbo].[ConvertConsignment] @consignmentID uniqueidentifier
AS
BEGIN
    DECLARE @lojaID uniqueidentifier, @clienteID uniqueidentifier, @vendedorID uniqueidentifier, @tabelaID uniqueidentifier,
        @pedidoID uniqueidentifier, @codigo varchar(36), @sequencia int, @mascara varchar(36), @digitos int
    SELECT @lojaID = [BusinessUnitID], @clienteID = [CustomerID], @vendedorID = [SellerID], @tabelaID = [PriceTableID]
        FROM [Consignment] WHERE [ID] = @consignmentID
    IF @lojaID IS NULL
    BEGIN
        RAISERROR('Consignação não encontrada.', 16, 1)
        RETURN
    END
    IF NOT EXISTS (SELECT 1 FROM [consignmentitem] WHERE [consignmentid] = @consignmentID AND [Quantity] > 0)
        RETURN

    SELECT @sequencia = coalesce([Sequence], 0) + 1, @mascara = [codemask] FROM [class] WHERE [ID] = '836653D2-EB85-4731-A1CD-D2F6F1869B3F'
    IF @sequencia IS NULL
        SELECT @sequencia = coalesce(max(convert(int, o.[Code])), 0) + 1
            FROM [RetailOrder] r JOIN [Object] o ON o.[ID] = r.[ID] WHERE isnumeric(o.[Code]) = 1
    ELSE
        UPDATE [class] SET [Sequence] = @sequencia WHERE [ID] = '836653D2-EB85-4731-A1CD-D2F6F1869B3F'
    -- the mask's zeros after the index ('{0:00000000}'): as many digits; no mask, eight
    SET @digitos = CASE WHEN @mascara IS NULL THEN 8 ELSE len(@mascara) - len(replace(@mascara, '0', '')) - 1 END
    SET @codigo = CASE WHEN @digitos > 0 THEN right(replicate('0', @digitos) + convert(varchar(12), @sequencia), @digitos) ELSE convert(varchar(12), @sequencia) END

    SET @pedidoID = newid()
    INSERT INTO [Object] ([ID], [ClassID], [Code], [Name], [Description], [CreatedOn], [ModifiedOn])
        VALUES (@pedidoID, '836653D2-EB85-4731-A1CD-D2F6F1869B3F', @codigo, @codigo, 'Consignação ' + (SELECT [Code] FROM [Object] WHERE [ID] = @consignmentID), getdate(), getdate())
    INSERT INTO [RetailOrder] ([ID], [TypeCode], [BusinessUnitID], [CustomerID], [SellerID], [PriceTableID], [TotalQtty], [CancelledQtty],
            [Subtotal], [Total], [TotalDiscount], [DiscountRate], [ChangeQtty], [ChangeAmount], [PaidAmount], [StatusCode], [StartedOn], [DateOfIssue], [IsAutoNumber])
        SELECT @pedidoID, '7', @lojaID, @clienteID, @vendedorID, @tabelaID, sum([Quantity]), 0,
                sum([Amount]), sum([Amount]), '0', 0, 0, 0, 0, '1', getdate(), convert(varchar(10), getdate(), 120), 1
            FROM [consignmentitem] WHERE [consignmentid] = @consignmentID AND [Quantity] > 0
    INSERT INTO [RetailOrderItem] ([ID], [RetailOrderID], [Sequence], [SKUID], [Qtty], [UnitPrice], [NetPrice], [Amount], [SellerID],
            [DiscountRate], [IsCancelled], [IsChanged])
        SELECT newid(), @pedidoID, convert(varchar(10), row_number() OVER (ORDER BY [ID])), [SKUID], [Quantity], [UnitPrice], [UnitPrice], [Amount], @vendedorID,
                0, 0, 0
            FROM [consignmentitem] WHERE [consignmentid] = @consignmentID AND [Quantity] > 0
    SELECT @codigo
END
GO

-- The taxes of the items of a consumable's note (Consumivel.GetImpostoValores): @consumivelID is the consumable
-- (SaleInvoice or PurchaseInvoice) or its note; each tax of each item (CImpostoItemNotaFiscal of its CItemNotaFiscal),
-- the item by print sequence and size position, with its rate (the item's, else the tax's standard one), base and value.
CREATE PROCEDURE [dbo].[LX_CONSUMIVEL_IMPOSTOS] @consumivelID uniqueidentifier
AS
BEGIN
    DECLARE @notaID uniqueidentifier
    SELECT @notaID = [InvoiceID] FROM [SaleInvoice] WHERE [ID] = @consumivelID
    IF @notaID IS NULL
        SELECT @notaID = [InvoiceID] FROM [PurchaseInvoice] WHERE [ID] = @consumivelID
    SET @notaID = coalesce(@notaID, @consumivelID)
    SELECT b.[NotaFiscal.Codigo] AS [codigo], a.[Imposto.Nome] AS [nome_imposto], b.[Sequencia] AS [item_impressao],
            b.[Posicao.Codigo] AS [sub_item_tamanho], a.[Imposto.Codigo] AS [id_imposto],
            coalesce(nullif(a.[AliquotaBase], 0), a.[Aliquota], c.[AliquotaPadrao]) AS [taxa_imposto],
            CASE WHEN coalesce(a.[Valor], 0) > 0 THEN 1 ELSE 0 END AS [incidencia], a.[Valor] AS [valor_imposto], a.[BaseCalculo] AS [base_imposto]
        FROM [CImpostoItemNotaFiscal] a
            JOIN [CItemNotaFiscal] b ON b.[ID] = a.[Item.ID]
            LEFT JOIN [CImposto] c ON c.[ID] = a.[Imposto.ID]
        WHERE b.[NotaFiscal.ID] = @notaID
        ORDER BY b.[Sequencia], b.[Posicao.Codigo], a.[Imposto.Codigo]
END
GO
