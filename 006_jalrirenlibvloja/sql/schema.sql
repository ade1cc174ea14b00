-- Schema of the store ERP database the jalriren.libvloja layer reads (Nativo=false).
-- Plainest T-SQL: the tables and columns the layer's queries use, with SQL Server types.
-- Seeded from a static scan of the layer's SQL; keys, indexes and most defaults are left out.
-- Where a bare column in a join could belong to several tables, it was placed in one of them.
-- An empty database: the SQL Server stand-in (stubs/SqlServerStandIn) runs this script when the SQLite
-- file named by the connection string does not exist yet and the connection string has
-- "Schema=<path of this file>"; or call SqlServerStandInFactory.CreateDatabase(file, thisScript).

CREATE TABLE [ACESSO_TERMINAL] (
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [ADMINISTRADORAS_CARTAO] (
    [ACEITA_PARCELAMENTO] bit NULL,
    [ADMINISTRADORA] varchar(25) NULL,
    [Cartao_Pre_Parcelas] int NULL,
    [CODIGO_ADMINISTRADORA] varchar(25) NULL,
    [CodigoBandeira] varchar(25) NULL,
    [CodigoOperadora] varchar(25) NULL,
    [CodigoRede] varchar(25) NULL,
    [COD_CREDENCIADORA] varchar(25) NULL,
    [COD_REDE_CONTROLADORA] varchar(25) NULL,
    [CriadoEm] datetime NULL,
    [ID] uniqueidentifier NULL,
    [INATIVO] bit NULL,
    [LX_COD_ADMINISTRADORA] varchar(25) NULL,
    [Tipo_Cartao] int NULL
);

-- The card operators kept by the store (OperadoraCartao): the same store as ADMINISTRADORAS_CARTAO, under the
-- names the operator screen writes (a view over the table takes its INSERTs).
GO
CREATE VIEW [Administradoras] AS
    SELECT ID, CodigoOperadora, CodigoRede, CodigoBandeira, Tipo_Cartao AS TipoCartao, ACEITA_PARCELAMENTO AS AceitaParcelamento, CriadoEm
        FROM [ADMINISTRADORAS_CARTAO]
GO

CREATE TABLE [ADMINISTRADORA_TIPONSU] (
    [CODIGO_ADMINISTRADORA] varchar(100) NULL,
    [TIPO_NSU] int NULL
);

CREATE TABLE [AuthenticationCRM] (
    [ID] int NULL
);

CREATE TABLE [CADASTRO_CLI_FOR] (
    [BAIRRO] varchar(100) NULL,
    [CEP] varchar(100) NULL,
    [CGC_CPF] varchar(100) NULL,
    [CIDADE] varchar(100) NULL,
    [clifor] varchar(100) NULL,
    [COD_CLIFOR] varchar(100) NULL,
    [COD_MUNICIPIO_IBGE] varchar(100) NULL,
    [COMPLEMENTO] varchar(100) NULL,
    [DDD1] varchar(100) NULL,
    [ENDERECO] varchar(100) NULL,
    [INATIVO] bit NULL,
    [INDICA_CLIENTE] bit NULL,
    [INDICA_FORNECEDOR] bit NULL,
    [NOME_CLIFOR] varchar(100) NULL,
    [Numero] varchar(100) NULL,
    [PAIS] varchar(100) NULL,
    [RAZAO_SOCIAL] varchar(100) NULL,
    [RG_IE] varchar(100) NULL,
    [TELEFONE1] varchar(100) NULL,
    [UF] varchar(100) NULL
);

CREATE TABLE [CADASTRO_ITEM_FISCAL] (
    [CLASSIF_FISCAL] varchar(100) NULL,
    [CODIGO_ITEM] varchar(100) NULL,
    [INDICADOR_CFOP] int NULL,
    [UNIDADE] varchar(100) NULL
);

CREATE TABLE [campanha] (
    [Ativa] varchar(100) NULL,
    [Codigo] varchar(100) NULL,
    [ConsumidoresNotificados] varchar(100) NULL,
    [CriadoEm] datetime NULL,
    [CriadoPorID] varchar(100) NULL,
    [DataInicio] datetime NULL,
    [DataTermino] datetime NULL,
    [EnvioEmail] varchar(100) NULL,
    [EnvioSMS] varchar(100) NULL,
    [Foto] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ModificadoEm] varchar(100) NULL,
    [ModificadoPorID] varchar(100) NULL,
    [Nome] varchar(100) NULL,
    [NotificarEm] varchar(100) NULL,
    [Regras] varchar(100) NULL,
    [Restrita] varchar(100) NULL,
    [SubTitulo] varchar(100) NULL,
    [Texto] varchar(100) NULL,
    [TextoNotificacao] varchar(100) NULL,
    [TipoCredito] varchar(100) NULL,
    [Url] varchar(100) NULL,
    [ValorNivel1] numeric(14,2) NULL,
    [ValorNivel2] numeric(14,2) NULL,
    [ValorNivel3] numeric(14,2) NULL,
    [ValorNivel4] numeric(14,2) NULL,
    [ValorNivel5] numeric(14,2) NULL
);

CREATE TABLE [CEST_NCM] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ID_CEST] varchar(100) NULL,
    [ID_NCM] varchar(100) NULL
);

CREATE TABLE [Cliente] (
    [ClienteVarejo] varchar(100) NULL,
    [CodigoCliente] varchar(100) NULL,
    [CPF] varchar(100) NULL,
    [EMAIL] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [CLIENTES_VAREJO] (
    [ANIVERSARIO] datetime NULL,
    [APELIDO] varchar(100) NULL,
    [BAIRRO] varchar(100) NULL,
    [CADASTRAMENTO] datetime NULL,
    [CARTAO_AFINIDADE] varchar(100) NULL,
    [CELULAR] varchar(100) NULL,
    [CEP] varchar(100) NULL,
    [CIDADE] varchar(100) NULL,
    [CLIENTE_VAREJO] varchar(100) NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_CONTATO] varchar(100) NULL,
    [COMPLEMENTO] varchar(100) NULL,
    [CPF_CGC] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DDD] varchar(100) NULL,
    [DDD_CELULAR] varchar(100) NULL,
    [DDD_FAX] varchar(100) NULL,
    [EMAIL] varchar(100) NULL,
    [ENDERECO] varchar(100) NULL,
    [ESTADO_CIVIL] varchar(100) NULL,
    [FAX] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [INATIVO] bit NULL,
    [Numero] varchar(100) NULL,
    [OBS] varchar(max) NULL,
    [PAIS] varchar(100) NULL,
    [PARTICIPA_FIDELIDADE] bit NULL,
    [PF_PJ] varchar(100) NULL,
    [PROFISSAO] varchar(100) NULL,
    [RG_IE] varchar(100) NULL,
    [SEXO] varchar(100) NULL,
    [STATUS_CADASTRO] int NULL,
    [TELEFONE] varchar(100) NULL,
    [TIPO_LOGRADOURO] varchar(100) NULL,
    [TIPO_TELEFONE] varchar(100) NULL,
    [TIPO_VAREJO] varchar(100) NULL,
    [UF] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [CLIENTE_VAR_TIPOS] (
    [TIPO_VAREJO] varchar(100) NULL
);

CREATE TABLE [CLUSTER] (
    [CriadoEm] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL
);

CREATE TABLE [COLECOES] (
    [COLECAO] varchar(100) NULL,
    [DESC_COLECAO] varchar(100) NULL
);

CREATE TABLE [CONFERENCIA_CEGA_LANCAMENTOS] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_LANCAMENTO] varchar(100) NULL,
    [divergencia] varchar(100) NULL,
    [ENTRADA_CAIXA] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [LANCAMENTO] varchar(100) NULL,
    [SAIDA_CAIXA] numeric(14,2) NULL,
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
    [DESCRICAO] varchar(100) NULL,
    [Identificador] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [CONSUMIVEIS_NOTA_FISCAL_REFERENCIA] (
    [CHAVE_NFE_REF] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CONSUMIVEL_ID] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NF_NUMERO] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL
);

CREATE TABLE [Consumivel] (
    [CHAVE_NFE] varchar(100) NULL,
    [CLIENTE_VAREJO_DESTINATARIO] varchar(100) NULL,
    [DATA_BAIXA_PEDIDO] datetime NULL,
    [DATA_CONFERIDA] datetime NULL,
    [DATA_SAIDA] datetime NULL,
    [DESC_TIPO_ENTRADA_SAIDA] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [ENTRADA_CANCELADA] bit NULL,
    [ENTRADA_CONFERIDA] bit NULL,
    [ENTRADA_SAIDA] varchar(100) NULL,
    [ENTRADA_SAIDA_ENCERRADA] bit NULL,
    [ESPECIE_SERIE] varchar(100) NULL,
    [FATOR_PRECO] int NULL,
    [FILIAL] varchar(100) NULL,
    [FILIAL_DESTINATARIO] varchar(100) NULL,
    [FOR_CLI_ATACADO_DESTINATARIO] varchar(100) NULL,
    [FRETE] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IndicaPresencial] bit NULL,
    [LX_STATUS] varchar(100) NULL,
    [NATUREZA] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [PEDIDO_STATUS_LOJA] int NULL,
    [PESO] numeric(14,2) NULL,
    [QTDE_CONFERIDA_CONFERIDA] numeric(14,2) NULL,
    [QTDE_TOTAL] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [STATUS_TRANSITO] varchar(100) NULL,
    [TIPO_FRETE] varchar(100) NULL,
    [TRANSPORTADORA] varchar(100) NULL,
    [VALOR_NAO_CONFERIDO] numeric(14,2) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL,
    [VOLUMES] int NULL
);

CREATE TABLE [CONTATO_ENDERECO] (
    [BAIRRO] varchar(100) NULL,
    [CEP] varchar(100) NULL,
    [CIDADE] varchar(100) NULL,
    [CODIGO_CONTATO] varchar(100) NULL,
    [COMPLEMENTO] varchar(100) NULL,
    [DESC_ENDERECO] varchar(100) NULL,
    [ID_ENDERECO] int NULL,
    [LOGRADOURO] varchar(100) NULL,
    [Numero] varchar(100) NULL,
    [PAIS] varchar(100) NULL,
    [PRINCIPAL] varchar(100) NULL,
    [UF] varchar(100) NULL
);

CREATE TABLE [CONTROLE_LEMBRAR_SENHA] (
    [Codigo] varchar(100) NULL,
    [DATA_ENVIO] datetime NULL,
    [EFETIVADO] varchar(100) NULL,
    [HASH] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [CORES_BASICAS] (
    [COR] varchar(100) NULL,
    [DESC_COR] varchar(100) NULL
);

CREATE TABLE [CREDENCIADORA_CARTAO] (
    [CNPJ_CREDENCIADORA] varchar(100) NULL,
    [COD_CREDENCIADORA] varchar(100) NULL,
    [INATIVO] bit NULL,
    [NOME_CREDENCIADORA] varchar(100) NULL
);

CREATE TABLE [CTB_ESPECIE_SERIE] (
    [DESC_ESPECIE_SERIE] varchar(100) NULL,
    [ESPECIE_SERIE] varchar(100) NULL,
    [NUMERO_MODELO_FISCAL] varchar(100) NULL
);

CREATE TABLE [CTB_EXCECAO_IMPOSTO] (
    [CCLASSTRIB] varchar(100) NULL,
    [CST_IBS_CBS] varchar(100) NULL,
    [DESC_EXCECAO] varchar(100) NULL,
    [ID_EXCECAO_IMPOSTO] int NULL,
    [RED_ALIQUOTA_CBS_IBS] numeric(14,2) NULL
);

CREATE TABLE [CTB_EXCECAO_IMPOSTO_ITEM] (
    [ID_EXCECAO_IMPOSTO] int NULL,
    [ID_IMPOSTO] int NULL,
    [red_aliquota_cbs_ibs] numeric(14,2) NULL,
    [SITUACAO_TRIBUTARIA] varchar(100) NULL,
    [SUB_ITEM_SPED] varchar(100) NULL
);

CREATE TABLE [CTB_LX_IMPOSTO_TIPO] (
    [ALIQUOTA] numeric(14,2) NULL,
    [ID_IMPOSTO] int NULL,
    [IMPOSTO] varchar(100) NULL,
    [nome_tecnico] varchar(100) NULL
);

CREATE TABLE [CTB_LX_TIPO_OPERACAO] (
    [CTB_TIPO_OPERACAO] varchar(100) NULL,
    [desc_tipo_operacao] varchar(100) NULL,
    [INATIVO] bit NULL,
    [INDICA_ENTRADA_SAIDA] bit NULL,
    [TIPO_OPERACAO] varchar(100) NULL
);

CREATE TABLE [ESTOQUE_PRODUTOS] (
    [COR_PRODUTO] varchar(10) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [ES1] varchar(100) NULL,
    [ES10] varchar(100) NULL,
    [ES11] varchar(100) NULL,
    [ES12] varchar(100) NULL,
    [ES13] varchar(100) NULL,
    [ES14] varchar(100) NULL,
    [ES15] varchar(100) NULL,
    [ES16] varchar(100) NULL,
    [ES17] varchar(100) NULL,
    [ES18] varchar(100) NULL,
    [ES19] varchar(100) NULL,
    [ES2] varchar(100) NULL,
    [ES20] varchar(100) NULL,
    [ES21] varchar(100) NULL,
    [ES22] varchar(100) NULL,
    [ES23] varchar(100) NULL,
    [ES24] varchar(100) NULL,
    [ES25] varchar(100) NULL,
    [ES26] varchar(100) NULL,
    [ES27] varchar(100) NULL,
    [ES28] varchar(100) NULL,
    [ES29] varchar(100) NULL,
    [ES3] varchar(100) NULL,
    [ES30] varchar(100) NULL,
    [ES31] varchar(100) NULL,
    [ES32] varchar(100) NULL,
    [ES33] varchar(100) NULL,
    [ES34] varchar(100) NULL,
    [ES35] varchar(100) NULL,
    [ES36] varchar(100) NULL,
    [ES37] varchar(100) NULL,
    [ES38] varchar(100) NULL,
    [ES39] varchar(100) NULL,
    [ES4] varchar(100) NULL,
    [ES40] varchar(100) NULL,
    [ES41] varchar(100) NULL,
    [ES42] varchar(100) NULL,
    [ES43] varchar(100) NULL,
    [ES44] varchar(100) NULL,
    [ES45] varchar(100) NULL,
    [ES46] varchar(100) NULL,
    [ES47] varchar(100) NULL,
    [ES48] varchar(100) NULL,
    [ES5] varchar(100) NULL,
    [ES6] varchar(100) NULL,
    [ES7] varchar(100) NULL,
    [ES8] varchar(100) NULL,
    [ES9] varchar(100) NULL,
    [ESTOQUE] int NULL,
    [FILIAL] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [ULTIMA_ENTRADA] varchar(100) NULL,
    [ULTIMA_SAIDA] varchar(100) NULL
);

CREATE TABLE [ESTOQUE_SUGESTAO_PRODUTO] (
    [COR_PRODUTO] varchar(10) NULL,
    [DATA_EMISSAO_SAIDA] datetime NULL,
    [DESC_SUGESTAO] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [FILIAL_DESTINO] varchar(100) NULL,
    [LANCADO_LOJA] bit NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE] int NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [SA_1] varchar(100) NULL,
    [SA_10] varchar(100) NULL,
    [SA_11] varchar(100) NULL,
    [SA_12] varchar(100) NULL,
    [SA_13] varchar(100) NULL,
    [SA_14] varchar(100) NULL,
    [SA_15] varchar(100) NULL,
    [SA_16] varchar(100) NULL,
    [SA_17] varchar(100) NULL,
    [SA_18] varchar(100) NULL,
    [SA_19] varchar(100) NULL,
    [SA_2] varchar(100) NULL,
    [SA_20] varchar(100) NULL,
    [SA_21] varchar(100) NULL,
    [SA_22] varchar(100) NULL,
    [SA_23] varchar(100) NULL,
    [SA_24] varchar(100) NULL,
    [SA_25] varchar(100) NULL,
    [SA_26] varchar(100) NULL,
    [SA_27] varchar(100) NULL,
    [SA_28] varchar(100) NULL,
    [SA_29] varchar(100) NULL,
    [SA_3] varchar(100) NULL,
    [SA_30] varchar(100) NULL,
    [SA_31] varchar(100) NULL,
    [SA_32] varchar(100) NULL,
    [SA_33] varchar(100) NULL,
    [SA_34] varchar(100) NULL,
    [SA_35] varchar(100) NULL,
    [SA_36] varchar(100) NULL,
    [SA_37] varchar(100) NULL,
    [SA_38] varchar(100) NULL,
    [SA_39] varchar(100) NULL,
    [SA_4] varchar(100) NULL,
    [SA_40] varchar(100) NULL,
    [SA_41] varchar(100) NULL,
    [SA_42] varchar(100) NULL,
    [SA_43] varchar(100) NULL,
    [SA_44] varchar(100) NULL,
    [SA_45] varchar(100) NULL,
    [SA_46] varchar(100) NULL,
    [SA_47] varchar(100) NULL,
    [SA_48] varchar(100) NULL,
    [SA_5] varchar(100) NULL,
    [SA_6] varchar(100) NULL,
    [SA_7] varchar(100) NULL,
    [SA_8] varchar(100) NULL,
    [SA_9] varchar(100) NULL,
    [STATUS_SUGESTAO] varchar(100) NULL,
    [SUGESTAO_TRANSFERENCIA] varchar(100) NULL
);

CREATE TABLE [ESTOQUE_SUGESTAO_TRANSFERENCIA] (
    [DATA_LIMITE_EFETIVACAO] datetime NULL,
    [DESC_SUGESTAO] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [OBS] varchar(100) NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [STATUS_SUGESTAO] varchar(100) NULL,
    [SUGESTAO_TRANSFERENCIA] varchar(100) NULL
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
    [impressa] varchar(100) NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [fechamento_caixa_valores] (
    [divergencia] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [id_fechamento_caixa] varchar(100) NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [valor_contabilizado] numeric(14,2) NULL,
    [valor_em_caixa] numeric(14,2) NULL
);

CREATE TABLE [FilaImpressaoEtiquetaProduto] (
    [CODIGOBARRAS] varchar(100) NULL,
    [CONTAGEM] varchar(100) NULL,
    [DATA] datetime NULL,
    [DESCRICAO] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Impresso] bit NULL,
    [Preco] numeric(14,2) NULL,
    [PRECO_DE] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL
);

CREATE TABLE [FilaImpressaoPinCode] (
    [DataInicial] datetime NULL,
    [DESCONTO] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Impresso] bit NULL,
    [PinCode] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [tipodesconto] int NULL,
    [Vencimento] datetime NULL
);

CREATE TABLE [FilaImpressaoTroca] (
    [codigoFilial] varchar(100) NULL,
    [ImpressaoMultiplosItens] bit NULL,
    [ImpressaoPedido] bit NULL,
    [Impresso] bit NULL,
    [TERMINAL] varchar(100) NULL,
    [TICKET] varchar(100) NULL
);

CREATE TABLE [FILA_IMPRESSAO_RESERVA] (
    [DATA] datetime NULL,
    [FILIAL] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Impresso] bit NULL,
    [NUMERO_RESERVA] varchar(100) NULL,
    [Tipo] varchar(100) NULL
);

CREATE TABLE [Fila_Notas_Cancelamento] (
    [CHAVE_NFE] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [datainclusao] datetime NULL,
    [idEquipamento] varchar(100) NULL,
    [justificativa] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [PROTOCOLO_AUTORIZACAO_NFE] varchar(100) NULL,
    [RESULTADO] numeric(14,2) NULL,
    [SERIE_NF] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [FILA_NOTIFICACAO_NOTA_FISCAL] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA_CRIACAO] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MOTIVO] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [STATUS] int NULL,
    [TERMINAL] varchar(100) NULL,
    [Tipo] varchar(100) NULL,
    [VISUALIZADA] varchar(100) NULL
);

CREATE TABLE [FILIAIS] (
    [CGC_CPF] varchar(100) NULL,
    [CLASSIF_FISCAL] varchar(100) NULL,
    [clifor] varchar(100) NULL,
    [COD_FILIAL] varchar(100) NULL,
    [DESC_COLECAO] varchar(100) NULL,
    [DESC_PRODUTO] varchar(100) NULL,
    [desc_prod_nf] varchar(100) NULL,
    [FABRICANTE] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [GRADE] varchar(100) NULL,
    [GRIFFE] varchar(100) NULL,
    [GRUPO_PRODUTO] varchar(100) NULL,
    [LINHA] varchar(100) NULL,
    [MATRIZ] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [REFER_FABRICANTE] varchar(100) NULL,
    [SUBGRUPO_PRODUTO] varchar(100) NULL,
    [TIPO_PRODUTO] varchar(100) NULL
);

CREATE TABLE [filiais_tipos_pgto] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [FORMA_PGTO] varchar(100) NULL
);

CREATE TABLE [FLASH_PARAMETER] (
    [Parameter] varchar(100) NULL,
    [Value] varchar(100) NULL
);

CREATE TABLE [InstanciaServico] (
    [caminhoFisico] varchar(100) NULL,
    [configuracao] varchar(100) NULL,
    [ID] int IDENTITY(1,1) NOT NULL,
    [Maquina] varchar(100) NULL,
    [servico] varchar(100) NULL
);

CREATE TABLE [Inventario] (
    [ARQUIVO_CONTAGEM] varchar(100) NULL,
    [CODIGO_INVENTARIO] varchar(100) NULL,
    [DATA_AJUSTE] datetime NULL,
    [DATA_FINALIZACAO] datetime NULL,
    [DATA_SALDO] datetime NULL,
    [desc_inventario] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [ESTOQUE_AJUSTADO] bit NULL,
    [FILIAL] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [QTDE_TOTAL] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [RESPONSAVEL_AJUSTE] varchar(100) NULL,
    [TODOS_PRODUTOS] bit NULL,
    [VALIDO_E_FINALIZADO] bit NULL
);

CREATE TABLE [INVENTARIO_CONFIGURACAO] (
    [CODIGO_INVENTARIO] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [LOCAL] varchar(100) NULL,
    [NOME_SETOR] varchar(100) NULL
);

CREATE TABLE [INVENTARIO_PRODUTO] (
    [CODIGO_INVENTARIO] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [EN1] varchar(100) NULL,
    [EN10] varchar(100) NULL,
    [EN11] varchar(100) NULL,
    [EN12] varchar(100) NULL,
    [EN13] varchar(100) NULL,
    [EN14] varchar(100) NULL,
    [EN15] varchar(100) NULL,
    [EN16] varchar(100) NULL,
    [EN17] varchar(100) NULL,
    [EN18] varchar(100) NULL,
    [EN19] varchar(100) NULL,
    [EN2] varchar(100) NULL,
    [EN20] varchar(100) NULL,
    [EN21] varchar(100) NULL,
    [EN22] varchar(100) NULL,
    [EN23] varchar(100) NULL,
    [EN24] varchar(100) NULL,
    [EN25] varchar(100) NULL,
    [EN26] varchar(100) NULL,
    [EN27] varchar(100) NULL,
    [EN28] varchar(100) NULL,
    [EN29] varchar(100) NULL,
    [EN3] varchar(100) NULL,
    [EN30] varchar(100) NULL,
    [EN31] varchar(100) NULL,
    [EN32] varchar(100) NULL,
    [EN33] varchar(100) NULL,
    [EN34] varchar(100) NULL,
    [EN35] varchar(100) NULL,
    [EN36] varchar(100) NULL,
    [EN37] varchar(100) NULL,
    [EN38] varchar(100) NULL,
    [EN39] varchar(100) NULL,
    [EN4] varchar(100) NULL,
    [EN40] varchar(100) NULL,
    [EN41] varchar(100) NULL,
    [EN42] varchar(100) NULL,
    [EN43] varchar(100) NULL,
    [EN44] varchar(100) NULL,
    [EN45] varchar(100) NULL,
    [EN46] varchar(100) NULL,
    [EN47] varchar(100) NULL,
    [EN48] varchar(100) NULL,
    [EN5] varchar(100) NULL,
    [EN6] varchar(100) NULL,
    [EN7] varchar(100) NULL,
    [EN8] varchar(100) NULL,
    [EN9] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE] int NULL
);

CREATE TABLE [ItemCluster] (
    [ClusterID] varchar(100) NULL,
    [codigoProduto] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [ITENS] (
    [ID] int NULL
);

CREATE TABLE [ItensAjusteSAT] (
    [ID] int NULL
);

CREATE TABLE [LCF_LX_MUNICIPIO] (
    [COD_MUNICIPIO_IBGE] varchar(100) NULL,
    [DESC_MUNICIPIO] varchar(100) NULL,
    [ID_UF] varchar(100) NULL
);

CREATE TABLE [LCF_LX_UF] (
    [ID_UF] varchar(100) NULL,
    [IndicaPresencial] bit NULL,
    [LIMITE_NFCE] numeric(14,2) NULL,
    [UF] varchar(100) NULL
);

-- The price changes the back office logs for the store, waiting for LX_LJ_ATUALIZA_PRECO_LOG_CalvoZa (services' UpdatePrice)
-- to apply them to PRODUTOS_PRECOS (no colour) or PRODUTOS_PRECO_COR (a colour); DATA_ATUALIZACAO marks one applied.
CREATE TABLE [LJ_PRECO_LOG] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PROMOCAO_DESCONTO] numeric(14,2) NULL,
    [DATA_ALTERACAO] datetime NULL,
    [DATA_ATUALIZACAO] datetime NULL
);

CREATE TABLE [LJ_VALE_PRODUTO] (
    [CHAVE_RETAGUARDA] varchar(100) NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [EMISSAO] datetime NULL,
    [FILIAL] varchar(100) NULL,
    [NUMERO_TITULO] varchar(100) NULL,
    [Valor_Em_Aberto] numeric(14,2) NULL,
    [VALOR_ORIGINAL] numeric(14,2) NULL,
    [Vencimento] datetime NULL
);

CREATE TABLE [LogEnvioFidelidade] (
    [CodigoCliente] varchar(100) NULL,
    [DATA] datetime NULL,
    [Enviado] varchar(100) NULL
);

CREATE TABLE [LogsEnvioSAT] (
    [DATA] datetime NULL,
    [Erro] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NF_NUMERO] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [SeriaNF] varchar(100) NULL,
    [STATUS] int NULL
);

CREATE TABLE [LogShipay] (
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [DATA] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [PEDIDO] int NULL,
    [REQUEST] varchar(100) NULL,
    [RESPONSE] varchar(100) NULL,
    [SHIPAYID] varchar(100) NULL,
    [STATUSLOG] varchar(100) NULL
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

CREATE TABLE [LojaFormaPgto] (
    [CodFormaPgto] varchar(100) NULL
);

CREATE TABLE [LOJAS_NATUREZA_OPERACAO] (
    [CTB_TIPO_OPERACAO] varchar(100) NULL,
    [INATIVO] bit NULL,
    [NATUREZA_DESCRICAO] varchar(100) NULL,
    [NATUREZA_OPERACAO] varchar(100) NULL,
    [NATUREZA_OPERACAO_CODIGO] varchar(100) NULL,
    [natureza_saida] varchar(100) NULL
);

CREATE TABLE [LOJAS_PARAMETROS] (
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DESC_PARAMETRO] varchar(100) NULL,
    [ESCOPO] varchar(100) NULL,
    [GLOBAL] varchar(100) NULL,
    [NOTA_PROGRAMADOR] varchar(100) NULL,
    [PARAMETRO] varchar(100) NULL,
    [PENULT_ATUALIZACAO] datetime NULL,
    [POR_USUARIO_OK] varchar(100) NULL,
    [RANGE_VALOR_ATUAL] varchar(100) NULL,
    [TIPO_DADO] varchar(100) NULL,
    [ult_atualizacao] datetime NULL,
    [VALOR_ATUAL] varchar(250) NULL,
    [VALOR_DEFAULT] varchar(250) NULL
);

CREATE TABLE [LOJAS_VAREJO] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [SEQUENCIA_PRE_VENDA] varchar(100) NULL
);

CREATE TABLE [LOJA_ACESSO_TERMINAL] (
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ID_ACESSO_TERMINAL] varchar(100) NULL,
    [ID_LOJA_ACESSO_TERMINAL] varchar(100) NULL
);

CREATE TABLE [LOJA_AUTORIZACAO_LOG] (
    [Autorizacao] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA_HORA] datetime NULL,
    [gerente] bit NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MOTIVO] varchar(100) NULL,
    [MOTIVOPREDEFINIDO] varchar(100) NULL,
    [PEDIDO] int NULL,
    [TICKET] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [LOJA_CAIXA_LANCAMENTOS] (
    [CAIXA_VENDEDOR] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA] datetime NULL,
    [DATA_HORA_CANCELAMENTO] datetime NULL,
    [DIGITACAO] datetime NULL,
    [ENTRADA_CAIXA] numeric(14,2) NULL,
    [gerente] bit NULL,
    [HISTORICO] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [MOTIVO_CANCELAMENTO] varchar(100) NULL,
    [PERIODO_FECHAMENTO] varchar(100) NULL,
    [QTDE_CLIENTES_ATENDIDOS] int NULL,
    [SAIDA_CAIXA] numeric(14,2) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_LANCAMENTO_CAIXA] varchar(100) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL
);

CREATE TABLE [LOJA_CAIXA_TIPOS] (
    [DESC_LANC_CAIXA] varchar(100) NULL,
    [INATIVO] bit NULL,
    [INDICADOR_MOV_CAIXA] varchar(100) NULL,
    [TIPO_LANCAMENTO_CAIXA] varchar(100) NULL
);

CREATE TABLE [LOJA_CF_SAT] (
    [CFECancelamentoEnviado] bit NULL,
    [CFEEnviado] bit NULL,
    [CF_NUMERO] varchar(100) NULL,
    [CF_NUMERO_CANCELAMENTO] varchar(100) NULL,
    [CHAVE_CFE] varchar(100) NULL,
    [CHAVE_CFE_CANCELAMENTO] varchar(100) NULL,
    [CHAVE_NFE] varchar(100) NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CPF_CGC_ECF] varchar(100) NULL,
    [DATA_AUTORIZACAO_CFE] datetime NULL,
    [DATA_AUTORIZACAO_NFE] datetime NULL,
    [DATA_CANCELAMENTO] datetime NULL,
    [DATA_CONTINGENCIA] datetime NULL,
    [DATA_HORA_EMISSAO] datetime NULL,
    [DATA_HORA_SAIDA] datetime NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DATA_SAIDA] datetime NULL,
    [DESCONTO] numeric(14,2) NULL,
    [EMISSAO] datetime NULL,
    [ENCARGO] numeric(14,2) NULL,
    [Erros_Envio_SAT] int NULL,
    [FIN_EMISSAO_CFE] varchar(100) NULL,
    [GUID_VENDA_SAT] varchar(100) NULL,
    [ID_EQUIPAMENTO] varchar(100) NULL,
    [ID_LOJA_CF_SAT] varchar(100) NULL,
    [INDICA_CONSUMIDOR_FINAL] bit NULL,
    [INDICA_PRESENCA_COMPRADOR] bit NULL,
    [INFORMACAO_COMPLEMENTAR] varchar(100) NULL,
    [JUSTIFICATIVA_CONTINGENCIA] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [LOG_STATUS_CFE] varchar(100) NULL,
    [MOTIVO_CANCELAMENTO_CFE] varchar(100) NULL,
    [NATUREZA_OPERACAO_CODIGO] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [NOTA_CANCELADA] bit NULL,
    [NOTA_IMPRESSA] bit NULL,
    [OBS] varchar(100) NULL,
    [OBS_INTERESSE_FISCO] varchar(100) NULL,
    [PDF_FILE] varchar(100) NULL,
    [PROTOCOLO_AUTORIZACAO_CFE] varchar(100) NULL,
    [PROTOCOLO_CANCELAMENTO_CFE] varchar(100) NULL,
    [QTDE_TOTAL] int NULL,
    [SERIE_NF] varchar(100) NULL,
    [STATUS_CFE] varchar(100) NULL,
    [STATUS_NFE] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_EMISSAO_CFE] varchar(100) NULL,
    [TIPO_ORIGEM] varchar(100) NULL,
    [urlnota] varchar(100) NULL,
    [UTC_DATA_SAIDA] varchar(100) NULL,
    [UTC_EMISSAO] varchar(100) NULL,
    [VALOR_APROX_IMPOSTOS] numeric(14,2) NULL,
    [VALOR_IMPOSTO_AGREGAR] numeric(14,2) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL,
    [VALOR_TOTAL_ITENS] numeric(14,2) NULL,
    [XML_NOTA] varchar(100) NULL,
    [XML_NOTA_CANCELAMENTO] varchar(100) NULL
);

CREATE TABLE [LOJA_CF_SAT_IMPOSTO] (
    [AGREGA_APOS_DESCONTO] varchar(100) NULL,
    [AGREGA_APOS_ENCARGO] varchar(100) NULL,
    [BASE_IMPOSTO] numeric(14,2) NULL,
    [BASE_IMPOSTO_LF] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [ID_IMPOSTO] int NULL,
    [ID_LOJA_CF_SAT] varchar(100) NULL,
    [INCIDENCIA] int NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [TAXA_IMPOSTO] numeric(14,2) NULL,
    [TAXA_IMPOSTO_LF] numeric(14,2) NULL,
    [VALOR_CONTABIL] numeric(14,2) NULL,
    [VALOR_IMPOSTO] numeric(14,2) NULL,
    [VALOR_IMPOSTO_ISENTO] numeric(14,2) NULL,
    [VALOR_IMPOSTO_LF] numeric(14,2) NULL,
    [VALOR_IMPOSTO_NAO_TRIBUTAVEL] numeric(14,2) NULL,
    [VALOR_IMPOSTO_OUTROS] numeric(14,2) NULL
);

CREATE TABLE [LOJA_CF_SAT_ITEM] (
    [CLASSIF_FISCAL] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_FISCAL_OPERACAO] varchar(100) NULL,
    [CODIGO_ITEM] varchar(100) NULL,
    [conta_contabil] varchar(100) NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [DESCRICAO_ITEM] varchar(100) NULL,
    [ID_EXCECAO_IMPOSTO] int NULL,
    [ID_LOJA_CF_SAT] varchar(100) NULL,
    [INDICADOR_CFOP] int NULL,
    [ITEM_CFE] varchar(100) NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [NAO_SOMA_VALOR] varchar(100) NULL,
    [OBS_ITEM] varchar(100) NULL,
    [ORIGEM_ITEM] varchar(100) NULL,
    [PORCENTAGEM_ITEM_RATEIO] numeric(14,2) NULL,
    [PRECO_UNITARIO] numeric(14,2) NULL,
    [QTDE_ITEM] int NULL,
    [Referencia] varchar(100) NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [TRIBUT_ICMS] varchar(100) NULL,
    [TRIBUT_ORIGEM] varchar(100) NULL,
    [UNIDADE] varchar(100) NULL,
    [VALOR_APROX_IMPOSTOS] numeric(14,2) NULL,
    [VALOR_DESCONTOS] numeric(14,2) NULL,
    [VALOR_ENCARGOS] numeric(14,2) NULL,
    [VALOR_ITEM] numeric(14,2) NULL
);

CREATE TABLE [LOJA_CLIENTE_CREDITO] (
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA] datetime NULL,
    [PEDIDO] int NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_COMPRA] (
    [CODIGO_FILIAL_ENTREGA] varchar(100) NULL,
    [COD_CLIFOR] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [PEDIDO] varchar(100) NULL,
    [QTDE_ENTREGAR] int NULL,
    [QTDE_ENTREGUE] int NULL,
    [QTDE_ORIGINAL] int NULL,
    [VALOR_ENTREGAR] numeric(14,2) NULL,
    [VALOR_ENTREGUE] numeric(14,2) NULL,
    [VALOR_ORIGINAL] numeric(14,2) NULL
);

CREATE TABLE [LOJA_COMPRA_PRODUTO] (
    [CE1] int NULL,
    [CE10] int NULL,
    [CE11] int NULL,
    [CE12] int NULL,
    [CE13] int NULL,
    [CE14] int NULL,
    [CE15] int NULL,
    [CE16] int NULL,
    [CE17] int NULL,
    [CE18] int NULL,
    [CE19] int NULL,
    [CE2] int NULL,
    [CE20] int NULL,
    [CE21] int NULL,
    [CE22] int NULL,
    [CE23] int NULL,
    [CE24] int NULL,
    [CE25] int NULL,
    [CE26] int NULL,
    [CE27] int NULL,
    [CE28] int NULL,
    [CE29] int NULL,
    [CE3] int NULL,
    [CE30] int NULL,
    [CE31] int NULL,
    [CE32] int NULL,
    [CE33] int NULL,
    [CE34] int NULL,
    [CE35] int NULL,
    [CE36] int NULL,
    [CE37] int NULL,
    [CE38] int NULL,
    [CE39] int NULL,
    [CE4] int NULL,
    [CE40] int NULL,
    [CE41] int NULL,
    [CE42] int NULL,
    [CE43] int NULL,
    [CE44] int NULL,
    [CE45] int NULL,
    [CE46] int NULL,
    [CE47] int NULL,
    [CE48] int NULL,
    [CE5] int NULL,
    [CE6] int NULL,
    [CE7] int NULL,
    [CE8] int NULL,
    [CE9] int NULL,
    [CO1] int NULL,
    [CO10] int NULL,
    [CO11] int NULL,
    [CO12] int NULL,
    [CO13] int NULL,
    [CO14] int NULL,
    [CO15] int NULL,
    [CO16] int NULL,
    [CO17] int NULL,
    [CO18] int NULL,
    [CO19] int NULL,
    [CO2] int NULL,
    [CO20] int NULL,
    [CO21] int NULL,
    [CO22] int NULL,
    [CO23] int NULL,
    [CO24] int NULL,
    [CO25] int NULL,
    [CO26] int NULL,
    [CO27] int NULL,
    [CO28] int NULL,
    [CO29] int NULL,
    [CO3] int NULL,
    [CO30] int NULL,
    [CO31] int NULL,
    [CO32] int NULL,
    [CO33] int NULL,
    [CO34] int NULL,
    [CO35] int NULL,
    [CO36] int NULL,
    [CO37] int NULL,
    [CO38] int NULL,
    [CO39] int NULL,
    [CO4] int NULL,
    [CO40] int NULL,
    [CO41] int NULL,
    [CO42] int NULL,
    [CO43] int NULL,
    [CO44] int NULL,
    [CO45] int NULL,
    [CO46] int NULL,
    [CO47] int NULL,
    [CO48] int NULL,
    [CO5] int NULL,
    [CO6] int NULL,
    [CO7] int NULL,
    [CO8] int NULL,
    [CO9] int NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [CUSTO1] numeric(14,2) NULL,
    [CUSTO2] numeric(14,2) NULL,
    [CUSTO3] numeric(14,2) NULL,
    [CUSTO4] numeric(14,2) NULL,
    [ENTREGA] datetime NULL,
    [ITEM_PEDIDO] int NULL,
    [PEDIDO] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_ENTREGAR] int NULL,
    [QTDE_ENTREGUE] int NULL,
    [QTDE_ORIGINAL] int NULL,
    [VALOR_ENTREGAR] numeric(14,2) NULL,
    [VALOR_ENTREGUE] numeric(14,2) NULL,
    [VALOR_ORIGINAL] numeric(14,2) NULL
);

CREATE TABLE [LOJA_CONSUMIVEL_PRODUTO] (
    [CODIGO_ITEM] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DESCONTO] numeric(14,2) NULL,
    [EN1] varchar(100) NULL,
    [EN10] varchar(100) NULL,
    [EN11] varchar(100) NULL,
    [EN12] varchar(100) NULL,
    [EN13] varchar(100) NULL,
    [EN14] varchar(100) NULL,
    [EN15] varchar(100) NULL,
    [EN16] varchar(100) NULL,
    [EN17] varchar(100) NULL,
    [EN18] varchar(100) NULL,
    [EN19] varchar(100) NULL,
    [EN2] varchar(100) NULL,
    [EN20] varchar(100) NULL,
    [EN21] varchar(100) NULL,
    [EN22] varchar(100) NULL,
    [EN23] varchar(100) NULL,
    [EN24] varchar(100) NULL,
    [EN25] varchar(100) NULL,
    [EN26] varchar(100) NULL,
    [EN27] varchar(100) NULL,
    [EN28] varchar(100) NULL,
    [EN29] varchar(100) NULL,
    [EN3] varchar(100) NULL,
    [EN30] varchar(100) NULL,
    [EN31] varchar(100) NULL,
    [EN32] varchar(100) NULL,
    [EN33] varchar(100) NULL,
    [EN34] varchar(100) NULL,
    [EN35] varchar(100) NULL,
    [EN36] varchar(100) NULL,
    [EN37] varchar(100) NULL,
    [EN38] varchar(100) NULL,
    [EN39] varchar(100) NULL,
    [EN4] varchar(100) NULL,
    [EN40] varchar(100) NULL,
    [EN41] varchar(100) NULL,
    [EN42] varchar(100) NULL,
    [EN43] varchar(100) NULL,
    [EN44] varchar(100) NULL,
    [EN45] varchar(100) NULL,
    [EN46] varchar(100) NULL,
    [EN47] varchar(100) NULL,
    [EN48] varchar(100) NULL,
    [EN5] varchar(100) NULL,
    [EN6] varchar(100) NULL,
    [EN7] varchar(100) NULL,
    [EN8] varchar(100) NULL,
    [EN9] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [FRETE] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ID_CONSUMIVEL] varchar(100) NULL,
    [PESO] numeric(14,2) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_SAIDA] int NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_ENTRADAS] (
    [CGC_FORNECEDOR] varchar(100) NULL,
    [CHAVE_NFE] varchar(100) NULL,
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [DATA_BAIXA_PEDIDO] datetime NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DATA_SAIDA] datetime NULL,
    [DESC_TIPO_ENTRADA_SAIDA] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [ENTRADA_CANCELADA] bit NULL,
    [ENTRADA_CONFERIDA] bit NULL,
    [ENTRADA_ENCERRADA] bit NULL,
    [ENTRADA_POR] int NULL,
    [ENTRADA_SEM_PRODUTOS] bit NULL,
    [ESPECIE_SERIE] varchar(100) NULL,
    [FATOR_PRECO] int NULL,
    [FILIAL] varchar(100) NULL,
    [FILIAL_ORIGEM] varchar(100) NULL,
    [FORNECEDOR] varchar(100) NULL,
    [NUMERO_NF_TRANSFERENCIA] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [PEDIDO_STATUS_LOJA] int NULL,
    [QTDE_NAO_CONFERIDA] int NULL,
    [QTDE_TOTAL] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [ROMANEIO_NF_SAIDA] varchar(100) NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [SERIE_NF_ENTRADA] varchar(100) NULL,
    [STATUS_TRANSITO] varchar(100) NULL,
    [TIPO_ENTRADA_SAIDA] varchar(100) NULL,
    [VALOR_NAO_CONFERIDO] numeric(14,2) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL
);

CREATE TABLE [LOJA_ENTRADAS_PRODUTO] (
    [COR_PRODUTO] varchar(10) NULL,
    [COR_SORTIDA_TROCADA] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [EN1] varchar(100) NULL,
    [EN10] varchar(100) NULL,
    [EN11] varchar(100) NULL,
    [EN12] varchar(100) NULL,
    [EN13] varchar(100) NULL,
    [EN14] varchar(100) NULL,
    [EN15] varchar(100) NULL,
    [EN16] varchar(100) NULL,
    [EN17] varchar(100) NULL,
    [EN18] varchar(100) NULL,
    [EN19] varchar(100) NULL,
    [EN2] varchar(100) NULL,
    [EN20] varchar(100) NULL,
    [EN21] varchar(100) NULL,
    [EN22] varchar(100) NULL,
    [EN23] varchar(100) NULL,
    [EN24] varchar(100) NULL,
    [EN25] varchar(100) NULL,
    [EN26] varchar(100) NULL,
    [EN27] varchar(100) NULL,
    [EN28] varchar(100) NULL,
    [EN29] varchar(100) NULL,
    [EN3] varchar(100) NULL,
    [EN30] varchar(100) NULL,
    [EN31] varchar(100) NULL,
    [EN32] varchar(100) NULL,
    [EN33] varchar(100) NULL,
    [EN34] varchar(100) NULL,
    [EN35] varchar(100) NULL,
    [EN36] varchar(100) NULL,
    [EN37] varchar(100) NULL,
    [EN38] varchar(100) NULL,
    [EN39] varchar(100) NULL,
    [EN4] varchar(100) NULL,
    [EN40] varchar(100) NULL,
    [EN41] varchar(100) NULL,
    [EN42] varchar(100) NULL,
    [EN43] varchar(100) NULL,
    [EN44] varchar(100) NULL,
    [EN45] varchar(100) NULL,
    [EN46] varchar(100) NULL,
    [EN47] varchar(100) NULL,
    [EN48] varchar(100) NULL,
    [EN5] varchar(100) NULL,
    [EN6] varchar(100) NULL,
    [EN7] varchar(100) NULL,
    [EN8] varchar(100) NULL,
    [EN9] varchar(100) NULL,
    [ENTREGA_PEDIDO] datetime NULL,
    [FILIAL] varchar(100) NULL,
    [LJ_ITEM_PEDIDO] varchar(100) NULL,
    [LJ_PEDIDO_COMPRA] varchar(100) NULL,
    [PEDIDO] int NULL,
    [PEDIDO_COMPRA] varchar(100) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_ENTRADA] int NULL,
    [QTDE_SAIDA] int NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_FORMAS_PARCELAS] (
    [COD_FORMA_PGTO] varchar(100) NULL,
    [DIAS_VENCIMENTO] varchar(100) NULL,
    [PARCELA] varchar(100) NULL,
    [PORCENTAGEM] numeric(14,2) NULL,
    [TIPO_PGTO] varchar(100) NULL
);

CREATE TABLE [Loja_formas_pgto] (
    [COD_FORMA_PGTO] varchar(100) NULL,
    [CREDITO] bit NULL,
    [Desativar_em] datetime NULL,
    [DEVOLUCAO] int NULL,
    [FORMA_PGTO] varchar(100) NULL,
    [NFE] bit NULL,
    [Permite_Alterar] varchar(100) NULL,
    [Valor_Maximo] numeric(14,2) NULL,
    [Valor_Minimo] numeric(14,2) NULL
);

CREATE TABLE [LOJA_HISTORICO_VENDA] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA_VENDA] datetime NULL,
    [TICKET] varchar(100) NULL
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
    [InformacaoAdicional] varchar(100) NULL,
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
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [ID_IMPOSTO] int NULL,
    [ID_NF_COMPLEMENTAR_ITEM] varchar(100) NULL,
    [INCIDENCIA] int NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [TAXA_IMPOSTO] numeric(14,2) NULL,
    [VALOR_IMPOSTO] numeric(14,2) NULL
);

CREATE TABLE [LOJA_NF_COMPLEMENTAR_ITEM] (
    [CODIGO_FISCAL_OPERACAO] varchar(100) NULL,
    [CODIGO_ITEM] varchar(100) NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [DESCRICAO_ITEM] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [ID_EXCECAO_IMPOSTO] int NULL,
    [ID_NF_COMPLEMENTAR] varchar(100) NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [PESO] numeric(14,2) NULL,
    [PORCENTAGEM_ITEM_RATEIO] numeric(14,2) NULL,
    [PRECO_UNITARIO] numeric(14,2) NULL,
    [QTDE_ITEM] int NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [UNIDADE] varchar(100) NULL,
    [VALOR_ITEM] numeric(14,2) NULL
);

CREATE TABLE [LOJA_NOTA_FISCAL] (
    [CFECancelamentoEnviado] bit NULL,
    [CFEEnviado] bit NULL,
    [CHAVE_NFE] varchar(100) NULL,
    [CHAVE_NFE_REF] varchar(100) NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [COD_CLIFOR] varchar(100) NULL,
    [CPF_CGC_ECF] varchar(100) NULL,
    [DATA_AUTORIZACAO_NFE] datetime NULL,
    [DATA_CANCELAMENTO] datetime NULL,
    [DATA_CONTINGENCIA] datetime NULL,
    [DATA_HORA_EMISSAO] datetime NULL,
    [DATA_HORA_SAIDA] datetime NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DATA_REGISTRO_DPEC] datetime NULL,
    [DATA_SAIDA] datetime NULL,
    [DESCONTO] numeric(14,2) NULL,
    [EMISSAO] datetime NULL,
    [EMPRESA] varchar(100) NULL,
    [ENCARGO] numeric(14,2) NULL,
    [Erros_Envio_SAT] int NULL,
    [FIN_EMISSAO_NFE] varchar(100) NULL,
    [FRETE] numeric(14,2) NULL,
    [FRETE_A_PAGAR] varchar(100) NULL,
    [GERADO_PROCEDURE] varchar(100) NULL,
    [GERAR_AUTOMATICO] varchar(100) NULL,
    [INDICA_CONSUMIDOR_FINAL] bit NULL,
    [INDICA_PRESENCA_COMPRADOR] bit NULL,
    [INFORMACAO_COMPLEMENTAR] varchar(100) NULL,
    [JUSTIFICATIVA_CONTINGENCIA] varchar(100) NULL,
    [LOG_STATUS_NFE] varchar(100) NULL,
    [LX_STATUS_NOTA_FISCAL] varchar(100) NULL,
    [MARCA_VOLUME] varchar(100) NULL,
    [MOTIVO_CANCELAMENTO_NFE] varchar(100) NULL,
    [NATUREZA_OPERACAO_CODIGO] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [NF_NUMERO_REFERENCIADA] varchar(100) NULL,
    [NOTA_CANCELADA] bit NULL,
    [NOTA_IMPRESSA] bit NULL,
    [NUMERO_MODELO_FISCAL] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [OBS_INTERESSE_FISCO] varchar(100) NULL,
    [PDF_FILE] varchar(100) NULL,
    [PESO_BRUTO] numeric(14,2) NULL,
    [PESO_LIQUIDO] numeric(14,2) NULL,
    [PIN] varchar(100) NULL,
    [PRIORIZACAO] varchar(100) NULL,
    [PROTOCOLO_AUTORIZACAO_NFE] varchar(100) NULL,
    [PROTOCOLO_CANCELAMENTO_NFE] varchar(100) NULL,
    [QTDE_CANCELADA] int NULL,
    [QTDE_TOTAL] int NULL,
    [RECEBIMENTO] varchar(100) NULL,
    [REGISTRO_DPEC] varchar(100) NULL,
    [SEGURO] numeric(14,2) NULL,
    [SEQUENCIAL_UNICO] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [SERIE_NF_REFERENCIADA] varchar(100) NULL,
    [STATUS_NFE] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_EMISSAO_NFE] int NULL,
    [TIPO_ORIGEM] varchar(100) NULL,
    [TIPO_VOLUME] varchar(100) NULL,
    [TRANSPORTADORA] varchar(100) NULL,
    [TRANSP_CGC] varchar(100) NULL,
    [TRANSP_CIDADE] varchar(100) NULL,
    [TRANSP_ENDERECO] varchar(100) NULL,
    [TRANSP_INSCRICAO] varchar(100) NULL,
    [TRANSP_PF_PJ] varchar(100) NULL,
    [TRANSP_RAZAO_SOCIAL] varchar(100) NULL,
    [TRANSP_UF] varchar(100) NULL,
    [urlnota] varchar(100) NULL,
    [UTC_DATA_AUTORIZACAO_NFE] varchar(100) NULL,
    [UTC_DATA_SAIDA] varchar(100) NULL,
    [UTC_EMISSAO] varchar(100) NULL,
    [VALOR_APROX_IMPOSTOS] numeric(14,2) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL,
    [VALOR_IMPOSTO_AGREGAR] numeric(14,2) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL,
    [VALOR_TOTAL_ITENS] numeric(14,2) NULL,
    [VOLUMES] int NULL,
    [XML_NOTA] varchar(100) NULL,
    [XML_NOTA_CANCELAMENTO] varchar(100) NULL,
    [XML_NOTA_INUTILIZACAO] varchar(100) NULL
);

CREATE TABLE [LOJA_NOTA_FISCAL_IMPOSTO] (
    [AGREGA_APOS_DESCONTO] varchar(100) NULL,
    [AGREGA_APOS_ENCARGO] varchar(100) NULL,
    [BASE_IMPOSTO] numeric(14,2) NULL,
    [CLASSIF_FISCAL] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_FISCAL_OPERACAO] varchar(100) NULL,
    [CODIGO_ITEM] varchar(100) NULL,
    [conta_contabil] varchar(100) NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [DESCRICAO_ITEM] varchar(100) NULL,
    [ID_EXCECAO_IMPOSTO] int NULL,
    [ID_IMPOSTO] int NULL,
    [ID_LOJA_CF_SAT] varchar(100) NULL,
    [INCIDENCIA] int NULL,
    [INDICADOR_CFOP] int NULL,
    [ITEM_CFE] varchar(100) NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [NAO_SOMA_VALOR] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [OBS_ITEM] varchar(100) NULL,
    [ORIGEM_ITEM] varchar(100) NULL,
    [PORCENTAGEM_ITEM_RATEIO] numeric(14,2) NULL,
    [PRECO_UNITARIO] numeric(14,2) NULL,
    [QTDE_ITEM] int NULL,
    [Referencia] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [TAXA_IMPOSTO] numeric(14,2) NULL,
    [TRIBUT_ICMS] varchar(100) NULL,
    [TRIBUT_ORIGEM] varchar(100) NULL,
    [UNIDADE] varchar(100) NULL,
    [VALOR_APROX_IMPOSTOS] numeric(14,2) NULL,
    [VALOR_DESCONTOS] numeric(14,2) NULL,
    [VALOR_ENCARGOS] numeric(14,2) NULL,
    [VALOR_IMPOSTO] numeric(14,2) NULL,
    [VALOR_ITEM] numeric(14,2) NULL
);

CREATE TABLE [LOJA_NOTA_FISCAL_ITEM] (
    [CCLASSTRIB] varchar(100) NULL,
    [CLASSIF_FISCAL] varchar(100) NULL,
    [CODIGO_BARRA] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_FISCAL_OPERACAO] varchar(100) NULL,
    [CODIGO_ITEM] varchar(100) NULL,
    [conta_contabil] varchar(100) NULL,
    [CST_IBS_CBS] varchar(100) NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [DESCRICAO_ITEM] varchar(100) NULL,
    [ID_CEST_NCM] varchar(100) NULL,
    [ID_EXCECAO_IMPOSTO] int NULL,
    [INDICADOR_CFOP] int NULL,
    [ITEM_IMPRESSAO] varchar(100) NULL,
    [ITEM_NFE] varchar(100) NULL,
    [NAO_SOMA_VALOR] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [OBS_ITEM] varchar(100) NULL,
    [ORIGEM_ITEM] varchar(100) NULL,
    [PESO] numeric(14,2) NULL,
    [PORCENTAGEM_ITEM_RATEIO] numeric(14,2) NULL,
    [PRECO_UNITARIO] numeric(14,2) NULL,
    [QTDE_ITEM] int NULL,
    [Referencia] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [SUB_ITEM_TAMANHO] int NULL,
    [TRIBUT_ICMS] varchar(100) NULL,
    [TRIBUT_ORIGEM] varchar(100) NULL,
    [UNIDADE] varchar(100) NULL,
    [VALOR_APROX_IMPOSTOS] numeric(14,2) NULL,
    [VALOR_DESCONTOS] numeric(14,2) NULL,
    [VALOR_ENCARGOS] numeric(14,2) NULL,
    [VALOR_ITEM] numeric(14,2) NULL,
    [VALOR_RATEIO_FRETE] numeric(14,2) NULL,
    [VALOR_RATEIO_SEGURO] numeric(14,2) NULL
);

CREATE TABLE [LOJA_NOTA_FISCAL_REFERENCIADA_ITEM] (
    [CHAVE_NFE_REF] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL
);

CREATE TABLE [LOJA_OPERACAO_FILIAL] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [OPERACAO_VENDA] varchar(100) NULL
);

CREATE TABLE [Loja_operacoes_pgtos] (
    [Ativar_em] datetime NULL,
    [COD_FORMA_PGTO] varchar(100) NULL,
    [DESCONTO_PGTO] numeric(14,2) NULL,
    [OPERACAO_VENDA] varchar(100) NULL
);

CREATE TABLE [LOJA_OPERACOES_TIPOS_PGTOS] (
    [COD_FORMA_PGTO] varchar(100) NULL,
    [COD_TIPO_PGTO] varchar(100) NULL,
    [DESCONTO] numeric(14,2) NULL,
    [OPERACAO_VENDA] varchar(100) NULL
);

CREATE TABLE [LOJA_OPERACOES_TIPOS_VAREJO] (
    [DESCONTO] numeric(14,2) NULL,
    [OPERACAO_VENDA] varchar(100) NULL,
    [TIPO_VAREJO] varchar(100) NULL
);

CREATE TABLE [LOJA_OPERACOES_VENDA] (
    [ALTERA_DESCONTO] bit NULL,
    [ALTERA_PRECO] bit NULL,
    [ALTERA_PRECO_BRUTO] bit NULL,
    [ALTERA_TABELA] bit NULL,
    [Ativar_em] datetime NULL,
    [CADASTRA_CLIENTE] bit NULL,
    [COD_FORMA_PGTO] varchar(100) NULL,
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [Desativar_em] datetime NULL,
    [DESC_OPERACAO_VENDA] varchar(100) NULL,
    [DESCONTO_OPERACAO] numeric(14,2) NULL,
    [LIMITE_DESCONTO] numeric(14,2) NULL,
    [LIMITE_DESCONTO_GERENTE] numeric(14,2) NULL,
    [LIMITE_DESCONTO_ITEM] numeric(14,2) NULL,
    [LIMITE_DESCONTO_ITEM_GERENTE] numeric(14,2) NULL,
    [OPERACAO_INATIVA] varchar(100) NULL,
    [OPERACAO_VENDA] varchar(100) NULL,
    [Pgtos_em_aberto] varchar(100) NULL,
    [USA_TABELA_PADRAO] bit NULL
);

CREATE TABLE [LOJA_PEDIDO] (
    [ACRESCIMO] numeric(14,2) NULL,
    [ADMINISTRADORA] varchar(100) NULL,
    [CANCELADO] bit NULL,
    [CANCELADO_PELO_GERENTE] bit NULL,
    [COD_CREDENCIADORA] varchar(100) NULL,
    [COD_FORMA_PGTO] varchar(100) NULL,
    [Codigo] varchar(100) NULL,
    [CODIGO_ADMINISTRADORA] varchar(100) NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [CODIGO_FILIAL_RETIRADA] varchar(100) NULL,
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [CPF_CGC] varchar(100) NULL,
    [DATA] datetime NULL,
    [DATA_DIGITACAO] datetime NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DESCONTO] numeric(14,2) NULL,
    [DESCONTO_FIDELIDADE] numeric(14,2) NULL,
    [DESCONTO_PGTO] numeric(14,2) NULL,
    [DIGITACAO_ENCERRADA] bit NULL,
    [FILIAL_DESTINO] varchar(100) NULL,
    [IMPORTADOOMNI] bit NULL,
    [IMPRESSO_OMNI] bit NULL,
    [LX_STATUS_PEDIDO] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [OPERACAO_VENDA] varchar(100) NULL,
    [OPERACAO_VENDA_ORIGINAL] varchar(100) NULL,
    [OPERADOR] varchar(100) NULL,
    [PEDIDO] int NULL,
    [PEDIDO_OMNI] varchar(100) NULL,
    [PERIODO_FECHAMENTO] varchar(100) NULL,
    [PinCode] varchar(100) NULL,
    [PinCodeImpresso] varchar(100) NULL,
    [QTDE_TOTAL] int NULL,
    [sequencial_pre_venda] varchar(100) NULL,
    [SLIPDESCONTO] varchar(100) NULL,
    [SUSPENSO] bit NULL,
    [TERMINAL] varchar(100) NULL,
    [TICKET_VENDA] varchar(100) NULL,
    [TIPO_PEDIDO] int NULL,
    [USUARIO] varchar(100) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [LOJA_PEDIDO_PGTO] (
    [AGENCIA] varchar(100) NULL,
    [BANCO] varchar(100) NULL,
    [CHEQUE_CARTAO] varchar(100) NULL,
    [CHEQUE_DIGITO] varchar(100) NULL,
    [CMC7] varchar(100) NULL,
    [CODIGO_ADMINISTRADORA] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [CONTA_CORRENTE] varchar(100) NULL,
    [COTACAO] varchar(100) NULL,
    [DATA_HORA_TEF] datetime NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [IDORDER] varchar(100) NULL,
    [IDSHIPAY] varchar(100) NULL,
    [ID_PLANO_FINANCIAMENTO] varchar(100) NULL,
    [Impresso] bit NULL,
    [MOEDA] varchar(100) NULL,
    [NUMERO_APROVACAO_CARTAO] varchar(100) NULL,
    [NUMERO_TITULO] varchar(100) NULL,
    [NUMERO_VALE_PRODUTO] varchar(100) NULL,
    [PARCELA] varchar(100) NULL,
    [PARCELAS_CARTAO] int NULL,
    [PEDIDO] int NULL,
    [PRECO_LIQUIDO] numeric(14,2) NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [TROCO] numeric(14,2) NULL,
    [ValeImpresso] int NULL,
    [ValeProduto] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL,
    [VALOR_MOEDA] numeric(14,2) NULL,
    [VALOR_PARCELA_FINANC] numeric(14,2) NULL,
    [VALOR_TAC] numeric(14,2) NULL,
    [Vencimento] datetime NULL,
    [WALLET] varchar(100) NULL
);

CREATE TABLE [LOJA_PEDIDO_PRODUTO] (
    [brinde] varchar(100) NULL,
    [CANCELADO] bit NULL DEFAULT (0),
    [CODIGO_BARRA] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [COR] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [CUSTO] numeric(14,2) NULL,
    [DATA_INCLUSAO] datetime NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [ES] varchar(100) NULL,
    [FilialTrocaOrigem] varchar(100) NULL,
    [ID_VENDEDOR] varchar(100) NULL,
    [IMPORTADOOMNI] bit NULL,
    [Impresso] bit NULL,
    [Item] varchar(100) NULL,
    [MARCADO_TROCA] bit NULL,
    [NUMERO_VALE_PRODUTO] varchar(100) NULL,
    [PEDIDO] int NULL,
    [PRECO_LIQUIDO] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE] int NULL,
    [REFNFE] varchar(100) NULL,
    [TAMANHO] int NULL,
    [TicketTrocaOrigem] varchar(100) NULL,
    [ValeImpresso] int NULL,
    [ValeProduto] varchar(100) NULL
);

CREATE TABLE [LOJA_PEDIDO_PRODUTO_OMNI] (
    [CANCELADO] bit NULL,
    [CODIGO_BARRA] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [CUSTO] numeric(14,2) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [ID_VENDEDOR] varchar(100) NULL,
    [Item] varchar(100) NULL,
    [MOTIVO_CANCELAMENTO] varchar(100) NULL,
    [PEDIDO] int NULL,
    [PRECO_LIQUIDO] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE] int NULL,
    [StatusOMNI] int NULL,
    [TAMANHO] int NULL
);

CREATE TABLE [LOJA_PEDIDO_VENDA] (
    [AGENCIA] varchar(100) NULL,
    [BANCO] varchar(100) NULL,
    [CHEQUE_CARTAO] varchar(100) NULL,
    [CHEQUE_DIGITO] varchar(100) NULL,
    [CODIGO_ADMINISTRADORA] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [CONTA_CORRENTE] varchar(100) NULL,
    [COTACAO] varchar(100) NULL,
    [ID_PLANO_FINANCIAMENTO] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [MOEDA] varchar(100) NULL,
    [NUMERO_APROVACAO_CARTAO] varchar(100) NULL,
    [NUMERO_TITULO] varchar(100) NULL,
    [PARCELA] varchar(100) NULL,
    [PARCELAS_CARTAO] int NULL,
    [PEDIDO] int NULL,
    [TERMINAL] varchar(100) NULL,
    [TICKET] varchar(100) NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [TROCO] numeric(14,2) NULL,
    [VALOR] numeric(14,2) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL,
    [VALOR_MOEDA] numeric(14,2) NULL,
    [VALOR_PARCELA_FINANC] numeric(14,2) NULL,
    [VALOR_TAC] numeric(14,2) NULL,
    [Vencimento] datetime NULL
);

CREATE TABLE [LOJA_PEDIDO_VENDEDOR] (
    [AUSENTE] varchar(100) NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [ID_VENDEDOR] varchar(100) NULL,
    [PEDIDO] int NULL,
    [TIPO_VENDEDOR] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [LOJA_REGRA_PARCELAMENTO] (
    [CODIGO_ADMINISTRADORA] varchar(100) NULL,
    [MAXIMO_PARCELAS] int NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [VALOR_MINIMO] numeric(14,2) NULL
);

CREATE TABLE [LOJA_RESERVA] (
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_PEDIDO] varchar(100) NULL,
    [CODIGO_RESERVA] varchar(100) NULL,
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [encerramento] varchar(100) NULL,
    [FATOR_PRECO] int NULL,
    [FILIAL] varchar(100) NULL,
    [GERENCIAL] bit NULL,
    [NUMERO_NF] varchar(100) NULL,
    [NUMERO_NF_RETORNO] varchar(100) NULL,
    [NUMERO_RESERVA] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [PREVISAO_RETORNO] datetime NULL,
    [QTDE_TOTAL] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [SERIE_NF_RETORNO] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [LOJA_RESERVA_PRODUTO] (
    [COR_PRODUTO] varchar(10) NULL,
    [EN1] varchar(100) NULL,
    [EN10] varchar(100) NULL,
    [EN11] varchar(100) NULL,
    [EN12] varchar(100) NULL,
    [EN13] varchar(100) NULL,
    [EN14] varchar(100) NULL,
    [EN15] varchar(100) NULL,
    [EN16] varchar(100) NULL,
    [EN17] varchar(100) NULL,
    [EN18] varchar(100) NULL,
    [EN19] varchar(100) NULL,
    [EN2] varchar(100) NULL,
    [EN20] varchar(100) NULL,
    [EN21] varchar(100) NULL,
    [EN22] varchar(100) NULL,
    [EN23] varchar(100) NULL,
    [EN24] varchar(100) NULL,
    [EN25] varchar(100) NULL,
    [EN26] varchar(100) NULL,
    [EN27] varchar(100) NULL,
    [EN28] varchar(100) NULL,
    [EN29] varchar(100) NULL,
    [EN3] varchar(100) NULL,
    [EN30] varchar(100) NULL,
    [EN31] varchar(100) NULL,
    [EN32] varchar(100) NULL,
    [EN33] varchar(100) NULL,
    [EN34] varchar(100) NULL,
    [EN35] varchar(100) NULL,
    [EN36] varchar(100) NULL,
    [EN37] varchar(100) NULL,
    [EN38] varchar(100) NULL,
    [EN39] varchar(100) NULL,
    [EN4] varchar(100) NULL,
    [EN40] varchar(100) NULL,
    [EN41] varchar(100) NULL,
    [EN42] varchar(100) NULL,
    [EN43] varchar(100) NULL,
    [EN44] varchar(100) NULL,
    [EN45] varchar(100) NULL,
    [EN46] varchar(100) NULL,
    [EN47] varchar(100) NULL,
    [EN48] varchar(100) NULL,
    [EN5] varchar(100) NULL,
    [EN6] varchar(100) NULL,
    [EN7] varchar(100) NULL,
    [EN8] varchar(100) NULL,
    [EN9] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [NUMERO_RESERVA] varchar(100) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_SAIDA] int NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_RESERVA_TIPO] (
    [CODIGO_RESERVA] varchar(100) NULL,
    [INDICA_TIPO_RESERVA] bit NULL,
    [TIPO_RESERVA] varchar(100) NULL
);

CREATE TABLE [LOJA_SAIDAS] (
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [EMISSAO] datetime NULL,
    [FATOR_PRECO] numeric(14,4) NULL,
    [FILIAL] varchar(100) NULL,
    [FILIAL_DESTINO] varchar(100) NULL,
    [FORNECEDOR_DEVOLUCAO] varchar(100) NULL,
    [INDICA_DEVOLUCAO] bit NULL,
    [LX_STATUS_SAIDA] int NULL,
    [NUMERO_NF_TRANSFERENCIA] varchar(100) NULL,
    [OBS] varchar(max) NULL,
    [QTDE_TOTAL] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [SAIDA_CANCELADA] bit NULL,
    [SAIDA_ENCERRADA] bit NULL,
    [SERIE_NF] varchar(100) NULL,
    [STATUS_TRANSITO] varchar(100) NULL,
    [SUGESTAO_TRANSFERENCIA] varchar(100) NULL,
    [TIPO_ENTRADA_SAIDA] varchar(100) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL
);

CREATE TABLE [LOJA_SAIDAS_ORIGEM] (
    [COR_PRODUTO] varchar(10) NULL,
    [EN1] int NULL,
    [EN10] int NULL,
    [EN11] int NULL,
    [EN12] int NULL,
    [EN13] int NULL,
    [EN14] int NULL,
    [EN15] int NULL,
    [EN16] int NULL,
    [EN17] int NULL,
    [EN18] int NULL,
    [EN19] int NULL,
    [EN2] int NULL,
    [EN20] int NULL,
    [EN21] int NULL,
    [EN22] int NULL,
    [EN23] int NULL,
    [EN24] int NULL,
    [EN25] int NULL,
    [EN26] int NULL,
    [EN27] int NULL,
    [EN28] int NULL,
    [EN29] int NULL,
    [EN3] int NULL,
    [EN30] int NULL,
    [EN31] int NULL,
    [EN32] int NULL,
    [EN33] int NULL,
    [EN34] int NULL,
    [EN35] int NULL,
    [EN36] int NULL,
    [EN37] int NULL,
    [EN38] int NULL,
    [EN39] int NULL,
    [EN4] int NULL,
    [EN40] int NULL,
    [EN41] int NULL,
    [EN42] int NULL,
    [EN43] int NULL,
    [EN44] int NULL,
    [EN45] int NULL,
    [EN46] int NULL,
    [EN47] int NULL,
    [EN48] int NULL,
    [EN5] int NULL,
    [EN6] int NULL,
    [EN7] int NULL,
    [EN8] int NULL,
    [EN9] int NULL,
    [FILIAL] varchar(100) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_ENTRADA] int NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [ROMANEIO_PRODUTO_ENTRADA] varchar(100) NULL
);

CREATE TABLE [LOJA_SAIDAS_PRODUTO] (
    [COR_PRODUTO] varchar(10) NULL,
    [COR_SORTIDA_TROCADA] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [EN1] int NULL,
    [EN10] int NULL,
    [EN11] int NULL,
    [EN12] int NULL,
    [EN13] int NULL,
    [EN14] int NULL,
    [EN15] int NULL,
    [EN16] int NULL,
    [EN17] int NULL,
    [EN18] int NULL,
    [EN19] int NULL,
    [EN2] int NULL,
    [EN20] int NULL,
    [EN21] int NULL,
    [EN22] int NULL,
    [EN23] int NULL,
    [EN24] int NULL,
    [EN25] int NULL,
    [EN26] int NULL,
    [EN27] int NULL,
    [EN28] int NULL,
    [EN29] int NULL,
    [EN3] int NULL,
    [EN30] int NULL,
    [EN31] int NULL,
    [EN32] int NULL,
    [EN33] int NULL,
    [EN34] int NULL,
    [EN35] int NULL,
    [EN36] int NULL,
    [EN37] int NULL,
    [EN38] int NULL,
    [EN39] int NULL,
    [EN4] int NULL,
    [EN40] int NULL,
    [EN41] int NULL,
    [EN42] int NULL,
    [EN43] int NULL,
    [EN44] int NULL,
    [EN45] int NULL,
    [EN46] int NULL,
    [EN47] int NULL,
    [EN48] int NULL,
    [EN5] int NULL,
    [EN6] int NULL,
    [EN7] int NULL,
    [EN8] int NULL,
    [EN9] int NULL,
    [ENTREGA_PEDIDO] datetime NULL,
    [FILIAL] varchar(100) NULL,
    [LJ_ITEM_PEDIDO] int NULL,
    [LJ_PEDIDO_COMPRA] varchar(100) NULL,
    [PEDIDO] varchar(100) NULL,
    [PEDIDO_COMPRA] varchar(100) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_SAIDA] int NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_TERMINAIS] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_IMPRESSORA] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [Impressora] varchar(100) NULL,
    [IP] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_ACESSO_TERMINAL] varchar(100) NULL
);

CREATE TABLE [Loja_Terminais_Impressoras] (
    [APLICACAO] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_IMPRESSORA] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Impressora] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [LOJA_TIPOS_ENTRADA_SAIDA] (
    [DESC_TIPO_ENTRADA_SAIDA] varchar(100) NULL,
    [INDICADOR_ENTRADA_SAIDA] varchar(100) NULL,
    [NATUREZA_OPERACAO_ESTADUAL] varchar(100) NULL,
    [NATUREZA_OPERACAO_INTERESTADUAL] varchar(100) NULL,
    [TIPO_ENTRADA_SAIDA] varchar(100) NULL
);

CREATE TABLE [LOJA_TRANSITO] (
    [CGC_FORNECEDOR] varchar(100) NULL,
    [CHAVE_NFE] varchar(44) NULL,
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [DESC_TIPO_ENTRADA_SAIDA] varchar(100) NULL,
    [EMISSAO] datetime NULL,
    [ENTRADA_POR] int NULL,
    [FATOR_PRECO] numeric(9,6) NULL,
    [FILIAL] varchar(100) NULL,
    [FILIAL_ORIGEM] varchar(100) NULL,
    [FORNECEDOR] varchar(100) NULL,
    [LANCADO_LOJA] bit NULL,
    [NUMERO_NF_TRANSFERENCIA] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [QTDE_TOTAL] int NULL,
    [RESPONSAVEL] varchar(100) NULL,
    [ROMANEIO_NF_SAIDA] varchar(100) NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [SERIE_NF_ENTRADA] varchar(100) NULL,
    [TIPO_ENTRADA_SAIDA] varchar(100) NULL,
    [VALOR_TOTAL] numeric(14,2) NULL
);

CREATE TABLE [LOJA_TRANSITO_PRODUTO] (
    [COR_PRODUTO] varchar(10) NULL,
    [EN1] varchar(100) NULL,
    [EN10] varchar(100) NULL,
    [EN11] varchar(100) NULL,
    [EN12] varchar(100) NULL,
    [EN13] varchar(100) NULL,
    [EN14] varchar(100) NULL,
    [EN15] varchar(100) NULL,
    [EN16] varchar(100) NULL,
    [EN17] varchar(100) NULL,
    [EN18] varchar(100) NULL,
    [EN19] varchar(100) NULL,
    [EN2] varchar(100) NULL,
    [EN20] varchar(100) NULL,
    [EN21] varchar(100) NULL,
    [EN22] varchar(100) NULL,
    [EN23] varchar(100) NULL,
    [EN24] varchar(100) NULL,
    [EN25] varchar(100) NULL,
    [EN26] varchar(100) NULL,
    [EN27] varchar(100) NULL,
    [EN28] varchar(100) NULL,
    [EN29] varchar(100) NULL,
    [EN3] varchar(100) NULL,
    [EN30] varchar(100) NULL,
    [EN31] varchar(100) NULL,
    [EN32] varchar(100) NULL,
    [EN33] varchar(100) NULL,
    [EN34] varchar(100) NULL,
    [EN35] varchar(100) NULL,
    [EN36] varchar(100) NULL,
    [EN37] varchar(100) NULL,
    [EN38] varchar(100) NULL,
    [EN39] varchar(100) NULL,
    [EN4] varchar(100) NULL,
    [EN40] varchar(100) NULL,
    [EN41] varchar(100) NULL,
    [EN42] varchar(100) NULL,
    [EN43] varchar(100) NULL,
    [EN44] varchar(100) NULL,
    [EN45] varchar(100) NULL,
    [EN46] varchar(100) NULL,
    [EN47] varchar(100) NULL,
    [EN48] varchar(100) NULL,
    [EN5] varchar(100) NULL,
    [EN6] varchar(100) NULL,
    [EN7] varchar(100) NULL,
    [EN8] varchar(100) NULL,
    [EN9] varchar(100) NULL,
    [ENTREGA_PEDIDO] datetime NULL,
    [ESTOQUE] int NULL,
    [FILIAL] varchar(100) NULL,
    [PEDIDO_COMPRA] varchar(100) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_SAIDA] int NULL,
    [ROMANEIO_PRODUTO] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [LOJA_VALE_VENDA] (
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [PEDIDO] int NULL
);

CREATE TABLE [LOJA_VENDA] (
    [ACRESCIMO] numeric(14,2) NULL,
    [CANCELADO] bit NULL,
    [CODIGO_CLIENTE] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [comissao] varchar(100) NULL,
    [DATA] datetime NULL,
    [DATA_DIGITACAO] datetime NULL,
    [DATA_HORA_CANCELAMENTO] datetime NULL,
    [DATA_VENDA] datetime NULL,
    [DESCONTO] numeric(14,2) NULL,
    [GUID_VENDA_SAT] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [NUMERO_FISCAL_VENDA] varchar(100) NULL,
    [OPERACAO_VENDA] varchar(100) NULL,
    [OPERADOR] varchar(100) NULL,
    [PEDIDO] int NULL,
    [pendente_emissao_nf_dev] bit NULL,
    [PERIODO_FECHAMENTO] varchar(100) NULL,
    [QTDE_TOTAL] int NULL,
    [qtde_troca_total] numeric(14,2) NULL,
    [SERIE_NF_SAIDA] varchar(100) NULL,
    [SLIPDESCONTO] varchar(100) NULL,
    [statusintegracao] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TICKET] varchar(100) NULL,
    [total_qtde_cancelada] varchar(100) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL,
    [VALOR_PAGO] numeric(14,2) NULL,
    [VALOR_TIKET] numeric(14,2) NULL,
    [VALOR_TROCA] numeric(14,2) NULL,
    [VALOR_VENDA_BRUTA] numeric(14,2) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [LOJA_VENDA_PARCELAS] (
    [AGENCIA] varchar(100) NULL,
    [BANCO] varchar(100) NULL,
    [CHEQUE_CARTAO] varchar(100) NULL,
    [CHEQUE_DIGITO] varchar(100) NULL,
    [CODIGO_ADMINISTRADORA] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [CONTA_CORRENTE] varchar(100) NULL,
    [COTACAO] varchar(100) NULL,
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [ID_PLANO_FINANCIAMENTO] varchar(100) NULL,
    [ID_VENDEDOR] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [MOEDA] varchar(100) NULL,
    [NUMERO_APROVACAO_CARTAO] varchar(100) NULL,
    [NUMERO_TITULO] varchar(100) NULL,
    [PARCELA] varchar(100) NULL,
    [PARCELAS_CARTAO] int NULL,
    [PRECO_LIQUIDO] numeric(14,2) NULL,
    [QTDE] int NULL,
    [TERMINAL] varchar(100) NULL,
    [TIPO_PGTO] varchar(100) NULL,
    [TROCO] numeric(14,2) NULL,
    [VALOR] numeric(14,2) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL,
    [VALOR_MOEDA] numeric(14,2) NULL,
    [VALOR_PARCELA_FINANC] numeric(14,2) NULL,
    [VALOR_TAC] numeric(14,2) NULL,
    [Vencimento] datetime NULL
);

CREATE TABLE [LOJA_VENDA_PGTO] (
    [ADMINISTRADORA] varchar(100) NULL,
    [CAIXA_VENDEDOR] varchar(100) NULL,
    [CODIGO_ADMINISTRADORA] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [COD_FORMA_PGTO] varchar(100) NULL,
    [DESCONTO_PGTO] numeric(14,2) NULL,
    [GUID_VENDA_SAT] varchar(100) NULL,
    [LANCAMENTO_CAIXA] varchar(100) NULL,
    [NF_Numero_Referencia] varchar(100) NULL,
    [NUMERO_CUPOM_FISCAL] varchar(100) NULL,
    [NUMERO_FISCAL_VENDA] varchar(100) NULL,
    [origem] varchar(100) NULL,
    [Serie_NF_Referencia] varchar(100) NULL,
    [SERIE_NF_SAIDA] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL,
    [TOTAL_VENDA] varchar(100) NULL,
    [VALOR_CANCELADO] numeric(14,2) NULL
);

CREATE TABLE [LOJA_VENDA_PRODUTO] (
    [CANCELADO] bit NULL,
    [CODIGO_BARRA] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [DATA_VENDA] datetime NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [ID_LOJA_CF_SAT] varchar(100) NULL,
    [ID_VENDEDOR] varchar(100) NULL,
    [Item] varchar(100) NULL,
    [PEDIDO] int NULL,
    [PRECO_LIQUIDO] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE] int NULL,
    [QTDE_CANCELADA] int NULL,
    [TAMANHO] int NULL,
    [TICKET] varchar(100) NULL
);

CREATE TABLE [LOJA_VENDA_TROCA] (
    [CHAVE_NFE_REFERENCIADA] varchar(100) NULL,
    [CODIGO_BARRA] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [DATA_VENDA] datetime NULL,
    [DESCONTO_ITEM] numeric(14,2) NULL,
    [ID_VENDEDOR] varchar(100) NULL,
    [Impresso] bit NULL,
    [Item] varchar(100) NULL,
    [MOTIVO] varchar(100) NULL,
    [NF_NUMERO_TROCA] varchar(100) NULL,
    [OBS] varchar(100) NULL,
    [PDF_BASE64] varchar(100) NULL,
    [PDF_FILE] varchar(100) NULL,
    [pendente_emissao_nf_dev] bit NULL,
    [PRECO_LIQUIDO] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE] int NULL,
    [QTDE_CANCELADA] int NULL,
    [SERIE_NF_TROCA] varchar(100) NULL,
    [STATUS_NFE] varchar(100) NULL,
    [TAMANHO] int NULL,
    [TICKET] varchar(100) NULL,
    [XML_NOTA] varchar(100) NULL
);

CREATE TABLE [LOJA_VENDA_VENDEDORES] (
    [AUSENTE] varchar(100) NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [DATA_VENDA] datetime NULL,
    [ID_VENDEDOR] varchar(100) NULL,
    [TICKET] varchar(100) NULL,
    [TIPO_VENDEDOR] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL
);

CREATE TABLE [LOJA_VENDEDORES] (
    [acesso_gerencial] bit NULL,
    [CODIGO_FILIAL] varchar(100) NULL,
    [ConfiguraSistema] bit NULL,
    [DATA_ATIVACAO] datetime NULL,
    [DATA_DESATIVACAO] datetime NULL,
    [EMAIL] varchar(100) NULL,
    [gerente] bit NULL,
    [NOME_VENDEDOR] varchar(100) NULL,
    [OPERA_CAIXA] bit NULL,
    [Senha] varchar(100) NULL,
    [VENDEDOR] varchar(100) NULL,
    [VENDEDOR_APELIDO] varchar(100) NULL
);

CREATE TABLE [MOEDAS_COTACAO] (
    [COTACAO] numeric(14,6) NULL,
    [DATA] datetime NULL,
    [MOEDA] varchar(100) NULL
);

CREATE TABLE [MotorPromocao] (
    [Aniversario] bit NULL,
    [Ativo] bit NULL,
    [BeneficioAniversario] numeric(14,2) NULL,
    [CampanhaID] uniqueidentifier NULL,
    [Codigo] varchar(100) NULL,
    [CriadoEm] datetime NULL,
    [CriadoPor] varchar(100) NULL,
    [DESCRICAO] varchar(100) NULL,
    [FormasPgtoPermitidasTipo] int NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [LojasPermitidasTipo] int NULL,
    [ModificadoEm] varchar(100) NULL,
    [ModificadoPor] varchar(100) NULL,
    [TextoPromocional] varchar(100) NULL,
    [TipoDescontoAniversario] int NULL,
    [Titulo] varchar(100) NULL,
    [ValidadeAte] datetime NULL,
    [ValidadeDe] datetime NULL
);

CREATE TABLE [MotorPromocaoBeneficios] (
    [BeneficioTipo] varchar(100) NULL,
    [BeneficioValor1] varchar(100) NULL,
    [BeneficioValor2] varchar(100) NULL,
    [BeneficioValor3] varchar(100) NULL,
    [BeneficioValor4] varchar(100) NULL,
    [BeneficioValor5] varchar(100) NULL,
    [brinde] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoRegraID] varchar(100) NULL,
    [TipoDesconto1] varchar(100) NULL,
    [TipoDesconto2] varchar(100) NULL,
    [TipoDesconto3] varchar(100) NULL,
    [TipoDesconto4] varchar(100) NULL,
    [TipoDesconto5] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoConsumidor] (
    [ClienteID] varchar(100) NULL,
    [CodigoCliente] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoFormaPgto] (
    [CodFormaPgto] varchar(100) NULL,
    [FormaPGTO] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoLojas] (
    [FILIAL] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] varchar(100) NULL
);

CREATE TABLE [MotorPromocaoRegras] (
    [DESCRICAO] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [MotorPromocaoID] varchar(100) NULL,
    [NomeAtributo1] varchar(100) NULL,
    [NomeAtributo2] varchar(100) NULL,
    [NomeAtributo3] varchar(100) NULL,
    [NomeAtributo4] varchar(100) NULL,
    [NomeAtributo5] varchar(100) NULL,
    [QuantidadeAtributo1] varchar(100) NULL,
    [QuantidadeAtributo2] varchar(100) NULL,
    [QuantidadeAtributo3] varchar(100) NULL,
    [QuantidadeAtributo4] varchar(100) NULL,
    [QuantidadeAtributo5] varchar(100) NULL,
    [TipoRegra] varchar(100) NULL,
    [ValorAtributo1] numeric(14,2) NULL,
    [ValorAtributo2] numeric(14,2) NULL,
    [ValorAtributo3] numeric(14,2) NULL,
    [ValorAtributo4] numeric(14,2) NULL,
    [ValorAtributo5] numeric(14,2) NULL
);

CREATE TABLE [NOTA_FISCAL_CORRECAO] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [EMISSAO_CORRECAO] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [PDF_BASE64] varchar(100) NULL,
    [SEQUENCIAL_CORRECAO] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [TEXTO_CORRECAO] varchar(100) NULL,
    [XML_CORRECAO] varchar(100) NULL
);

CREATE TABLE [NOTA_FISCAL_INUTILIZACAO] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [EMISSAO_INUTILIZACAO] varchar(100) NULL,
    [MODELO_NF] varchar(100) NULL,
    [MOTIVO] varchar(100) NULL,
    [NF_NUMERO] varchar(100) NULL,
    [PDF_BASE64] varchar(100) NULL,
    [SERIE_NF] varchar(100) NULL,
    [XML_INUTILIZACAO] varchar(100) NULL
);

CREATE TABLE [PARAMETROS] (
    [DATA_PARA_TRANSFERENCIA] datetime NULL,
    [DESC_PARAMETRO] varchar(100) NULL,
    [ESCOPO] varchar(100) NULL,
    [GLOBAL] varchar(100) NULL,
    [NOTA_PROGRAMADOR] varchar(max) NULL,
    [PARAMETRO] varchar(100) NULL,
    [PENULT_ATUALIZACAO] datetime NULL,
    [POR_USUARIO_OK] varchar(100) NULL,
    [RANGE_VALOR_ATUAL] varchar(100) NULL,
    [TIPO_DADO] varchar(100) NULL,
    [ult_atualizacao] datetime NULL,
    [VALOR_ATUAL] varchar(250) NULL,
    [VALOR_DEFAULT] varchar(250) NULL
);

CREATE TABLE [ParametrosCalvoZa] (
    [NOTA_PROGRAMADOR] varchar(100) NULL,
    [PARAMETRO] varchar(100) NULL,
    [PENULT_ATUALIZACAO] datetime NULL,
    [ult_atualizacao] datetime NULL,
    [VALOR_ATUAL] varchar(250) NULL
);

CREATE TABLE [ParametrosMotorDesconto] (
    [CriadoEm] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Nome] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [Parametros_Loja] (
    [CODIGO_FILIAL] varchar(100) NULL,
    [LX_STATUS_PARAMETRO] varchar(100) NULL,
    [PARAMETRO] varchar(100) NULL,
    [PERMITE_ALTERAR_NA_LOJA] bit NULL,
    [VALOR_ATUAL] varchar(250) NULL
);

CREATE TABLE [PrintTag] (
    [CodigoBarra] varchar(100) NULL,
    [CodigoProduto] varchar(100) NULL,
    [Cor] varchar(100) NULL,
    [CriadoEm] datetime NULL,
    [DescontoProduto] numeric(14,2) NULL,
    [Dimensao] int NULL,
    [Grade] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NomeProduto] varchar(100) NULL,
    [Preco] numeric(14,2) NULL,
    [Quantidade] int NULL,
    [StatusImpressao] int NULL,
    [Tecido] varchar(100) NULL,
    [Terminal] varchar(100) NULL
);

CREATE TABLE [PRODUTOS] (
    [CLASSIF_FISCAL] varchar(100) NULL,
    [COLECAO] varchar(100) NULL,
    [CUSTO_REPOSICAO1] numeric(14,2) NULL,
    [CUSTO_REPOSICAO2] numeric(14,2) NULL,
    [CUSTO_REPOSICAO3] numeric(14,2) NULL,
    [CUSTO_REPOSICAO4] numeric(14,2) NULL,
    [DATA_CADASTRAMENTO] datetime NULL,
    [DESC_PRODUTO] varchar(100) NULL,
    [DESC_PROD_NF] varchar(100) NULL,
    [EP] varchar(100) NULL,
    [FABRICANTE] varchar(100) NULL,
    [GRADE] varchar(100) NULL,
    [GRIFFE] varchar(100) NULL,
    [GRUPO_PRODUTO] varchar(100) NULL,
    [ID_CEST_NCM] varchar(100) NULL,
    [INATIVO] bit NULL,
    [INDICADOR_CFOP] int NULL,
    [LINHA] varchar(100) NULL,
    [Nome] varchar(100) NULL,
    [PESO] numeric(14,2) NULL,
    [PONTEIRO_PRECO_TAM] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [REFER_FABRICANTE] varchar(100) NULL,
    [REVENDA] bit NULL,
    [SUBGRUPO_PRODUTO] varchar(100) NULL,
    [TECIDO] varchar(100) NULL,
    [TIPO_PRODUTO] varchar(100) NULL,
    [TRIBUT_ICMS] varchar(100) NULL,
    [UNIDADE] varchar(100) NULL,
    [VARIA_CUSTO_COR] bit NULL,
    [VARIA_CUSTO_TAM] bit NULL,
    [VARIA_PRECO_COR] bit NULL,
    [VARIA_PRECO_TAM] bit NULL
);

CREATE TABLE [PRODUTOS_BARRA] (
    [CODIGO_BARRA] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [GRADE] varchar(100) NULL,
    [INATIVO] bit NULL,
    [PRODUTO] varchar(100) NULL,
    [TAMANHO] int NULL
);

CREATE TABLE [produtos_foto] (
    [CCLASSTRIB] varchar(100) NULL,
    [CONTEUDO_FOTO] varchar(100) NULL,
    [CST_IBS_CBS] varchar(100) NULL,
    [numero_foto] varchar(100) NULL,
    [path_foto] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL
);

CREATE TABLE [PRODUTOS_PRECOS] (
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [Fim_promocao] varchar(100) NULL,
    [inicio_promocao] varchar(100) NULL,
    [LIMITE_DESCONTO] numeric(14,2) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [PROMOCAO_DESCONTO] numeric(14,2) NULL
);

CREATE TABLE [PRODUTOS_PRECO_COR] (
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [PRECO1] numeric(14,2) NULL,
    [PRECO2] numeric(14,2) NULL,
    [PRECO3] numeric(14,2) NULL,
    [PRECO4] numeric(14,2) NULL,
    [PRODUTO] varchar(100) NULL,
    [PROMOCAO_DESCONTO] numeric(14,2) NULL
);

CREATE TABLE [produtos_preco_filial] (
    [ID] int NULL
);

CREATE TABLE [PRODUTOS_TAMANHOS] (
    [GRADE] varchar(100) NULL,
    [NUMERO_TAMANHOS] varchar(100) NULL,
    [TAMANHO] int NULL,
    [TAMANHOS_DIGITADOS] int NULL,
    [TAMANHO_] varchar(100) NULL,
    [TAMANHO_1] varchar(100) NULL,
    [TAMANHO_10] varchar(100) NULL,
    [TAMANHO_11] varchar(100) NULL,
    [TAMANHO_12] varchar(100) NULL,
    [TAMANHO_13] varchar(100) NULL,
    [TAMANHO_14] varchar(100) NULL,
    [TAMANHO_15] varchar(100) NULL,
    [TAMANHO_16] varchar(100) NULL,
    [TAMANHO_17] varchar(100) NULL,
    [TAMANHO_18] varchar(100) NULL,
    [TAMANHO_19] varchar(100) NULL,
    [TAMANHO_2] varchar(100) NULL,
    [TAMANHO_20] varchar(100) NULL,
    [TAMANHO_21] varchar(100) NULL,
    [TAMANHO_22] varchar(100) NULL,
    [TAMANHO_23] varchar(100) NULL,
    [TAMANHO_24] varchar(100) NULL,
    [TAMANHO_25] varchar(100) NULL,
    [TAMANHO_26] varchar(100) NULL,
    [TAMANHO_27] varchar(100) NULL,
    [TAMANHO_28] varchar(100) NULL,
    [TAMANHO_29] varchar(100) NULL,
    [TAMANHO_3] varchar(100) NULL,
    [TAMANHO_30] varchar(100) NULL,
    [TAMANHO_31] varchar(100) NULL,
    [TAMANHO_32] varchar(100) NULL,
    [TAMANHO_33] varchar(100) NULL,
    [TAMANHO_34] varchar(100) NULL,
    [TAMANHO_35] varchar(100) NULL,
    [TAMANHO_36] varchar(100) NULL,
    [TAMANHO_37] varchar(100) NULL,
    [TAMANHO_38] varchar(100) NULL,
    [TAMANHO_39] varchar(100) NULL,
    [TAMANHO_4] varchar(100) NULL,
    [TAMANHO_40] varchar(100) NULL,
    [TAMANHO_41] varchar(100) NULL,
    [TAMANHO_42] varchar(100) NULL,
    [TAMANHO_43] varchar(100) NULL,
    [TAMANHO_44] varchar(100) NULL,
    [TAMANHO_45] varchar(100) NULL,
    [TAMANHO_46] varchar(100) NULL,
    [TAMANHO_47] varchar(100) NULL,
    [TAMANHO_48] varchar(100) NULL,
    [TAMANHO_5] varchar(100) NULL,
    [TAMANHO_6] varchar(100) NULL,
    [TAMANHO_7] varchar(100) NULL,
    [TAMANHO_8] varchar(100) NULL,
    [TAMANHO_9] varchar(100) NULL
);

CREATE TABLE [PRODUTO_CORES] (
    [COR] varchar(100) NULL,
    [COR_PRODUTO] varchar(10) NULL,
    [CUSTO_REPOSICAO1] numeric(14,2) NULL,
    [CUSTO_REPOSICAO2] numeric(14,2) NULL,
    [CUSTO_REPOSICAO3] numeric(14,2) NULL,
    [CUSTO_REPOSICAO4] numeric(14,2) NULL,
    [DESC_COR_PRODUTO] varchar(100) NULL,
    [FIM_VENDAS] datetime NULL,
    [INICIO_VENDAS] datetime NULL,
    [PRODUTO] varchar(100) NULL
);

CREATE TABLE [PRODUTOS_TIPOS] (
    [TIPO_PRODUTO] varchar(100) NULL
);

CREATE TABLE [PromocaoPedido] (
    [ClienteCPF] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [DataPedido] datetime NULL,
    [DESCONTO] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IdPromocao] uniqueidentifier NULL,
    [PEDIDO] int NULL
);

CREATE TABLE [PromocaoProduto] (
    [CODIGO_BARRA] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [DESCONTO] numeric(14,2) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [IdPromocao] uniqueidentifier NULL,
    [PEDIDO] int NULL
);

CREATE TABLE [SEQUENCIAIS] (
    [DESCRICAO] varchar(100) NULL,
    [Sequencia] varchar(100) NULL,
    [sequenciaCfSAt] varchar(100) NULL,
    [TABELA_COLUNA] varchar(100) NULL,
    [TAMANHO] int NULL
);

CREATE TABLE [SERIES_NF] (
    [COD_SERIE_SINTEGRA] varchar(100) NULL,
    [DESCRICAO] varchar(100) NULL,
    [ESPECIE_SERIE] varchar(100) NULL,
    [RESULTADO] numeric(14,2) NULL,
    [SERIE_NF] varchar(100) NULL,
    [UTILIZA_NA_ENTRADA] varchar(100) NULL
);

CREATE TABLE [ServiceLogError] (
    [DATA] datetime NULL,
    [Erro] varchar(100) NULL,
    [Processo] varchar(100) NULL,
    [Trace] varchar(100) NULL
);

CREATE TABLE [Shipay] (
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [DATA_CRIACAO] datetime NULL,
    [DATA_HORA_APROVACAO] datetime NULL,
    [DATA_HORA_CANCELAMENTO] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [OPERADOR] varchar(100) NULL,
    [ORDERID] varchar(100) NULL,
    [PEDIDO] int NULL,
    [STATUS] int NULL,
    [TERMINAL] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL,
    [WALLET] varchar(100) NULL
);

CREATE TABLE [Sysobjects] (
    [Name] varchar(100) NULL
);

CREATE TABLE [TABELAS_PRECO] (
    [CODIGO_TAB_PRECO] varchar(100) NULL,
    [DATA_DESATIVACAO] datetime NULL,
    [ENVIA_LOJA_VAREJO] varchar(100) NULL,
    [INATIVO] bit NULL,
    [MOEDA] varchar(100) NULL,
    [TABELA] varchar(100) NULL
);

CREATE TABLE [TABELA_ALIQUOTA_IMPOSTO_ITEM] (
    [ALIQNAC_FEDERAL] numeric(14,2) NULL,
    [ALIQ_ESTADUAL] numeric(14,2) NULL,
    [ALIQ_MUNICIPAL] numeric(14,2) NULL,
    [FIM_VIGENCIA] varchar(100) NULL,
    [INICIO_VIGENCIA] varchar(100) NULL,
    [NCM_NBS] varchar(100) NULL,
    [UF] varchar(100) NULL,
    [VERSAO] varchar(100) NULL
);

CREATE TABLE [TABELA_LX_CEST] (
    [CODIGO_CEST] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [TABELA_LX_NCM] (
    [CODIGO_NCM] varchar(100) NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid())
);

CREATE TABLE [TEF_CANCEL] (
    [CUPOM_CANCEL_CLIENTE] varchar(100) NULL,
    [CUPOM_CANCEL_LOJA] varchar(100) NULL,
    [DATA] datetime NULL,
    [DATA_HORA_TRANSACAO] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [NSU_CANCEL] varchar(100) NULL,
    [PROCESSADO] varchar(100) NULL,
    [RESULTADO] varchar(255) NULL,
    [TEF_RELATED] varchar(100) NULL,
    [TERMINAL] varchar(100) NULL
);

CREATE TABLE [TEF_QUEUE] (
    [AbortarTEF] varchar(100) NULL,
    [ADMINISTRADORA] varchar(100) NULL,
    [CODIGO_FILIAL_ORIGEM] varchar(100) NULL,
    [CODIGO_IMPRESSORA] varchar(100) NULL,
    [codigo_instituicao] varchar(100) NULL,
    [COD_AUTORIZACAO] varchar(100) NULL,
    [CUPOMFISCAL] varchar(100) NULL,
    [CUPOM_CLIENTE] varchar(100) NULL,
    [CUPOM_LOJA] varchar(100) NULL,
    [DATA] datetime NULL,
    [DATA_HORA_TRANSACAO] datetime NULL,
    [ID] uniqueidentifier NULL DEFAULT (newid()),
    [Impressora] varchar(100) NULL,
    [nome_instituicao] varchar(100) NULL,
    [NSU_AUTORIZADOR] varchar(100) NULL,
    [NSU_SITEF] varchar(100) NULL,
    [OPERADOR] varchar(100) NULL,
    [PARCELAS] varchar(100) NULL,
    [PEDIDO] int NULL,
    [PROCESSADO] varchar(100) NULL,
    [REIMPRIMIR] int NULL,
    [resposta] varchar(100) NULL,
    [RESULTADO] varchar(255) NULL,
    [TERMINAL] varchar(100) NULL,
    [Tipo_pagamento] varchar(100) NULL,
    [VALOR] numeric(14,2) NULL
);

CREATE TABLE [TIPOS_PGTO] (
    [CREDITO] bit NULL,
    [DESC_TIPO_PGTO] varchar(100) NULL,
    [DEVOLUCAO] int NULL,
    [INATIVO] bit NULL,
    [TIPO_A_VISTA] bit NULL,
    [TIPO_PGTO] varchar(100) NULL
);

CREATE TABLE [Transito] (
    [COR_PRODUTO] varchar(10) NULL,
    [EN1] varchar(100) NULL,
    [EN10] varchar(100) NULL,
    [EN11] varchar(100) NULL,
    [EN12] varchar(100) NULL,
    [EN13] varchar(100) NULL,
    [EN14] varchar(100) NULL,
    [EN15] varchar(100) NULL,
    [EN16] varchar(100) NULL,
    [EN17] varchar(100) NULL,
    [EN18] varchar(100) NULL,
    [EN19] varchar(100) NULL,
    [EN2] varchar(100) NULL,
    [EN20] varchar(100) NULL,
    [EN21] varchar(100) NULL,
    [EN22] varchar(100) NULL,
    [EN23] varchar(100) NULL,
    [EN24] varchar(100) NULL,
    [EN25] varchar(100) NULL,
    [EN26] varchar(100) NULL,
    [EN27] varchar(100) NULL,
    [EN28] varchar(100) NULL,
    [EN29] varchar(100) NULL,
    [EN3] varchar(100) NULL,
    [EN30] varchar(100) NULL,
    [EN31] varchar(100) NULL,
    [EN32] varchar(100) NULL,
    [EN33] varchar(100) NULL,
    [EN34] varchar(100) NULL,
    [EN35] varchar(100) NULL,
    [EN36] varchar(100) NULL,
    [EN37] varchar(100) NULL,
    [EN38] varchar(100) NULL,
    [EN39] varchar(100) NULL,
    [EN4] varchar(100) NULL,
    [EN40] varchar(100) NULL,
    [EN41] varchar(100) NULL,
    [EN42] varchar(100) NULL,
    [EN43] varchar(100) NULL,
    [EN44] varchar(100) NULL,
    [EN45] varchar(100) NULL,
    [EN46] varchar(100) NULL,
    [EN47] varchar(100) NULL,
    [EN48] varchar(100) NULL,
    [EN5] varchar(100) NULL,
    [EN6] varchar(100) NULL,
    [EN7] varchar(100) NULL,
    [EN8] varchar(100) NULL,
    [EN9] varchar(100) NULL,
    [FILIAL] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL,
    [QTDE_SAIDA] int NULL
);

CREATE TABLE [TRANSPORTADORAS] (
    [BAIRRO] varchar(100) NULL,
    [CEP] varchar(100) NULL,
    [CGC] varchar(100) NULL,
    [CIDADE] varchar(100) NULL,
    [CODIGO_TRANSP] varchar(100) NULL,
    [COMPLEMENTO] varchar(100) NULL,
    [DDD] varchar(100) NULL,
    [EMAIL] varchar(100) NULL,
    [ENDERECO] varchar(100) NULL,
    [INSCRICAO] varchar(100) NULL,
    [RAZAO_SOCIAL] varchar(100) NULL,
    [TELEFONE] varchar(100) NULL,
    [TRANSPORTADORA] varchar(100) NULL,
    [UF] varchar(100) NULL
);

CREATE TABLE [Unidades_federacao] (
    [UF] varchar(100) NULL
);

CREATE TABLE [W_LJ_TRANSITO_PRODUTO_PENDENTE] (
    [FILIAL] varchar(100) NULL,
    [PRODUTO] varchar(100) NULL
);

-- SQL functions of the ERP that the layer calls, with plain bodies worked out from their callers.
GO
-- The next cash entry code (char(7)) of the store's terminal: cash entries and the sales' payments share the series.
CREATE FUNCTION [dbo].[fn_GetNextPaymentSequence] (@CODIGO_FILIAL varchar(6), @TERMINAL varchar(3), @DATA datetime)
RETURNS char(7)
AS
BEGIN
    DECLARE @ULTIMO int
    SELECT @ULTIMO = MAX(CONVERT(int, L.LANCAMENTO_CAIXA))
        FROM (SELECT LANCAMENTO_CAIXA FROM [LOJA_CAIXA_LANCAMENTOS] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TERMINAL = @TERMINAL
              UNION ALL
              SELECT LANCAMENTO_CAIXA FROM [LOJA_VENDA_PGTO] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TERMINAL = @TERMINAL) L
        WHERE ISNUMERIC(L.LANCAMENTO_CAIXA) = 1
    RETURN RIGHT('0000000' + CONVERT(varchar(7), ISNULL(@ULTIMO, 0) + 1), 7)
END
GO

-- The rate of a tax (@ID_IMPOSTO, 1 = ICMS) for a fiscal classification sold by a store to a customer. No table of this
-- schema ties an exception to a classification, customer or store, so it is the tax's own rate.
CREATE FUNCTION [dbo].[FN_TAXEXCEPTION] (@CLASSIF_FISCAL varchar(10), @CLIFOR varchar(6), @FILIAL varchar(25), @ID_IMPOSTO int, @DATA datetime)
RETURNS numeric(14,2)
AS
BEGIN
    RETURN (SELECT ALIQUOTA FROM [CTB_LX_IMPOSTO_TIPO] WHERE ID_IMPOSTO = @ID_IMPOSTO)
END
GO
-- A text as the NF-e takes it: accented letters and cedilla become plain letters.
CREATE FUNCTION [dbo].[FX_REPLACE_CARACTER_ESPECIAL_NFE] (@TIPO int, @TEXTO varchar(8000))
RETURNS varchar(8000)
AS
BEGIN
    DECLARE @DE nvarchar(60), @PARA varchar(60), @I int
    SELECT @DE = N'áàâãäéèêëíìîïóòôõöúùûüçñÁÀÂÃÄÉÈÊËÍÌÎÏÓÒÔÕÖÚÙÛÜÇÑ', @PARA = 'aaaaaeeeeiiiiooooouuuucnAAAAAEEEEIIIIOOOOOUUUUCN', @I = 1
    WHILE @I <= LEN(@DE)
    BEGIN
        SET @TEXTO = REPLACE(@TEXTO, SUBSTRING(@DE, @I, 1), SUBSTRING(@PARA, @I, 1))
        SET @I = @I + 1
    END
    RETURN @TEXTO
END
GO

-- The rate of a currency on a date, as the payments take it (Pagamento.InsertParcela keeps it as COTACAO and the value in
-- that currency as VALOR_MOEDA = value / (rate / 100)): the value in reais of 100 units of the currency, from its last
-- quote up to that date (MOEDAS_COTACAO: the value of one unit); the real (R$), the currency of the store's values, is 100.
-- The callers pass @TIPO 1 and @VALOR null.
CREATE FUNCTION [dbo].[fx_cambio] (@TIPO int, @MOEDA varchar(6), @DATA datetime, @VALOR numeric(14,2))
RETURNS numeric(14,4)
AS
BEGIN
    IF RTRIM(@MOEDA) = 'R$'
        RETURN 100
    RETURN (SELECT TOP 1 COTACAO * 100 FROM [MOEDAS_COTACAO] WHERE MOEDA = @MOEDA AND DATA <= @DATA ORDER BY DATA DESC)
END
GO
-- The tax exception (CTB_EXCECAO_IMPOSTO) of an item the store puts on a note: no table of this schema holds the rules that
-- tie an exception to an operation, customer or product, so it is the exception the store last gave that product on its
-- notes of that nature of operation up to that date, unless the caller names one (@ID_EXCECAO_IMPOSTO); none, NULL (the
-- item takes the taxes of its classification).
CREATE FUNCTION [dbo].[fn_InvoiceTaxExpt] (@TIPO_OPERACAO int, @CODIGO_CLIENTE varchar(14), @INDICADOR_CFOP varchar(2), @ENTRADA_SAIDA char(1),
    @FILIAL varchar(25), @DATA datetime, @TRIBUT_ORIGEM varchar(2), @NATUREZA_OPERACAO varchar(10), @PRODUTO varchar(20), @NOME_CLIENTE varchar(40),
    @TIPO_ITEM char(1), @OPERACAO_FISCAL varchar(15), @CODIGO_FILIAL varchar(6), @ID_EXCECAO_IMPOSTO int = NULL)
RETURNS int
AS
BEGIN
    IF @ID_EXCECAO_IMPOSTO IS NOT NULL   -- an exception the caller names stands
        RETURN @ID_EXCECAO_IMPOSTO
    RETURN (SELECT TOP 1 I.ID_EXCECAO_IMPOSTO
        FROM [LOJA_NOTA_FISCAL_ITEM] I
            JOIN [LOJA_NOTA_FISCAL] N ON N.CODIGO_FILIAL = I.CODIGO_FILIAL AND N.NF_NUMERO = I.NF_NUMERO AND N.SERIE_NF = I.SERIE_NF
            JOIN [CTB_EXCECAO_IMPOSTO] E ON E.ID_EXCECAO_IMPOSTO = I.ID_EXCECAO_IMPOSTO
        WHERE I.CODIGO_FILIAL = @CODIGO_FILIAL AND I.CODIGO_ITEM = @PRODUTO AND N.NATUREZA_OPERACAO_CODIGO = @NATUREZA_OPERACAO
            AND ISNULL(N.NOTA_CANCELADA, 0) = 0 AND (@DATA IS NULL OR N.EMISSAO <= @DATA)
        ORDER BY N.EMISSAO DESC, N.DATA_HORA_EMISSAO DESC)
END
GO
-- Stored procedures of the ERP that the layer calls and Config.ValidProcedures requires (OBJECT_ID(name, 'P')).
-- Those whose work follows from their callers have plain bodies (SP_GETNEXTFISCALNUMBER: the next invoice number of
-- the store and series; the notes made from a movement; the complementary note); the others stop with an error naming
-- them. Parameters as the callers pass them.
GO
CREATE PROCEDURE [SP_GETNEXTFISCALNUMBER] @FILIAL varchar(25), @SERIE_NF varchar(6)
AS
BEGIN
    SELECT CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF.NF_NUMERO) = 1 THEN CONVERT(int, NF.NF_NUMERO) END), 0) + 1)
        FROM [LOJA_NOTA_FISCAL] NF
            JOIN [LOJAS_VAREJO] LV ON LV.CODIGO_FILIAL = NF.CODIGO_FILIAL
        WHERE LV.FILIAL = @FILIAL AND NF.SERIE_NF = @SERIE_NF
END
GO
-- The NF-e of a note of the store, as the callers send it to InvoiCy (NFeMigrate): the Envio document that the biz layer
-- also builds (NotaFiscal.GerarXMLEnvio), made from the note as it is kept: ide (its number, series, model and nature),
-- emit (the store), dest (the customer, or the partner of a movement), the items with their ICMS, PIS and COFINS, the
-- totals, the freight and the additional information. @FILIAL is the store's code or name, @TIPO the kind of emission
-- (tpEmis, 1 normal), @REFERENCIAS the access keys of the notes it refers to (NFref), with or without commas.
CREATE PROCEDURE [GERAR_NFE_SEFAZ] @NF_NUMERO varchar(15), @SERIE_NF varchar(6), @FILIAL varchar(25), @TIPO int, @REFERENCIAS varchar(8000) = NULL
AS
BEGIN
    DECLARE @CODIGO_FILIAL varchar(6), @MODELO varchar(2), @SERIE varchar(6), @NUMERO varchar(15), @UF varchar(2), @MUNICIPIO varchar(7),
        @CNPJ varchar(20), @AMBIENTE varchar(1), @CRT varchar(1), @FUSO int, @XML varchar(max), @DEST varchar(max), @DOC varchar(20),
        @CFOP varchar(10), @ITENS varchar(max), @CHAVES varchar(8000), @REFS varchar(max),
        @ITEM varchar(8), @SUB int, @PRODUTO varchar(20), @DESCRICAO varchar(200), @NCM varchar(10), @CFOP_ITEM varchar(10), @UNIDADE varchar(10),
        @QTDE numeric(14,4), @PRECO numeric(14,2), @DESCONTO numeric(14,2), @CST varchar(3),
        @ICMS_BASE numeric(14,2), @ICMS_TAXA numeric(14,4), @ICMS_VALOR numeric(14,2), @PIS_BASE numeric(14,2), @PIS_TAXA numeric(14,4), @PIS_VALOR numeric(14,2),
        @COFINS_BASE numeric(14,2), @COFINS_TAXA numeric(14,4), @COFINS_VALOR numeric(14,2),
        @T_BASE numeric(14,2), @T_ICMS numeric(14,2), @T_PIS numeric(14,2), @T_COFINS numeric(14,2), @T_PROD numeric(14,2)

    SELECT @CODIGO_FILIAL = NF.CODIGO_FILIAL FROM [LOJA_NOTA_FISCAL] NF
        WHERE NF.NF_NUMERO = @NF_NUMERO AND NF.SERIE_NF = @SERIE_NF
            AND (NF.CODIGO_FILIAL = @FILIAL OR NF.CODIGO_FILIAL = (SELECT LV.CODIGO_FILIAL FROM [LOJAS_VAREJO] LV WHERE LV.FILIAL = @FILIAL))
    IF @CODIGO_FILIAL IS NULL
        RAISERROR('GERAR_NFE_SEFAZ: nota %s série %s da loja %s não encontrada.', 16, 1, @NF_NUMERO, @SERIE_NF, @FILIAL)

    -- the store (emit): its partner record (CADASTRO_CLI_FOR of the store's name), CNPJ and IBGE codes of its city and state
    SELECT @CNPJ = REPLACE(REPLACE(REPLACE(RTRIM(ISNULL(NULLIF(D.CGC_CPF, ''), (SELECT F.CGC_CPF FROM [FILIAIS] F WHERE F.COD_FILIAL = C.CODIGO_FILIAL))), '.', ''), '/', ''), '-', ''),
            @MUNICIPIO = ISNULL(NULLIF(RTRIM(D.COD_MUNICIPIO_IBGE), ''), (SELECT MAX(M.COD_MUNICIPIO_IBGE) FROM [LCF_LX_MUNICIPIO] M JOIN [LCF_LX_UF] U ON U.ID_UF = M.ID_UF
                WHERE U.UF = RTRIM(D.UF) AND M.DESC_MUNICIPIO = dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, D.CIDADE)))
        FROM [LOJAS_VAREJO] C LEFT JOIN [CADASTRO_CLI_FOR] D ON D.NOME_CLIFOR = C.FILIAL
        WHERE C.CODIGO_FILIAL = @CODIGO_FILIAL
    IF ISNULL(@CNPJ, '') = ''
        RAISERROR('GERAR_NFE_SEFAZ: a loja %s não tem CNPJ.', 16, 1, @CODIGO_FILIAL)
    SET @UF = LEFT(@MUNICIPIO, 2)
    SELECT @AMBIENTE = CASE WHEN RTRIM(VALOR_ATUAL) = '1' THEN '1' ELSE '2' END FROM [PARAMETROS] WHERE PARAMETRO = 'Migrate.TipoAmbiente'
    SELECT @CRT = CASE WHEN RTRIM(VALOR_ATUAL) IN ('1', '2', '3') THEN RTRIM(VALOR_ATUAL) ELSE '3' END FROM [PARAMETROS] WHERE PARAMETRO = 'Migrate.CRT'
    SELECT @AMBIENTE = ISNULL(@AMBIENTE, '2'), @CRT = ISNULL(@CRT, '3'), @FUSO = DATEDIFF(minute, GETUTCDATE(), GETDATE())

    SELECT @MODELO = ISNULL(G.NUMERO_MODELO_FISCAL, NF.NUMERO_MODELO_FISCAL),
            @SERIE = ISNULL(NULLIF(RTRIM(S.COD_SERIE_SINTEGRA), ''), RTRIM(NF.SERIE_NF)),
            @NUMERO = RTRIM(NF.NF_NUMERO), @CFOP = RTRIM(NF.NATUREZA_OPERACAO_CODIGO)
        FROM [LOJA_NOTA_FISCAL] NF
            LEFT JOIN [SERIES_NF] S ON S.SERIE_NF = NF.SERIE_NF
            LEFT JOIN [CTB_ESPECIE_SERIE] G ON G.ESPECIE_SERIE = S.ESPECIE_SERIE
        WHERE NF.CODIGO_FILIAL = @CODIGO_FILIAL AND NF.NF_NUMERO = @NF_NUMERO AND NF.SERIE_NF = @SERIE_NF
    IF ISNUMERIC(@SERIE) = 1 SET @SERIE = CONVERT(varchar(6), CONVERT(int, @SERIE))
    IF ISNUMERIC(@NUMERO) = 1 SET @NUMERO = CONVERT(varchar(15), CONVERT(int, @NUMERO))

    -- the notes referred to: access keys of 44 digits
    SELECT @REFS = '', @CHAVES = REPLACE(REPLACE(ISNULL(@REFERENCIAS, ''), ',', ''), ' ', '')
    WHILE LEN(@CHAVES) >= 44
    BEGIN
        SET @REFS = @REFS + '<NFRefItem><refNFe>' + LEFT(@CHAVES, 44) + '</refNFe></NFRefItem>'
        SET @CHAVES = SUBSTRING(@CHAVES, 45, 8000)
    END
    IF @REFS <> '' SET @REFS = '<NFRef>' + @REFS + '</NFRef>'

    SELECT @XML = '<Envio><ModeloDocumento>' + CASE WHEN @MODELO = '55' THEN 'NFe' ELSE 'NFCe' END + '</ModeloDocumento><Versao>4.00</Versao>'
            + '<ide><cUF>' + ISNULL(@UF, '') + '</cUF><natOp>' + ISNULL(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(N.NATUREZA_OPERACAO)), @CFOP) + '</natOp>'
            + '<mod>' + ISNULL(@MODELO, '') + '</mod><serie>' + @SERIE + '</serie><nNF>' + @NUMERO + '</nNF>'
            + '<dhEmi>' + REPLACE(CONVERT(varchar(19), GETDATE(), 120), ' ', 'T') + '</dhEmi>'
            + '<fusoHorario>' + CASE WHEN @FUSO < 0 THEN '-' ELSE '+' END + RIGHT('0' + CONVERT(varchar(2), ABS(@FUSO) / 60), 2) + ':' + RIGHT('0' + CONVERT(varchar(2), ABS(@FUSO) % 60), 2) + '</fusoHorario>'
            + '<tpNf>' + CASE WHEN O.INDICA_ENTRADA_SAIDA = 'E' THEN '0' ELSE '1' END + '</tpNf><idDest>1</idDest>'
            + '<indFinal>' + CASE WHEN NF.INDICA_CONSUMIDOR_FINAL = 1 THEN '1' ELSE '0' END + '</indFinal><indPres>1</indPres>'
            + '<cMunFg>' + ISNULL(@MUNICIPIO, '') + '</cMunFg><tpImp>' + CASE WHEN @MODELO = '55' THEN '1' ELSE '4' END + '</tpImp>'
            + '<tpEmis>' + CONVERT(varchar(2), ISNULL(@TIPO, 1)) + '</tpEmis><tpAmb>' + @AMBIENTE + '</tpAmb>'
            + '<finNFe>' + ISNULL(NULLIF(RTRIM(NF.FIN_EMISSAO_NFE), ''), '1') + '</finNFe>' + @REFS + '</ide>'
            + '<emit><CNPJ_emit>' + @CNPJ + '</CNPJ_emit><xNome>' + ISNULL(REPLACE(REPLACE(REPLACE(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(ISNULL(NULLIF(D.RAZAO_SOCIAL, ''), C.FILIAL))), '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), '') + '</xNome>'
            + '<xFant>' + ISNULL(REPLACE(REPLACE(REPLACE(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(C.FILIAL)), '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), '') + '</xFant><IE>' + ISNULL(REPLACE(REPLACE(RTRIM(D.RG_IE), '.', ''), '-', ''), '') + '</IE><CRT>' + @CRT + '</CRT>'
            + CASE WHEN ISNULL(D.ENDERECO, '') = '' THEN '' ELSE '<enderEmit><xLgr>' + dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(D.ENDERECO)) + '</xLgr>'
                + '<nro>' + ISNULL(RTRIM(D.Numero), 'SN') + '</nro>' + CASE WHEN ISNULL(D.COMPLEMENTO, '') = '' THEN '' ELSE '<xCpl>' + dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(D.COMPLEMENTO)) + '</xCpl>' END
                + '<xBairro>' + ISNULL(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(D.BAIRRO)), '') + '</xBairro><cMun>' + ISNULL(@MUNICIPIO, '') + '</cMun>'
                + '<xMun>' + ISNULL(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(D.CIDADE)), '') + '</xMun><UF>' + ISNULL(RTRIM(D.UF), '') + '</UF>'
                + '<CEP>' + ISNULL(REPLACE(RTRIM(D.CEP), '-', ''), '') + '</CEP><cPais>1058</cPais><xPais>BRASIL</xPais>'
                + CASE WHEN ISNULL(D.TELEFONE1, '') = '' THEN '' ELSE '<fone>' + ISNULL(RTRIM(D.DDD1), '') + RTRIM(D.TELEFONE1) + '</fone>' END + '</enderEmit>' END
            + '</emit>'
        FROM [LOJA_NOTA_FISCAL] NF
            JOIN [LOJAS_VAREJO] C ON C.CODIGO_FILIAL = NF.CODIGO_FILIAL
            LEFT JOIN [CADASTRO_CLI_FOR] D ON D.NOME_CLIFOR = C.FILIAL
            LEFT JOIN [LOJAS_NATUREZA_OPERACAO] N ON N.NATUREZA_OPERACAO_CODIGO = NF.NATUREZA_OPERACAO_CODIGO
            LEFT JOIN [CTB_LX_TIPO_OPERACAO] O ON O.CTB_TIPO_OPERACAO = N.CTB_TIPO_OPERACAO
        WHERE NF.CODIGO_FILIAL = @CODIGO_FILIAL AND NF.NF_NUMERO = @NF_NUMERO AND NF.SERIE_NF = @SERIE_NF

    -- dest: the customer of a sale, or the partner (COD_CLIFOR) of a movement; in homologation its name is the one SEFAZ asks for
    SELECT @DOC = REPLACE(REPLACE(REPLACE(RTRIM(ISNULL(B.CPF_CGC, K.CGC_CPF)), '.', ''), '/', ''), '-', ''),
            @DEST = '<xNome_dest>' + CASE WHEN @AMBIENTE = '2' THEN 'NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL'
                    ELSE ISNULL(REPLACE(REPLACE(REPLACE(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(ISNULL(B.CLIENTE_VAREJO, ISNULL(NULLIF(K.RAZAO_SOCIAL, ''), K.NOME_CLIFOR)))), '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), '') END
                + '</xNome_dest><indIEDest>9</indIEDest>'
                + CASE WHEN ISNULL(ISNULL(B.ENDERECO, K.ENDERECO), '') = '' THEN '' ELSE '<enderDest><xLgr_dest>' + dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(ISNULL(B.ENDERECO, K.ENDERECO))) + '</xLgr_dest>'
                    + '<nro_dest>' + ISNULL(RTRIM(ISNULL(B.Numero, K.Numero)), 'SN') + '</nro_dest><xBairro_dest>' + ISNULL(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(ISNULL(B.BAIRRO, K.BAIRRO))), '') + '</xBairro_dest>'
                    + '<xMun_dest>' + ISNULL(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(ISNULL(B.CIDADE, K.CIDADE))), '') + '</xMun_dest><UF_dest>' + ISNULL(RTRIM(ISNULL(B.UF, K.UF)), '') + '</UF_dest>'
                    + '<CEP_dest>' + ISNULL(REPLACE(RTRIM(ISNULL(B.CEP, K.CEP)), '-', ''), '') + '</CEP_dest><cPais_dest>1058</cPais_dest><xPais_dest>BRASIL</xPais_dest></enderDest>' END
        FROM [LOJA_NOTA_FISCAL] NF
            LEFT JOIN [CLIENTES_VAREJO] B ON B.CODIGO_CLIENTE = NF.CODIGO_CLIENTE
            LEFT JOIN [CADASTRO_CLI_FOR] K ON K.CLIFOR = NF.COD_CLIFOR
        WHERE NF.CODIGO_FILIAL = @CODIGO_FILIAL AND NF.NF_NUMERO = @NF_NUMERO AND NF.SERIE_NF = @SERIE_NF
    IF ISNULL(@DOC, '') <> ''
        SET @XML = @XML + '<dest>' + CASE WHEN LEN(@DOC) = 11 THEN '<CPF_dest>' + @DOC + '</CPF_dest>' ELSE '<CNPJ_dest>' + @DOC + '</CNPJ_dest>' END + @DEST + '</dest>'

    -- the items, each with its taxes (LOJA_NOTA_FISCAL_IMPOSTO by the tax's technical name)
    SELECT @ITENS = '', @T_BASE = 0, @T_ICMS = 0, @T_PIS = 0, @T_COFINS = 0, @T_PROD = 0
    DECLARE ITENS CURSOR FOR
        SELECT I.ITEM_IMPRESSAO, ISNULL(I.SUB_ITEM_TAMANHO, 0), RTRIM(I.CODIGO_ITEM), RTRIM(I.DESCRICAO_ITEM), RTRIM(ISNULL(I.CLASSIF_FISCAL, P.CLASSIF_FISCAL)),
                ISNULL(NULLIF(RTRIM(I.CODIGO_FISCAL_OPERACAO), ''), @CFOP), RTRIM(ISNULL(I.UNIDADE, P.UNIDADE)), I.QTDE_ITEM, I.PRECO_UNITARIO, ISNULL(I.DESCONTO_ITEM, 0),
                ISNULL(NULLIF(RTRIM(I.TRIBUT_ICMS), ''), ISNULL(E.SITUACAO_TRIBUTARIA, '00'))
            FROM [LOJA_NOTA_FISCAL_ITEM] I
                LEFT JOIN [PRODUTOS] P ON P.PRODUTO = I.CODIGO_ITEM
                LEFT JOIN [CTB_EXCECAO_IMPOSTO_ITEM] E ON E.ID_EXCECAO_IMPOSTO = I.ID_EXCECAO_IMPOSTO AND E.ID_IMPOSTO = 1
            WHERE I.CODIGO_FILIAL = @CODIGO_FILIAL AND I.NF_NUMERO = @NF_NUMERO AND I.SERIE_NF = @SERIE_NF
            ORDER BY I.ITEM_IMPRESSAO, I.SUB_ITEM_TAMANHO
    OPEN ITENS
    FETCH NEXT FROM ITENS INTO @ITEM, @SUB, @PRODUTO, @DESCRICAO, @NCM, @CFOP_ITEM, @UNIDADE, @QTDE, @PRECO, @DESCONTO, @CST
    WHILE @@FETCH_STATUS = 0
    BEGIN
        SET @DESCRICAO = REPLACE(REPLACE(REPLACE(@DESCRICAO, '&', '&amp;'), '<', '&lt;'), '>', '&gt;')   -- texts typed in the store, as XML text
        SELECT @ICMS_BASE = NULL, @ICMS_TAXA = NULL, @ICMS_VALOR = NULL, @PIS_BASE = NULL, @PIS_TAXA = NULL, @PIS_VALOR = NULL,
            @COFINS_BASE = NULL, @COFINS_TAXA = NULL, @COFINS_VALOR = NULL
        SELECT @ICMS_BASE = X.BASE_IMPOSTO, @ICMS_TAXA = X.TAXA_IMPOSTO, @ICMS_VALOR = X.VALOR_IMPOSTO
            FROM [LOJA_NOTA_FISCAL_IMPOSTO] X JOIN [CTB_LX_IMPOSTO_TIPO] T ON T.ID_IMPOSTO = X.ID_IMPOSTO
            WHERE X.CODIGO_FILIAL = @CODIGO_FILIAL AND X.NF_NUMERO = @NF_NUMERO AND X.SERIE_NF = @SERIE_NF AND X.ITEM_IMPRESSAO = @ITEM
                AND ISNULL(X.SUB_ITEM_TAMANHO, 0) = @SUB AND RTRIM(ISNULL(T.nome_tecnico, T.IMPOSTO)) = 'ICMS'
        SELECT @PIS_BASE = X.BASE_IMPOSTO, @PIS_TAXA = X.TAXA_IMPOSTO, @PIS_VALOR = X.VALOR_IMPOSTO
            FROM [LOJA_NOTA_FISCAL_IMPOSTO] X JOIN [CTB_LX_IMPOSTO_TIPO] T ON T.ID_IMPOSTO = X.ID_IMPOSTO
            WHERE X.CODIGO_FILIAL = @CODIGO_FILIAL AND X.NF_NUMERO = @NF_NUMERO AND X.SERIE_NF = @SERIE_NF AND X.ITEM_IMPRESSAO = @ITEM
                AND ISNULL(X.SUB_ITEM_TAMANHO, 0) = @SUB AND RTRIM(ISNULL(T.nome_tecnico, T.IMPOSTO)) = 'PIS'
        SELECT @COFINS_BASE = X.BASE_IMPOSTO, @COFINS_TAXA = X.TAXA_IMPOSTO, @COFINS_VALOR = X.VALOR_IMPOSTO
            FROM [LOJA_NOTA_FISCAL_IMPOSTO] X JOIN [CTB_LX_IMPOSTO_TIPO] T ON T.ID_IMPOSTO = X.ID_IMPOSTO
            WHERE X.CODIGO_FILIAL = @CODIGO_FILIAL AND X.NF_NUMERO = @NF_NUMERO AND X.SERIE_NF = @SERIE_NF AND X.ITEM_IMPRESSAO = @ITEM
                AND ISNULL(X.SUB_ITEM_TAMANHO, 0) = @SUB AND RTRIM(ISNULL(T.nome_tecnico, T.IMPOSTO)) = 'COFINS'
        IF @CST NOT IN ('00', '10', '20', '30', '70', '90')   -- no ICMS shown under this tax situation
            SELECT @ICMS_BASE = 0, @ICMS_TAXA = 0, @ICMS_VALOR = 0

        SET @ITENS = @ITENS + '<detItem><prod><cProd>' + ISNULL(@PRODUTO, '0') + '</cProd>'
            + '<xProd>' + CASE WHEN @AMBIENTE = '2' THEN 'NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL' ELSE ISNULL(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, @DESCRICAO), '') END + '</xProd>'
            + '<NCM>' + ISNULL(@NCM, '') + '</NCM><CFOP>' + ISNULL(@CFOP_ITEM, '') + '</CFOP><uCOM>' + ISNULL(@UNIDADE, '') + '</uCOM>'
            + '<qCOM>' + LTRIM(STR(@QTDE, 18, 4)) + '</qCOM><vUnCom>' + LTRIM(STR(@PRECO, 18, 2)) + '</vUnCom><vProd>' + LTRIM(STR(@QTDE * @PRECO, 18, 2)) + '</vProd>'
            + '<uTrib>' + ISNULL(@UNIDADE, '') + '</uTrib><qTrib>' + LTRIM(STR(@QTDE, 18, 4)) + '</qTrib><vUnTrib>' + LTRIM(STR(@PRECO, 18, 2)) + '</vUnTrib>'
            + '<vSeg>0.00</vSeg><vDesc>' + LTRIM(STR(@DESCONTO, 18, 2)) + '</vDesc><indTot>1</indTot><nTipoItem>0</nTipoItem></prod><imposto>'
            + '<ICMS><orig>0</orig><CST>' + @CST + '</CST><modBC>3</modBC><vBC>' + LTRIM(STR(ISNULL(@ICMS_BASE, 0), 18, 2)) + '</vBC>'
            + '<pICMS>' + LTRIM(STR(ISNULL(@ICMS_TAXA, 0), 18, 4)) + '</pICMS><vICMS_icms>' + LTRIM(STR(ISNULL(@ICMS_VALOR, 0), 18, 2)) + '</vICMS_icms></ICMS>'
            + CASE WHEN @PIS_BASE IS NULL THEN '<PIS><CST_pis>07</CST_pis></PIS>' ELSE '<PIS><CST_pis>01</CST_pis><vBC_pis>' + LTRIM(STR(@PIS_BASE, 18, 2)) + '</vBC_pis>'
                + '<pPIS>' + LTRIM(STR(ISNULL(@PIS_TAXA, 0), 18, 4)) + '</pPIS><vPIS>' + LTRIM(STR(ISNULL(@PIS_VALOR, 0), 18, 2)) + '</vPIS></PIS>' END
            + CASE WHEN @COFINS_BASE IS NULL THEN '<COFINS><CST_cofins>07</CST_cofins></COFINS>' ELSE '<COFINS><CST_cofins>01</CST_cofins><vBC_cofins>' + LTRIM(STR(@COFINS_BASE, 18, 2)) + '</vBC_cofins>'
                + '<pCOFINS>' + LTRIM(STR(ISNULL(@COFINS_TAXA, 0), 18, 4)) + '</pCOFINS><vCOFINS>' + LTRIM(STR(ISNULL(@COFINS_VALOR, 0), 18, 2)) + '</vCOFINS></COFINS>' END
            + '<CSTIPI><CST_IPI>53</CST_IPI></CSTIPI></imposto></detItem>'
        SELECT @T_BASE = @T_BASE + ISNULL(@ICMS_BASE, 0), @T_ICMS = @T_ICMS + ISNULL(@ICMS_VALOR, 0), @T_PIS = @T_PIS + ISNULL(@PIS_VALOR, 0),
            @T_COFINS = @T_COFINS + ISNULL(@COFINS_VALOR, 0), @T_PROD = @T_PROD + @QTDE * @PRECO
        FETCH NEXT FROM ITENS INTO @ITEM, @SUB, @PRODUTO, @DESCRICAO, @NCM, @CFOP_ITEM, @UNIDADE, @QTDE, @PRECO, @DESCONTO, @CST
    END
    CLOSE ITENS
    DEALLOCATE ITENS

    SELECT @XML = @XML + '<det>' + @ITENS + '</det><total><ICMStot><vBC_ttlnfe>' + LTRIM(STR(@T_BASE, 18, 2)) + '</vBC_ttlnfe>'
            + '<vICMS_ttlnfe>' + LTRIM(STR(@T_ICMS, 18, 2)) + '</vICMS_ttlnfe><vICMSDeson_ttlnfe>0.00</vICMSDeson_ttlnfe><vBCST_ttlnfe>0.00</vBCST_ttlnfe><vST_ttlnfe>0.00</vST_ttlnfe>'
            + '<vProd_ttlnfe>' + LTRIM(STR(@T_PROD, 18, 2)) + '</vProd_ttlnfe><vFrete_ttlnfe>' + LTRIM(STR(ISNULL(NF.FRETE, 0), 18, 2)) + '</vFrete_ttlnfe>'
            + '<vSeg_ttlnfe>' + LTRIM(STR(ISNULL(NF.SEGURO, 0), 18, 2)) + '</vSeg_ttlnfe><vDesc_ttlnfe>' + LTRIM(STR(ISNULL(NF.DESCONTO, 0), 18, 2)) + '</vDesc_ttlnfe><vII_ttlnfe>0</vII_ttlnfe>'
            + '<vIPI_ttlnfe>0.00</vIPI_ttlnfe><vPIS_ttlnfe>' + LTRIM(STR(@T_PIS, 18, 2)) + '</vPIS_ttlnfe><vCOFINS_ttlnfe>' + LTRIM(STR(@T_COFINS, 18, 2)) + '</vCOFINS_ttlnfe>'
            + '<vOutro>' + LTRIM(STR(ISNULL(NF.ENCARGO, 0), 18, 2)) + '</vOutro><vNF>' + LTRIM(STR(ISNULL(NF.VALOR_TOTAL, 0), 18, 2)) + '</vNF></ICMStot></total>'
            + '<transp><modFrete>' + ISNULL(NULLIF(RTRIM(NF.FRETE_A_PAGAR), ''), '9') + '</modFrete></transp>'
            + '<infAdic><infCpl>' + ISNULL(REPLACE(REPLACE(REPLACE(dbo.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, RTRIM(NF.INFORMACAO_COMPLEMENTAR)), '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), '') + '</infCpl></infAdic></Envio>'
        FROM [LOJA_NOTA_FISCAL] NF
        WHERE NF.CODIGO_FILIAL = @CODIGO_FILIAL AND NF.NF_NUMERO = @NF_NUMERO AND NF.SERIE_NF = @SERIE_NF
    SELECT @XML
END
GO
-- The NF-e of a note sent again (a rejected note, or one SEFAZ does not know): the note of that number and series, of
-- the store the database works for when several stores have it, made again by GERAR_NFE_SEFAZ with the keys it refers to.
CREATE PROCEDURE [REENVIAR_NOTA] @NF_NUMERO varchar(15), @SERIE_NF varchar(6), @REFERENCIAS varchar(8000) = NULL
AS
BEGIN
    DECLARE @CODIGO_FILIAL varchar(6)
    SELECT TOP 1 @CODIGO_FILIAL = CODIGO_FILIAL FROM [LOJA_NOTA_FISCAL]
        WHERE NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF
        ORDER BY CASE WHEN CODIGO_FILIAL = (SELECT VALOR_ATUAL FROM [PARAMETROS] WHERE PARAMETRO = 'PKT_LOJA_VENDA') THEN 0 ELSE 1 END
    IF @CODIGO_FILIAL IS NULL
        RAISERROR('REENVIAR_NOTA: nota %s série %s não encontrada.', 16, 1, @NF_NUMERO, @SERIE_NF)
    EXEC [GERAR_NFE_SEFAZ] @NF_NUMERO, @SERIE_NF, @CODIGO_FILIAL, 1, @REFERENCIAS
END
GO
-- The NF-e of a sale (ticket of a store and day): the sale's items and totals, in the store's NF-e series of a sale
-- (parameter SeriePj) with the next number, referring to the sale's own note (or the one @nfNumero names), waiting to be
-- sent (STATUS_NFE 1); the sale's payment then names it (NF_Numero_Referencia). The caller passes @TIPO 2.
CREATE PROCEDURE [LX_GERAR_NFE_VENDA] @CODIGO_FILIAL varchar(6), @TICKET varchar(8), @DATA_VENDA varchar(30), @TIPO int,
    @TRANSPORTADORA varchar(25) = NULL, @VOLUMES int = NULL, @PESO numeric(14,3) = NULL, @TIPO_FRETE varchar(10) = NULL,
    @INFORMACAO_ADICIONAL varchar(8000) = NULL, @nfNumero varchar(15) = NULL
AS
BEGIN
    DECLARE @DATA datetime, @TERMINAL varchar(3), @LANCAMENTO varchar(7), @SERIE_NF varchar(6), @NATUREZA varchar(10), @NF_NUMERO varchar(15),
        @NF_ORIGEM varchar(15), @SERIE_ORIGEM varchar(6)
    SET @DATA = CONVERT(datetime, @DATA_VENDA)
    SELECT @TERMINAL = TERMINAL, @LANCAMENTO = LANCAMENTO_CAIXA FROM [LOJA_VENDA] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TICKET = @TICKET AND DATA_VENDA = @DATA
    IF @LANCAMENTO IS NULL
        RAISERROR('LX_GERAR_NFE_VENDA: venda %s de %s da loja %s não encontrada.', 16, 1, @TICKET, @DATA_VENDA, @CODIGO_FILIAL)
    IF EXISTS (SELECT 1 FROM [LOJA_VENDA_PGTO] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TERMINAL = @TERMINAL AND LANCAMENTO_CAIXA = @LANCAMENTO AND ISNULL(NF_Numero_Referencia, '') <> '')
        RAISERROR('LX_GERAR_NFE_VENDA: a venda %s já tem NF-e.', 16, 1, @TICKET)
    -- the series and nature of the store's NF-e of a sale (parameters SeriePj, NaturezaVendaNFe)
    SELECT @SERIE_NF = RTRIM(VALOR_ATUAL) FROM [PARAMETROS] WHERE PARAMETRO = 'SeriePj'
    SELECT @NATUREZA = RTRIM(VALOR_ATUAL) FROM [PARAMETROS] WHERE PARAMETRO = 'NaturezaVendaNFe'
    IF ISNULL(@SERIE_NF, '') = ''
        RAISERROR('LX_GERAR_NFE_VENDA: parâmetro SeriePj (série da NF-e de venda) sem valor.', 16, 1)
    -- the sale's own note (NFC-e), or the one the caller names, is the note referred to
    SELECT @NF_ORIGEM = ISNULL(@nfNumero, NUMERO_FISCAL_VENDA), @SERIE_ORIGEM = SERIE_NF_SAIDA
        FROM [LOJA_VENDA_PGTO] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TERMINAL = @TERMINAL AND LANCAMENTO_CAIXA = @LANCAMENTO
    -- the next number of the store's series, as SP_GETNEXTFISCALNUMBER gives it
    SELECT @NF_NUMERO = CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF_NUMERO) = 1 THEN CONVERT(int, NF_NUMERO) END), 0) + 1)
        FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND SERIE_NF = @SERIE_NF

    BEGIN TRANSACTION
    INSERT INTO [LOJA_NOTA_FISCAL_ITEM] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, CODIGO_ITEM, Referencia, CODIGO_BARRA, DESCRICAO_ITEM,
            UNIDADE, CLASSIF_FISCAL, CODIGO_FISCAL_OPERACAO, TRIBUT_ICMS, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, RIGHT('0000' + CONVERT(varchar(4), ROW_NUMBER() OVER (ORDER BY B.Item)), 4), 0,
                B.PRODUTO, B.COR_PRODUTO, B.CODIGO_BARRA, P.DESC_PRODUTO, P.UNIDADE, P.CLASSIF_FISCAL, @NATUREZA, P.TRIBUT_ICMS,
                B.QTDE - ISNULL(B.QTDE_CANCELADA, 0), B.PRECO_LIQUIDO, (B.QTDE - ISNULL(B.QTDE_CANCELADA, 0)) * B.PRECO_LIQUIDO, ISNULL(B.DESCONTO_ITEM, 0)
            FROM [LOJA_VENDA_PRODUTO] B LEFT JOIN [PRODUTOS] P ON P.PRODUTO = B.PRODUTO
            WHERE B.CODIGO_FILIAL = @CODIGO_FILIAL AND B.TICKET = @TICKET AND B.DATA_VENDA = @DATA AND B.QTDE - ISNULL(B.QTDE_CANCELADA, 0) > 0
    INSERT INTO [LOJA_NOTA_FISCAL] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, DATA_HORA_EMISSAO, NATUREZA_OPERACAO_CODIGO, NUMERO_MODELO_FISCAL,
            CODIGO_CLIENTE, TERMINAL, TRANSPORTADORA, VOLUMES, PESO_BRUTO, PESO_LIQUIDO, FRETE_A_PAGAR, FRETE, INFORMACAO_COMPLEMENTAR,
            FIN_EMISSAO_NFE, NF_NUMERO_REFERENCIADA, SERIE_NF_REFERENCIADA, CHAVE_NFE_REF, INDICA_CONSUMIDOR_FINAL,
            QTDE_TOTAL, VALOR_TOTAL_ITENS, VALOR_TOTAL, DESCONTO, ENCARGO, STATUS_NFE, NOTA_CANCELADA, NOTA_IMPRESSA, GERADO_PROCEDURE)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, CONVERT(date, GETDATE()), GETDATE(), @NATUREZA,
                (SELECT G.NUMERO_MODELO_FISCAL FROM [SERIES_NF] F JOIN [CTB_ESPECIE_SERIE] G ON G.ESPECIE_SERIE = F.ESPECIE_SERIE WHERE F.SERIE_NF = @SERIE_NF),
                A.CODIGO_CLIENTE, A.TERMINAL, @TRANSPORTADORA, @VOLUMES, @PESO, @PESO, @TIPO_FRETE, 0, @INFORMACAO_ADICIONAL,
                '1', @NF_ORIGEM, @SERIE_ORIGEM,
                (SELECT O.CHAVE_NFE FROM [LOJA_NOTA_FISCAL] O WHERE O.CODIGO_FILIAL = @CODIGO_FILIAL AND O.NF_NUMERO = @NF_ORIGEM AND O.SERIE_NF = @SERIE_ORIGEM), 1,
                I.QTDE, I.VALOR, I.VALOR - ISNULL(A.DESCONTO, 0) + ISNULL(A.ACRESCIMO, 0), ISNULL(A.DESCONTO, 0), ISNULL(A.ACRESCIMO, 0),
                1, 0, 0, 1   -- STATUS_NFE 1: not sent yet
            FROM [LOJA_VENDA] A,
                (SELECT ISNULL(SUM(QTDE_ITEM), 0) AS QTDE, ISNULL(SUM(VALOR_ITEM), 0) AS VALOR FROM [LOJA_NOTA_FISCAL_ITEM]
                    WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF) I
            WHERE A.CODIGO_FILIAL = @CODIGO_FILIAL AND A.TICKET = @TICKET AND A.DATA_VENDA = @DATA
    UPDATE [LOJA_VENDA_PGTO] SET NF_Numero_Referencia = @NF_NUMERO, Serie_NF_Referencia = @SERIE_NF
        WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TERMINAL = @TERMINAL AND LANCAMENTO_CAIXA = @LANCAMENTO
    COMMIT TRANSACTION
    SELECT @NF_NUMERO
END
GO
-- The note of a consumable (CONSUMIVEL): its lines as items with their taxes (as LX_CONSUMIVEL_IMPOSTOS gives them), the
-- next number of its series, waiting to be sent (STATUS_NFE 1), a return referring to the keys in @NOTAS; the consumable
-- then names its note and the number is returned.
CREATE PROCEDURE [LX_GERAR_NFE_CONSUMIVEL] @ID_CONSUMIVEL varchar(40), @NOTAS varchar(8000) = NULL
AS
BEGIN
    DECLARE @CODIGO_FILIAL varchar(6), @SERIE_NF varchar(6), @NF_NUMERO varchar(15)
    SELECT @CODIGO_FILIAL = L.CODIGO_FILIAL, @SERIE_NF = C.SERIE_NF FROM [CONSUMIVEL] C JOIN [LOJAS_VAREJO] L ON L.FILIAL = C.FILIAL WHERE C.ID = @ID_CONSUMIVEL
    IF @CODIGO_FILIAL IS NULL
        RAISERROR('LX_GERAR_NFE_CONSUMIVEL: consumível %s não encontrado.', 16, 1, @ID_CONSUMIVEL)
    IF EXISTS (SELECT 1 FROM [CONSUMIVEL] WHERE ID = @ID_CONSUMIVEL AND ISNULL(NF_NUMERO, '') <> '')
        RAISERROR('LX_GERAR_NFE_CONSUMIVEL: o consumível %s já tem nota.', 16, 1, @ID_CONSUMIVEL)
    IF ISNULL(@SERIE_NF, '') = ''
        RAISERROR('LX_GERAR_NFE_CONSUMIVEL: o consumível %s não tem série.', 16, 1, @ID_CONSUMIVEL)
    -- the next number of the store's series, as SP_GETNEXTFISCALNUMBER gives it
    SELECT @NF_NUMERO = CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF_NUMERO) = 1 THEN CONVERT(int, NF_NUMERO) END), 0) + 1)
        FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND SERIE_NF = @SERIE_NF

    BEGIN TRANSACTION
    INSERT INTO [LOJA_NOTA_FISCAL_ITEM] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, CODIGO_ITEM, Referencia, DESCRICAO_ITEM, UNIDADE,
            CLASSIF_FISCAL, CODIGO_FISCAL_OPERACAO, PESO, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, X.ITEM_IMPRESSAO, 0, X.CODIGO, X.COR_PRODUTO, X.DESCRICAO, X.UNIDADE,
                X.CLASSIF_FISCAL, C.NATUREZA, X.PESO, X.QTDE, X.PRECO, X.VALOR, X.DESCONTO
            FROM [CONSUMIVEL] C, (SELECT RIGHT('0000' + CONVERT(varchar(4), ROW_NUMBER() OVER (ORDER BY B.CODIGO_ITEM, B.PRODUTO, B.COR_PRODUTO)), 4) AS ITEM_IMPRESSAO,
                    ISNULL(NULLIF(B.PRODUTO, ''), B.CODIGO_ITEM) AS CODIGO, B.COR_PRODUTO, P.DESC_PRODUTO AS DESCRICAO, ISNULL(P.UNIDADE, F.UNIDADE) AS UNIDADE,
                    ISNULL(P.CLASSIF_FISCAL, F.CLASSIF_FISCAL) AS CLASSIF_FISCAL, B.PESO, B.QTDE_SAIDA AS QTDE, ISNULL(B.PRECO1, B.VALOR / NULLIF(B.QTDE_SAIDA, 0)) AS PRECO,
                    ISNULL(B.VALOR, B.QTDE_SAIDA * B.PRECO1) AS VALOR, ISNULL(B.DESCONTO, 0) AS DESCONTO
                FROM [LOJA_CONSUMIVEL_PRODUTO] B LEFT JOIN [PRODUTOS] P ON P.PRODUTO = B.PRODUTO LEFT JOIN [CADASTRO_ITEM_FISCAL] F ON F.CODIGO_ITEM = B.CODIGO_ITEM
                WHERE B.ID_CONSUMIVEL = @ID_CONSUMIVEL AND B.QTDE_SAIDA > 0) X
            WHERE C.ID = @ID_CONSUMIVEL
    INSERT INTO [LOJA_NOTA_FISCAL_IMPOSTO] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, CODIGO_ITEM, ID_IMPOSTO, TAXA_IMPOSTO, INCIDENCIA,
            BASE_IMPOSTO, VALOR_IMPOSTO)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, item_impressao, sub_item_tamanho, codigo, id_imposto, taxa_imposto, incidencia, base_imposto, valor_imposto
            FROM (SELECT I.ITEM_IMPRESSAO AS item_impressao, I.SUB_ITEM_TAMANHO AS sub_item_tamanho, I.CODIGO_ITEM AS codigo, T.ID_IMPOSTO AS id_imposto, 1 AS incidencia,
                    dbo.FN_TAXEXCEPTION(I.CLASSIF_FISCAL, C.FOR_CLI_ATACADO_DESTINATARIO, C.FILIAL, T.ID_IMPOSTO, C.EMISSAO) AS taxa_imposto,
                    I.VALOR_ITEM - I.DESCONTO_ITEM AS base_imposto,
                    ROUND((I.VALOR_ITEM - I.DESCONTO_ITEM) * dbo.FN_TAXEXCEPTION(I.CLASSIF_FISCAL, C.FOR_CLI_ATACADO_DESTINATARIO, C.FILIAL, T.ID_IMPOSTO, C.EMISSAO) / 100, 2) AS valor_imposto
                FROM [LOJA_NOTA_FISCAL_ITEM] I, [CONSUMIVEL] C, [CTB_LX_IMPOSTO_TIPO] T
                WHERE I.CODIGO_FILIAL = @CODIGO_FILIAL AND I.NF_NUMERO = @NF_NUMERO AND I.SERIE_NF = @SERIE_NF AND C.ID = @ID_CONSUMIVEL) X
            WHERE taxa_imposto > 0
    INSERT INTO [LOJA_NOTA_FISCAL] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, DATA_HORA_EMISSAO, NATUREZA_OPERACAO_CODIGO, NUMERO_MODELO_FISCAL,
            CODIGO_CLIENTE, COD_CLIFOR, TRANSPORTADORA, VOLUMES, PESO_BRUTO, PESO_LIQUIDO, FRETE_A_PAGAR, FRETE, INFORMACAO_COMPLEMENTAR, INDICA_PRESENCA_COMPRADOR,
            FIN_EMISSAO_NFE, CHAVE_NFE_REF, QTDE_TOTAL, VALOR_TOTAL_ITENS, VALOR_TOTAL, DESCONTO, ENCARGO, STATUS_NFE, NOTA_CANCELADA, NOTA_IMPRESSA, GERADO_PROCEDURE)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, CONVERT(date, GETDATE()), GETDATE(), C.NATUREZA,
                (SELECT G.NUMERO_MODELO_FISCAL FROM [SERIES_NF] F JOIN [CTB_ESPECIE_SERIE] G ON G.ESPECIE_SERIE = F.ESPECIE_SERIE WHERE F.SERIE_NF = @SERIE_NF),
                C.CLIENTE_VAREJO_DESTINATARIO,
                ISNULL(C.FOR_CLI_ATACADO_DESTINATARIO, (SELECT K.CLIFOR FROM [CADASTRO_CLI_FOR] K JOIN [LOJAS_VAREJO] D ON D.FILIAL = K.NOME_CLIFOR WHERE D.CODIGO_FILIAL = C.FILIAL_DESTINATARIO)),
                C.TRANSPORTADORA, C.VOLUMES, C.PESO, C.PESO, C.TIPO_FRETE, ISNULL(C.FRETE, 0), C.OBS, C.IndicaPresencial,
                -- a return (operation of type D) refers to the notes named (@NOTAS, access keys)
                CASE WHEN O.TIPO_OPERACAO = 'D' THEN '4' ELSE '1' END, @NOTAS,
                I.QTDE, I.VALOR, I.VALOR - I.DESCONTO + ISNULL(C.FRETE, 0), I.DESCONTO, 0, 1, 0, 0, 1   -- STATUS_NFE 1: not sent yet
            FROM [CONSUMIVEL] C
                LEFT JOIN [LOJAS_NATUREZA_OPERACAO] N ON N.NATUREZA_OPERACAO_CODIGO = C.NATUREZA
                LEFT JOIN [CTB_LX_TIPO_OPERACAO] O ON O.CTB_TIPO_OPERACAO = N.CTB_TIPO_OPERACAO,
                (SELECT ISNULL(SUM(QTDE_ITEM), 0) AS QTDE, ISNULL(SUM(VALOR_ITEM), 0) AS VALOR, ISNULL(SUM(DESCONTO_ITEM), 0) AS DESCONTO FROM [LOJA_NOTA_FISCAL_ITEM]
                    WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF) I
            WHERE C.ID = @ID_CONSUMIVEL
    UPDATE [CONSUMIVEL] SET NF_NUMERO = @NF_NUMERO WHERE ID = @ID_CONSUMIVEL
    COMMIT TRANSACTION
    SELECT @NF_NUMERO
END
GO
-- The taxes of a consumable's items: each tax with a rate for the item's classification (FN_TAXEXCEPTION) on its value.
CREATE PROCEDURE [LX_CONSUMIVEL_IMPOSTOS] @ID_CONSUMIVEL varchar(40)
AS
BEGIN
    SELECT codigo, nome_imposto, item_impressao, sub_item_tamanho, id_imposto, taxa_imposto, incidencia,
            ROUND(base_imposto * taxa_imposto / 100, 2) AS valor_imposto, base_imposto
        FROM (SELECT X.CODIGO AS codigo, T.IMPOSTO AS nome_imposto, X.ITEM_IMPRESSAO AS item_impressao, 0 AS sub_item_tamanho, T.ID_IMPOSTO AS id_imposto,
                dbo.FN_TAXEXCEPTION(X.CLASSIF_FISCAL, C.FOR_CLI_ATACADO_DESTINATARIO, C.FILIAL, T.ID_IMPOSTO, C.EMISSAO) AS taxa_imposto, 1 AS incidencia,
                X.VALOR - X.DESCONTO AS base_imposto
            FROM [CONSUMIVEL] C, [CTB_LX_IMPOSTO_TIPO] T,
                (SELECT RIGHT('0000' + CONVERT(varchar(4), ROW_NUMBER() OVER (ORDER BY B.CODIGO_ITEM, B.PRODUTO, B.COR_PRODUTO)), 4) AS ITEM_IMPRESSAO,
                        ISNULL(NULLIF(B.PRODUTO, ''), B.CODIGO_ITEM) AS CODIGO, ISNULL(P.CLASSIF_FISCAL, F.CLASSIF_FISCAL) AS CLASSIF_FISCAL,
                        ISNULL(B.VALOR, B.QTDE_SAIDA * B.PRECO1) AS VALOR, ISNULL(B.DESCONTO, 0) AS DESCONTO
                    FROM [LOJA_CONSUMIVEL_PRODUTO] B LEFT JOIN [PRODUTOS] P ON P.PRODUTO = B.PRODUTO LEFT JOIN [CADASTRO_ITEM_FISCAL] F ON F.CODIGO_ITEM = B.CODIGO_ITEM
                    WHERE B.ID_CONSUMIVEL = @ID_CONSUMIVEL AND B.QTDE_SAIDA > 0) X
            WHERE C.ID = @ID_CONSUMIVEL) I
        WHERE taxa_imposto > 0
        ORDER BY item_impressao, id_imposto
END
GO
-- The notes the store makes from a movement: the header from the movement, its lines as items, the next number of
-- the store's series, waiting to be sent (STATUS_NFE 1); the movement then names its note.
CREATE PROCEDURE [LX_GERAR_NFE_CONSIGNACAO] @NUMERO_RESERVA varchar(20), @FILIAL varchar(25), @SERIE_NF varchar(6),
    @NATUREZA_OPERACAO varchar(10), @VOLUMES int, @TRANSPORTADORA varchar(25), @PESO numeric(14,3), @TIPO_FRETE varchar(10)
AS
BEGIN
    DECLARE @CODIGO_FILIAL varchar(6), @NF_NUMERO varchar(15)
    SELECT @CODIGO_FILIAL = CODIGO_FILIAL FROM [LOJAS_VAREJO] WHERE FILIAL = @FILIAL
    IF NOT EXISTS (SELECT 1 FROM [LOJA_RESERVA] WHERE FILIAL = @FILIAL AND NUMERO_RESERVA = @NUMERO_RESERVA)
        RAISERROR('LX_GERAR_NFE_CONSIGNACAO: consignação %s da loja %s não encontrada.', 16, 1, @NUMERO_RESERVA, @FILIAL)
    IF EXISTS (SELECT 1 FROM [LOJA_RESERVA] WHERE FILIAL = @FILIAL AND NUMERO_RESERVA = @NUMERO_RESERVA AND ISNULL(NUMERO_NF, '') <> '')
        RAISERROR('LX_GERAR_NFE_CONSIGNACAO: a consignação %s já tem nota de remessa.', 16, 1, @NUMERO_RESERVA)
    -- the next number of the store's series, as SP_GETNEXTFISCALNUMBER gives it
    SELECT @NF_NUMERO = CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF_NUMERO) = 1 THEN CONVERT(int, NF_NUMERO) END), 0) + 1)
        FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND SERIE_NF = @SERIE_NF

    BEGIN TRANSACTION
    INSERT INTO [LOJA_NOTA_FISCAL] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, DATA_HORA_EMISSAO, NATUREZA_OPERACAO_CODIGO, NUMERO_MODELO_FISCAL,
            CODIGO_CLIENTE, COD_CLIFOR, TRANSPORTADORA, VOLUMES, PESO_BRUTO, PESO_LIQUIDO, FRETE_A_PAGAR, FRETE, INFORMACAO_COMPLEMENTAR,
            QTDE_TOTAL, VALOR_TOTAL_ITENS, VALOR_TOTAL, DESCONTO, ENCARGO, STATUS_NFE, NOTA_CANCELADA, NOTA_IMPRESSA, GERADO_PROCEDURE)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, CONVERT(date, GETDATE()), GETDATE(), @NATUREZA_OPERACAO,
                (SELECT G.NUMERO_MODELO_FISCAL FROM [SERIES_NF] F JOIN [CTB_ESPECIE_SERIE] G ON G.ESPECIE_SERIE = F.ESPECIE_SERIE WHERE F.SERIE_NF = @SERIE_NF),
                A.CODIGO_CLIENTE, NULL, @TRANSPORTADORA, @VOLUMES, @PESO, @PESO, @TIPO_FRETE, 0, A.OBS,
                A.QTDE_TOTAL, A.VALOR_TOTAL, A.VALOR_TOTAL, 0, 0, 1, 0, 0, 1   -- STATUS_NFE 1: not sent yet
            FROM [LOJA_RESERVA] A WHERE A.FILIAL = @FILIAL AND A.NUMERO_RESERVA = @NUMERO_RESERVA
    INSERT INTO [LOJA_NOTA_FISCAL_ITEM] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, CODIGO_ITEM, Referencia, DESCRICAO_ITEM, UNIDADE, CLASSIF_FISCAL,
            QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, RIGHT('0000' + CONVERT(varchar(4), ROW_NUMBER() OVER (ORDER BY B.PRODUTO, B.COR_PRODUTO)), 4),
                B.PRODUTO, B.COR_PRODUTO, P.DESC_PRODUTO, P.UNIDADE, P.CLASSIF_FISCAL,
                B.QTDE_SAIDA, B.VALOR / NULLIF(B.QTDE_SAIDA, 0), B.VALOR, 0
            FROM [LOJA_RESERVA_PRODUTO] B JOIN [PRODUTOS] P ON P.PRODUTO = B.PRODUTO
            WHERE B.FILIAL = @FILIAL AND B.NUMERO_RESERVA = @NUMERO_RESERVA AND B.QTDE_SAIDA > 0
    UPDATE [LOJA_RESERVA] SET NUMERO_NF = @NF_NUMERO, SERIE_NF = @SERIE_NF WHERE FILIAL = @FILIAL AND NUMERO_RESERVA = @NUMERO_RESERVA
    COMMIT TRANSACTION
    SELECT @NF_NUMERO
END
GO
CREATE PROCEDURE [LX_GERAR_NFE_CONSIGNACAO_RETORNO] @NUMERO_RESERVA varchar(20), @FILIAL varchar(25), @SERIE_NF varchar(6),
    @NATUREZA_OPERACAO varchar(10), @VOLUMES int, @TRANSPORTADORA varchar(25), @PESO numeric(14,3), @TIPO_FRETE varchar(10)
AS
BEGIN
    DECLARE @CODIGO_FILIAL varchar(6), @NF_NUMERO varchar(15)
    SELECT @CODIGO_FILIAL = CODIGO_FILIAL FROM [LOJAS_VAREJO] WHERE FILIAL = @FILIAL
    IF NOT EXISTS (SELECT 1 FROM [LOJA_RESERVA] WHERE FILIAL = @FILIAL AND NUMERO_RESERVA = @NUMERO_RESERVA)
        RAISERROR('LX_GERAR_NFE_CONSIGNACAO_RETORNO: consignação %s da loja %s não encontrada.', 16, 1, @NUMERO_RESERVA, @FILIAL)
    IF EXISTS (SELECT 1 FROM [LOJA_RESERVA] WHERE FILIAL = @FILIAL AND NUMERO_RESERVA = @NUMERO_RESERVA AND ISNULL(NUMERO_NF_RETORNO, '') <> '')
        RAISERROR('LX_GERAR_NFE_CONSIGNACAO_RETORNO: a consignação %s já tem nota de retorno.', 16, 1, @NUMERO_RESERVA)
    -- the next number of the store's series, as SP_GETNEXTFISCALNUMBER gives it
    SELECT @NF_NUMERO = CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF_NUMERO) = 1 THEN CONVERT(int, NF_NUMERO) END), 0) + 1)
        FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND SERIE_NF = @SERIE_NF

    BEGIN TRANSACTION
    INSERT INTO [LOJA_NOTA_FISCAL] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, DATA_HORA_EMISSAO, NATUREZA_OPERACAO_CODIGO, NUMERO_MODELO_FISCAL,
            CODIGO_CLIENTE, COD_CLIFOR, TRANSPORTADORA, VOLUMES, PESO_BRUTO, PESO_LIQUIDO, FRETE_A_PAGAR, FRETE, INFORMACAO_COMPLEMENTAR,
            QTDE_TOTAL, VALOR_TOTAL_ITENS, VALOR_TOTAL, DESCONTO, ENCARGO, STATUS_NFE, NOTA_CANCELADA, NOTA_IMPRESSA, GERADO_PROCEDURE)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, CONVERT(date, GETDATE()), GETDATE(), @NATUREZA_OPERACAO,
                (SELECT G.NUMERO_MODELO_FISCAL FROM [SERIES_NF] F JOIN [CTB_ESPECIE_SERIE] G ON G.ESPECIE_SERIE = F.ESPECIE_SERIE WHERE F.SERIE_NF = @SERIE_NF),
                A.CODIGO_CLIENTE, NULL, @TRANSPORTADORA, @VOLUMES, @PESO, @PESO, @TIPO_FRETE, 0, A.OBS,
                A.QTDE_TOTAL, A.VALOR_TOTAL, A.VALOR_TOTAL, 0, 0, 1, 0, 0, 1   -- STATUS_NFE 1: not sent yet
            FROM [LOJA_RESERVA] A WHERE A.FILIAL = @FILIAL AND A.NUMERO_RESERVA = @NUMERO_RESERVA
    INSERT INTO [LOJA_NOTA_FISCAL_ITEM] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, CODIGO_ITEM, Referencia, DESCRICAO_ITEM, UNIDADE, CLASSIF_FISCAL,
            QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, RIGHT('0000' + CONVERT(varchar(4), ROW_NUMBER() OVER (ORDER BY B.PRODUTO, B.COR_PRODUTO)), 4),
                B.PRODUTO, B.COR_PRODUTO, P.DESC_PRODUTO, P.UNIDADE, P.CLASSIF_FISCAL,
                B.QTDE_SAIDA, B.VALOR / NULLIF(B.QTDE_SAIDA, 0), B.VALOR, 0
            FROM [LOJA_RESERVA_PRODUTO] B JOIN [PRODUTOS] P ON P.PRODUTO = B.PRODUTO
            WHERE B.FILIAL = @FILIAL AND B.NUMERO_RESERVA = @NUMERO_RESERVA AND B.QTDE_SAIDA > 0
    UPDATE [LOJA_RESERVA] SET NUMERO_NF_RETORNO = @NF_NUMERO, SERIE_NF_RETORNO = @SERIE_NF WHERE FILIAL = @FILIAL AND NUMERO_RESERVA = @NUMERO_RESERVA
    COMMIT TRANSACTION
    SELECT @NF_NUMERO
END
GO
CREATE PROCEDURE [LX_GERAR_NFE_SAIDA] @ROMANEIO_PRODUTO varchar(15), @FILIAL varchar(25), @SERIE_NF varchar(6), @NATUREZA_OPERACAO varchar(10),
    @VOLUMES int, @TRANSPORTADORA varchar(25), @PESO numeric(14,3), @TIPO_FRETE varchar(10), @INFORMACAO_ADICIONAL varchar(8000), @FRETE numeric(14,2)
AS
BEGIN
    DECLARE @CODIGO_FILIAL varchar(6), @NF_NUMERO varchar(15)
    SELECT @CODIGO_FILIAL = CODIGO_FILIAL FROM [LOJAS_VAREJO] WHERE FILIAL = @FILIAL
    IF NOT EXISTS (SELECT 1 FROM [LOJA_SAIDAS] WHERE FILIAL = @FILIAL AND ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO)
        RAISERROR('LX_GERAR_NFE_SAIDA: romaneio %s da loja %s não encontrado.', 16, 1, @ROMANEIO_PRODUTO, @FILIAL)
    IF EXISTS (SELECT 1 FROM [LOJA_SAIDAS] WHERE FILIAL = @FILIAL AND ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO AND ISNULL(NUMERO_NF_TRANSFERENCIA, '') <> '')
        RAISERROR('LX_GERAR_NFE_SAIDA: o romaneio %s já tem nota.', 16, 1, @ROMANEIO_PRODUTO)
    -- the next number of the store's series, as SP_GETNEXTFISCALNUMBER gives it
    SELECT @NF_NUMERO = CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF_NUMERO) = 1 THEN CONVERT(int, NF_NUMERO) END), 0) + 1)
        FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND SERIE_NF = @SERIE_NF

    BEGIN TRANSACTION
    INSERT INTO [LOJA_NOTA_FISCAL] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, DATA_HORA_EMISSAO, NATUREZA_OPERACAO_CODIGO, NUMERO_MODELO_FISCAL,
            CODIGO_CLIENTE, COD_CLIFOR, TRANSPORTADORA, VOLUMES, PESO_BRUTO, PESO_LIQUIDO, FRETE_A_PAGAR, FRETE, INFORMACAO_COMPLEMENTAR,
            QTDE_TOTAL, VALOR_TOTAL_ITENS, VALOR_TOTAL, DESCONTO, ENCARGO, STATUS_NFE, NOTA_CANCELADA, NOTA_IMPRESSA, GERADO_PROCEDURE)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, CONVERT(date, GETDATE()), GETDATE(), @NATUREZA_OPERACAO,
                (SELECT G.NUMERO_MODELO_FISCAL FROM [SERIES_NF] F JOIN [CTB_ESPECIE_SERIE] G ON G.ESPECIE_SERIE = F.ESPECIE_SERIE WHERE F.SERIE_NF = @SERIE_NF),
                NULL, (SELECT C.CLIFOR FROM [CADASTRO_CLI_FOR] C WHERE C.NOME_CLIFOR = ISNULL(A.FILIAL_DESTINO, A.FORNECEDOR_DEVOLUCAO)), @TRANSPORTADORA, @VOLUMES, @PESO, @PESO, @TIPO_FRETE, @FRETE, @INFORMACAO_ADICIONAL,
                A.QTDE_TOTAL, A.VALOR_TOTAL, A.VALOR_TOTAL, 0, 0, 1, 0, 0, 1   -- STATUS_NFE 1: not sent yet
            FROM [LOJA_SAIDAS] A WHERE A.FILIAL = @FILIAL AND A.ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO
    INSERT INTO [LOJA_NOTA_FISCAL_ITEM] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, CODIGO_ITEM, Referencia, DESCRICAO_ITEM, UNIDADE, CLASSIF_FISCAL,
            QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, RIGHT('0000' + CONVERT(varchar(4), ROW_NUMBER() OVER (ORDER BY B.PRODUTO, B.COR_PRODUTO)), 4),
                B.PRODUTO, B.COR_PRODUTO, P.DESC_PRODUTO, P.UNIDADE, P.CLASSIF_FISCAL,
                B.QTDE_SAIDA, B.VALOR / NULLIF(B.QTDE_SAIDA, 0), B.VALOR, 0
            FROM [LOJA_SAIDAS_PRODUTO] B JOIN [PRODUTOS] P ON P.PRODUTO = B.PRODUTO
            WHERE B.FILIAL = @FILIAL AND B.ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO AND B.QTDE_SAIDA > 0
    UPDATE [LOJA_SAIDAS] SET NUMERO_NF_TRANSFERENCIA = @NF_NUMERO, SERIE_NF = @SERIE_NF WHERE FILIAL = @FILIAL AND ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO
    COMMIT TRANSACTION

END
GO
-- The note of the goods a ticket took back (LOJA_VENDA_TROCA): the items returned, in the store's series of return notes
-- (parameter SerieNFETroca) with the next number, referring to the notes of the sales they came from, waiting to be sent;
-- the return then names its note, and the note's XML (GERAR_NFE_SEFAZ) is returned. A return with its note keeps it.
CREATE PROCEDURE [GERAR_NFE_DEVOLUCAO] @ticket varchar(8), @codigo_filial varchar(6), @data_venda varchar(30), @item varchar(8000) = NULL
AS
BEGIN
    DECLARE @DATA datetime, @POR_ITEM int, @SERIE_NF varchar(6), @NATUREZA varchar(10), @NF_NUMERO varchar(15), @REFERENCIAS varchar(8000), @CHAVE varchar(100)
    SET @DATA = CONVERT(datetime, @data_venda)
    -- one note for each item returned (parameter NFETrocaPorItem) or one for all the items the ticket took back
    SELECT @POR_ITEM = CASE WHEN RTRIM(VALOR_ATUAL) = '.T.' THEN 1 ELSE 0 END FROM [PARAMETROS] WHERE PARAMETRO = 'NFETrocaPorItem'
    SET @POR_ITEM = ISNULL(@POR_ITEM, 0)
    IF NOT EXISTS (SELECT 1 FROM [LOJA_VENDA_TROCA] WHERE CODIGO_FILIAL = @codigo_filial AND TICKET = @ticket AND DATA_VENDA = @DATA
            AND (@POR_ITEM = 0 OR Item = @item) AND QTDE > 0 AND ISNULL(QTDE_CANCELADA, 0) = 0)
        RAISERROR('GERAR_NFE_DEVOLUCAO: troca do ticket %s de %s da loja %s não encontrada.', 16, 1, @ticket, @data_venda, @codigo_filial)
    -- a return that has its note (sent again) keeps it
    SELECT @NF_NUMERO = MAX(NF_NUMERO_TROCA), @SERIE_NF = MAX(SERIE_NF_TROCA) FROM [LOJA_VENDA_TROCA]
        WHERE CODIGO_FILIAL = @codigo_filial AND TICKET = @ticket AND DATA_VENDA = @DATA AND (@POR_ITEM = 0 OR Item = @item) AND QTDE > 0 AND ISNULL(QTDE_CANCELADA, 0) = 0
    IF ISNULL(@NF_NUMERO, '') = ''
    BEGIN
        -- the series and nature of the store's return notes (parameters SerieNFETroca, NaturezaTrocaNFe)
        SELECT @SERIE_NF = RTRIM(VALOR_ATUAL) FROM [PARAMETROS] WHERE PARAMETRO = 'SerieNFETroca'
        SELECT @NATUREZA = RTRIM(VALOR_ATUAL) FROM [PARAMETROS] WHERE PARAMETRO = 'NaturezaTrocaNFe'
        IF ISNULL(@SERIE_NF, '') = ''
            RAISERROR('GERAR_NFE_DEVOLUCAO: parâmetro SerieNFETroca (série da nota de troca) sem valor.', 16, 1)
        -- the next number of the store's series, as SP_GETNEXTFISCALNUMBER gives it
        SELECT @NF_NUMERO = CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF_NUMERO) = 1 THEN CONVERT(int, NF_NUMERO) END), 0) + 1)
            FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @codigo_filial AND SERIE_NF = @SERIE_NF

        BEGIN TRANSACTION
        INSERT INTO [LOJA_NOTA_FISCAL_ITEM] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, CODIGO_ITEM, Referencia, CODIGO_BARRA, DESCRICAO_ITEM,
                UNIDADE, CLASSIF_FISCAL, CODIGO_FISCAL_OPERACAO, TRIBUT_ICMS, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
            SELECT @codigo_filial, @NF_NUMERO, @SERIE_NF, RIGHT('0000' + CONVERT(varchar(4), ROW_NUMBER() OVER (ORDER BY T.Item)), 4), 0,
                    T.PRODUTO, T.COR_PRODUTO, T.CODIGO_BARRA, P.DESC_PRODUTO, P.UNIDADE, P.CLASSIF_FISCAL, @NATUREZA, P.TRIBUT_ICMS,
                    T.QTDE, T.PRECO_LIQUIDO, T.QTDE * T.PRECO_LIQUIDO, 0
                FROM [LOJA_VENDA_TROCA] T LEFT JOIN [PRODUTOS] P ON P.PRODUTO = T.PRODUTO
                WHERE T.CODIGO_FILIAL = @codigo_filial AND T.TICKET = @ticket AND T.DATA_VENDA = @DATA AND (@POR_ITEM = 0 OR T.Item = @item)
                    AND T.QTDE > 0 AND ISNULL(T.QTDE_CANCELADA, 0) = 0
        -- the notes of the sales the goods came back from (their access keys)
        INSERT INTO [LOJA_NOTA_FISCAL_REFERENCIADA_ITEM] (CHAVE_NFE_REF, CODIGO_FILIAL, NF_NUMERO, SERIE_NF)
            SELECT DISTINCT CHAVE_NFE_REFERENCIADA, @codigo_filial, @NF_NUMERO, @SERIE_NF FROM [LOJA_VENDA_TROCA]
                WHERE CODIGO_FILIAL = @codigo_filial AND TICKET = @ticket AND DATA_VENDA = @DATA AND (@POR_ITEM = 0 OR Item = @item)
                    AND QTDE > 0 AND ISNULL(QTDE_CANCELADA, 0) = 0 AND ISNULL(CHAVE_NFE_REFERENCIADA, '') <> ''
        INSERT INTO [LOJA_NOTA_FISCAL] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, DATA_HORA_EMISSAO, NATUREZA_OPERACAO_CODIGO, NUMERO_MODELO_FISCAL,
                CODIGO_CLIENTE, TERMINAL, FRETE_A_PAGAR, FRETE, FIN_EMISSAO_NFE, CHAVE_NFE_REF, INDICA_CONSUMIDOR_FINAL,
                QTDE_TOTAL, VALOR_TOTAL_ITENS, VALOR_TOTAL, DESCONTO, ENCARGO, STATUS_NFE, NOTA_CANCELADA, NOTA_IMPRESSA, GERADO_PROCEDURE)
            SELECT @codigo_filial, @NF_NUMERO, @SERIE_NF, CONVERT(date, GETDATE()), GETDATE(), @NATUREZA,
                    (SELECT G.NUMERO_MODELO_FISCAL FROM [SERIES_NF] F JOIN [CTB_ESPECIE_SERIE] G ON G.ESPECIE_SERIE = F.ESPECIE_SERIE WHERE F.SERIE_NF = @SERIE_NF),
                    (SELECT V.CODIGO_CLIENTE FROM [LOJA_VENDA] V WHERE V.CODIGO_FILIAL = @codigo_filial AND V.TICKET = @ticket AND V.DATA_VENDA = @DATA),
                    (SELECT V.TERMINAL FROM [LOJA_VENDA] V WHERE V.CODIGO_FILIAL = @codigo_filial AND V.TICKET = @ticket AND V.DATA_VENDA = @DATA),
                    '9', 0, '4',   -- FIN_EMISSAO_NFE 4: return of goods
                    (SELECT MIN(R.CHAVE_NFE_REF) FROM [LOJA_NOTA_FISCAL_REFERENCIADA_ITEM] R WHERE R.CODIGO_FILIAL = @codigo_filial AND R.NF_NUMERO = @NF_NUMERO AND R.SERIE_NF = @SERIE_NF), 1,
                    ISNULL(SUM(QTDE_ITEM), 0), ISNULL(SUM(VALOR_ITEM), 0), ISNULL(SUM(VALOR_ITEM), 0), 0, 0, 1, 0, 0, 1   -- STATUS_NFE 1: not sent yet
                FROM [LOJA_NOTA_FISCAL_ITEM] WHERE CODIGO_FILIAL = @codigo_filial AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF
        UPDATE [LOJA_VENDA_TROCA] SET NF_NUMERO_TROCA = @NF_NUMERO, SERIE_NF_TROCA = @SERIE_NF
            WHERE CODIGO_FILIAL = @codigo_filial AND TICKET = @ticket AND DATA_VENDA = @DATA AND (@POR_ITEM = 0 OR Item = @item)
                AND QTDE > 0 AND ISNULL(QTDE_CANCELADA, 0) = 0
        COMMIT TRANSACTION
    END

    -- the XML of the note (GERAR_NFE_SEFAZ), with the keys of the notes it refers to
    SELECT @REFERENCIAS = '', @CHAVE = MIN(CHAVE_NFE_REF) FROM [LOJA_NOTA_FISCAL_REFERENCIADA_ITEM]
        WHERE CODIGO_FILIAL = @codigo_filial AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF
    WHILE @CHAVE IS NOT NULL
    BEGIN
        SET @REFERENCIAS = @REFERENCIAS + CASE WHEN @REFERENCIAS = '' THEN '' ELSE ',' END + RTRIM(@CHAVE)
        SELECT @CHAVE = MIN(CHAVE_NFE_REF) FROM [LOJA_NOTA_FISCAL_REFERENCIADA_ITEM]
            WHERE CODIGO_FILIAL = @codigo_filial AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF AND CHAVE_NFE_REF > @CHAVE
    END
    EXEC [GERAR_NFE_SEFAZ] @NF_NUMERO, @SERIE_NF, @codigo_filial, 1, @REFERENCIAS
END
GO
-- A complementary note of an approved note: LX_PREPARE_NF_COMPLEMENTAR opens it with the origin's items and their taxes,
-- quantities and values at zero for the user to key in the complement (SaveItens, SaveImposto); LX_GERAR_NF_COMPLEMENTAR
-- makes its note (purpose 2, complementary, referring to the origin) with the next number of the origin's series, of
-- the items and taxes that carry a value, waiting to be sent (STATUS_NFE 1).
CREATE PROCEDURE [LX_PREPARE_NF_COMPLEMENTAR] @CODIGO_FILIAL varchar(6), @NF_NUMERO varchar(15), @SERIE_NF varchar(6), @ID uniqueidentifier OUTPUT
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF)
        RAISERROR('LX_PREPARE_NF_COMPLEMENTAR: nota %s série %s da loja %s não encontrada.', 16, 1, @NF_NUMERO, @SERIE_NF, @CODIGO_FILIAL)
    SET @ID = NEWID()
    BEGIN TRANSACTION
    INSERT INTO [LOJA_NF_COMPLEMENTAR] (ID, FILIAL_NF_ORIGEM, NF_NUMERO_ORIGEM, SERIE_NF_ORIGEM, DATA_CRIACAO)
        VALUES (@ID, @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, GETDATE())
    INSERT INTO [LOJA_NF_COMPLEMENTAR_ITEM] (ID, ID_NF_COMPLEMENTAR, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, DESCRICAO_ITEM, CODIGO_ITEM, UNIDADE,
            CODIGO_FISCAL_OPERACAO, ID_EXCECAO_IMPOSTO, PESO, PORCENTAGEM_ITEM_RATEIO, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
        SELECT NEWID(), @ID, ITEM_IMPRESSAO, ISNULL(SUB_ITEM_TAMANHO, 0), DESCRICAO_ITEM, CODIGO_ITEM, UNIDADE,
                CODIGO_FISCAL_OPERACAO, ID_EXCECAO_IMPOSTO, PESO, PORCENTAGEM_ITEM_RATEIO, 0, 0, 0, 0
            FROM [LOJA_NOTA_FISCAL_ITEM] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF
    INSERT INTO [LOJA_NF_COMPLEMENTAR_IMPOSTO] (ID_NF_COMPLEMENTAR_ITEM, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, ID_IMPOSTO, TAXA_IMPOSTO, INCIDENCIA,
            AGREGA_APOS_ENCARGO, AGREGA_APOS_DESCONTO, BASE_IMPOSTO, VALOR_IMPOSTO)
        SELECT I.ID, I.ITEM_IMPRESSAO, I.SUB_ITEM_TAMANHO, T.ID_IMPOSTO, T.TAXA_IMPOSTO, T.INCIDENCIA, T.AGREGA_APOS_ENCARGO, T.AGREGA_APOS_DESCONTO, 0, 0
            FROM [LOJA_NF_COMPLEMENTAR_ITEM] I
                JOIN [LOJA_NOTA_FISCAL_IMPOSTO] T ON T.CODIGO_FILIAL = @CODIGO_FILIAL AND T.NF_NUMERO = @NF_NUMERO AND T.SERIE_NF = @SERIE_NF
                    AND T.ITEM_IMPRESSAO = I.ITEM_IMPRESSAO AND ISNULL(T.SUB_ITEM_TAMANHO, 0) = I.SUB_ITEM_TAMANHO
            WHERE I.ID_NF_COMPLEMENTAR = @ID
    COMMIT TRANSACTION
END
GO
CREATE PROCEDURE [LX_GERAR_NF_COMPLEMENTAR] @ID varchar(40)
AS
BEGIN
    DECLARE @CODIGO_FILIAL varchar(6), @ORIGEM varchar(15), @SERIE_NF varchar(6), @NF_NUMERO varchar(15)
    SELECT @CODIGO_FILIAL = FILIAL_NF_ORIGEM, @ORIGEM = NF_NUMERO_ORIGEM, @SERIE_NF = SERIE_NF_ORIGEM FROM [LOJA_NF_COMPLEMENTAR] WHERE ID = @ID
    IF @ORIGEM IS NULL
        RAISERROR('LX_GERAR_NF_COMPLEMENTAR: nota complementar %s não encontrada.', 16, 1, @ID)
    IF EXISTS (SELECT 1 FROM [LOJA_NF_COMPLEMENTAR] WHERE ID = @ID AND ISNULL(NF_NUMERO_GERADO, '') <> '')
        RAISERROR('LX_GERAR_NF_COMPLEMENTAR: a nota complementar %s já tem nota.', 16, 1, @ID)
    IF NOT EXISTS (SELECT 1 FROM [LOJA_NF_COMPLEMENTAR_ITEM] I WHERE I.ID_NF_COMPLEMENTAR = @ID AND (I.VALOR_ITEM <> 0
            OR EXISTS (SELECT 1 FROM [LOJA_NF_COMPLEMENTAR_IMPOSTO] T WHERE T.ID_NF_COMPLEMENTAR_ITEM = I.ID AND T.VALOR_IMPOSTO <> 0)))
        RAISERROR('LX_GERAR_NF_COMPLEMENTAR: a nota complementar %s não tem valor a complementar.', 16, 1, @ID)
    -- the next number of the store's series, as SP_GETNEXTFISCALNUMBER gives it
    SELECT @NF_NUMERO = CONVERT(varchar(15), ISNULL(MAX(CASE WHEN ISNUMERIC(NF_NUMERO) = 1 THEN CONVERT(int, NF_NUMERO) END), 0) + 1)
        FROM [LOJA_NOTA_FISCAL] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND SERIE_NF = @SERIE_NF

    BEGIN TRANSACTION
    INSERT INTO [LOJA_NOTA_FISCAL_ITEM] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, CODIGO_ITEM, DESCRICAO_ITEM, UNIDADE,
            CLASSIF_FISCAL, CODIGO_FISCAL_OPERACAO, ID_EXCECAO_IMPOSTO, PESO, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, I.ITEM_IMPRESSAO, I.SUB_ITEM_TAMANHO, I.CODIGO_ITEM, I.DESCRICAO_ITEM, I.UNIDADE,
                O.CLASSIF_FISCAL, I.CODIGO_FISCAL_OPERACAO, I.ID_EXCECAO_IMPOSTO, I.PESO, I.QTDE_ITEM, I.PRECO_UNITARIO, I.VALOR_ITEM, I.DESCONTO_ITEM
            FROM [LOJA_NF_COMPLEMENTAR_ITEM] I
                LEFT JOIN [LOJA_NOTA_FISCAL_ITEM] O ON O.CODIGO_FILIAL = @CODIGO_FILIAL AND O.NF_NUMERO = @ORIGEM AND O.SERIE_NF = @SERIE_NF
                    AND O.ITEM_IMPRESSAO = I.ITEM_IMPRESSAO AND ISNULL(O.SUB_ITEM_TAMANHO, 0) = I.SUB_ITEM_TAMANHO
            WHERE I.ID_NF_COMPLEMENTAR = @ID AND (I.VALOR_ITEM <> 0
                OR EXISTS (SELECT 1 FROM [LOJA_NF_COMPLEMENTAR_IMPOSTO] T WHERE T.ID_NF_COMPLEMENTAR_ITEM = I.ID AND T.VALOR_IMPOSTO <> 0))
    INSERT INTO [LOJA_NOTA_FISCAL_IMPOSTO] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, ID_IMPOSTO, TAXA_IMPOSTO, INCIDENCIA,
            AGREGA_APOS_ENCARGO, AGREGA_APOS_DESCONTO, BASE_IMPOSTO, VALOR_IMPOSTO)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, T.ITEM_IMPRESSAO, T.SUB_ITEM_TAMANHO, T.ID_IMPOSTO, T.TAXA_IMPOSTO, T.INCIDENCIA,
                T.AGREGA_APOS_ENCARGO, T.AGREGA_APOS_DESCONTO, T.BASE_IMPOSTO, T.VALOR_IMPOSTO
            FROM [LOJA_NF_COMPLEMENTAR_IMPOSTO] T JOIN [LOJA_NF_COMPLEMENTAR_ITEM] I ON I.ID = T.ID_NF_COMPLEMENTAR_ITEM
            WHERE I.ID_NF_COMPLEMENTAR = @ID AND EXISTS (SELECT 1 FROM [LOJA_NOTA_FISCAL_ITEM] N WHERE N.CODIGO_FILIAL = @CODIGO_FILIAL
                AND N.NF_NUMERO = @NF_NUMERO AND N.SERIE_NF = @SERIE_NF AND N.ITEM_IMPRESSAO = T.ITEM_IMPRESSAO AND N.SUB_ITEM_TAMANHO = T.SUB_ITEM_TAMANHO)
    INSERT INTO [LOJA_NOTA_FISCAL] (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, DATA_HORA_EMISSAO, NATUREZA_OPERACAO_CODIGO, NUMERO_MODELO_FISCAL,
            CODIGO_CLIENTE, COD_CLIFOR, FIN_EMISSAO_NFE, NF_NUMERO_REFERENCIADA, SERIE_NF_REFERENCIADA, CHAVE_NFE_REF, INFORMACAO_COMPLEMENTAR,
            QTDE_TOTAL, VALOR_TOTAL_ITENS, VALOR_TOTAL, VALOR_IMPOSTO_AGREGAR, DESCONTO, ENCARGO, FRETE, STATUS_NFE, NOTA_CANCELADA, NOTA_IMPRESSA, GERADO_PROCEDURE)
        SELECT @CODIGO_FILIAL, @NF_NUMERO, @SERIE_NF, CONVERT(date, GETDATE()), GETDATE(), O.NATUREZA_OPERACAO_CODIGO, O.NUMERO_MODELO_FISCAL,
                O.CODIGO_CLIENTE, O.COD_CLIFOR, '2', @ORIGEM, @SERIE_NF, O.CHAVE_NFE, C.InformacaoAdicional,
                (SELECT ISNULL(SUM(QTDE_ITEM), 0) FROM [LOJA_NOTA_FISCAL_ITEM] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF),
                (SELECT ISNULL(SUM(VALOR_ITEM), 0) FROM [LOJA_NOTA_FISCAL_ITEM] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF),
                (SELECT ISNULL(SUM(VALOR_ITEM), 0) FROM [LOJA_NOTA_FISCAL_ITEM] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF),
                (SELECT ISNULL(SUM(VALOR_IMPOSTO), 0) FROM [LOJA_NOTA_FISCAL_IMPOSTO] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND NF_NUMERO = @NF_NUMERO AND SERIE_NF = @SERIE_NF),
                0, 0, 0, 1, 0, 0, 1   -- STATUS_NFE 1: not sent yet
            FROM [LOJA_NF_COMPLEMENTAR] C JOIN [LOJA_NOTA_FISCAL] O ON O.CODIGO_FILIAL = C.FILIAL_NF_ORIGEM AND O.NF_NUMERO = C.NF_NUMERO_ORIGEM AND O.SERIE_NF = C.SERIE_NF_ORIGEM
            WHERE C.ID = @ID
    UPDATE [LOJA_NF_COMPLEMENTAR] SET NF_NUMERO_GERADO = @NF_NUMERO, NF_SERIE_GERADO = @SERIE_NF, DATA_EMISSAO = GETDATE() WHERE ID = @ID
    COMMIT TRANSACTION
END
GO
-- An order turned into a sale (biz Pedido.GenerateTicket / FaturarPedido): the sale LOJA_VENDA under the given ticket or
-- the next number of the store, dated as the order, its items (exchanged ones in LOJA_VENDA_TROCA) and sellers, its
-- payment (LOJA_VENDA_PGTO, the order's payments as LOJA_VENDA_PARCELAS and LOJA_PEDIDO_VENDA) under the terminal's next
-- cash entry code; the order then names the ticket. With @TIPO_EMISSAO_NFE the sale's own note is made by LX_GERAR_NFE_VENDA.
CREATE PROCEDURE [LX_GERAR_VENDA_PEDIDO] @PEDIDO varchar(20), @CODIGO_FILIAL varchar(6), @TERMINAL varchar(3), @TICKET varchar(8) = NULL,
    @TIPO_EMISSAO_NFE int = 0, @TRANSPORTADORA varchar(25) = NULL, @VOLUMES int = NULL, @PESO numeric(14,3) = NULL, @TIPO_FRETE varchar(10) = NULL,
    @INFORMACAO_ADICIONAL varchar(8000) = NULL, @INDICA_PRESENCIAL bit = 1, @FRETE numeric(14,2) = 0
AS
BEGIN
    DECLARE @DATA datetime, @LANCAMENTO char(7), @DATA_VENDA varchar(30)
    IF NOT EXISTS (SELECT 1 FROM [LOJA_PEDIDO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO)
    BEGIN
        RAISERROR('LX_GERAR_VENDA_PEDIDO: pedido %s da loja %s não encontrado.', 16, 1, @PEDIDO, @CODIGO_FILIAL)
        RETURN
    END
    IF EXISTS (SELECT 1 FROM [LOJA_PEDIDO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO AND (TICKET_VENDA IS NOT NULL OR CANCELADO = 1))
    BEGIN
        RAISERROR('LX_GERAR_VENDA_PEDIDO: o pedido %s já foi faturado ou está cancelado.', 16, 1, @PEDIDO)
        RETURN
    END
    SELECT @DATA = DATA, @TERMINAL = CASE WHEN ISNULL(@TERMINAL, '') = '' THEN TERMINAL ELSE @TERMINAL END
        FROM [LOJA_PEDIDO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO
    IF @TICKET IS NULL
        SELECT @TICKET = CONVERT(varchar(8), ISNULL(MAX(CASE WHEN ISNUMERIC(TICKET) = 1 THEN CONVERT(int, TICKET) END), 0) + 1)
            FROM [LOJA_VENDA] WHERE CODIGO_FILIAL = @CODIGO_FILIAL
    ELSE IF EXISTS (SELECT 1 FROM [LOJA_VENDA] WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TICKET = @TICKET)
    BEGIN
        RAISERROR('LX_GERAR_VENDA_PEDIDO: o ticket %s já existe na loja %s.', 16, 1, @TICKET, @CODIGO_FILIAL)
        RETURN
    END
    SET @LANCAMENTO = dbo.fn_GetNextPaymentSequence(@CODIGO_FILIAL, @TERMINAL, @DATA)

    BEGIN TRANSACTION
    INSERT INTO [LOJA_VENDA] (CODIGO_FILIAL, TICKET, DATA_VENDA, DATA, DATA_DIGITACAO, TERMINAL, LANCAMENTO_CAIXA, PEDIDO, CODIGO_CLIENTE, VENDEDOR,
            OPERADOR, OPERACAO_VENDA, CODIGO_TAB_PRECO, SLIPDESCONTO, QTDE_TOTAL, qtde_troca_total, VALOR_VENDA_BRUTA, VALOR_TROCA, DESCONTO, ACRESCIMO,
            VALOR_TIKET, VALOR_PAGO, VALOR_CANCELADO, CANCELADO)
        SELECT @CODIGO_FILIAL, @TICKET, P.DATA, P.DATA, GETDATE(), @TERMINAL, @LANCAMENTO, P.PEDIDO, P.CODIGO_CLIENTE, P.VENDEDOR,
                P.OPERADOR, P.OPERACAO_VENDA, P.CODIGO_TAB_PRECO, P.SLIPDESCONTO, T.QTDE, T.QTDE_TROCA, T.BRUTO, T.TROCA, ISNULL(P.DESCONTO, 0), ISNULL(P.ACRESCIMO, 0),
                T.BRUTO - T.TROCA - ISNULL(P.DESCONTO, 0) + ISNULL(P.ACRESCIMO, 0),
                (SELECT ISNULL(SUM(VALOR), 0) FROM [LOJA_PEDIDO_PGTO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO), 0, 0
            FROM [LOJA_PEDIDO] P,
                (SELECT QTDE = ISNULL(SUM(CASE WHEN QTDE > 0 THEN QTDE ELSE 0 END), 0), QTDE_TROCA = ISNULL(SUM(CASE WHEN QTDE < 0 THEN -QTDE ELSE 0 END), 0),
                        BRUTO = ISNULL(SUM(CASE WHEN QTDE > 0 THEN QTDE * PRECO_LIQUIDO ELSE 0 END), 0), TROCA = ISNULL(SUM(CASE WHEN QTDE < 0 THEN -QTDE * PRECO_LIQUIDO ELSE 0 END), 0)
                    FROM [LOJA_PEDIDO_PRODUTO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO AND ISNULL(CANCELADO, 0) = 0) T
            WHERE P.CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND P.PEDIDO = @PEDIDO
    INSERT INTO [LOJA_VENDA_PRODUTO] (CODIGO_FILIAL, TICKET, DATA_VENDA, Item, CODIGO_BARRA, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, DESCONTO_ITEM,
            ID_VENDEDOR, PEDIDO, CANCELADO, QTDE_CANCELADA)
        SELECT @CODIGO_FILIAL, @TICKET, @DATA, Item, CODIGO_BARRA, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, ISNULL(DESCONTO_ITEM, 0), ID_VENDEDOR, PEDIDO, 0, 0
            FROM [LOJA_PEDIDO_PRODUTO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO AND ISNULL(CANCELADO, 0) = 0 AND QTDE > 0
    INSERT INTO [LOJA_VENDA_TROCA] (CODIGO_FILIAL, TICKET, DATA_VENDA, Item, CODIGO_BARRA, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, DESCONTO_ITEM,
            ID_VENDEDOR, CHAVE_NFE_REFERENCIADA, QTDE_CANCELADA, Impresso)
        SELECT @CODIGO_FILIAL, @TICKET, @DATA, Item, CODIGO_BARRA, PRODUTO, COR_PRODUTO, TAMANHO, -QTDE, PRECO_LIQUIDO, ISNULL(DESCONTO_ITEM, 0), ID_VENDEDOR, REFNFE, 0, 0
            FROM [LOJA_PEDIDO_PRODUTO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO AND ISNULL(CANCELADO, 0) = 0 AND QTDE < 0
    INSERT INTO [LOJA_VENDA_VENDEDORES] (CODIGO_FILIAL, TICKET, DATA_VENDA, ID_VENDEDOR, VENDEDOR, TIPO_VENDEDOR, AUSENTE)
        SELECT @CODIGO_FILIAL, @TICKET, @DATA, ID_VENDEDOR, VENDEDOR, TIPO_VENDEDOR, AUSENTE
            FROM [LOJA_PEDIDO_VENDEDOR] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO
    INSERT INTO [LOJA_VENDA_PGTO] (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, COD_FORMA_PGTO, DESCONTO_PGTO, TOTAL_VENDA, CAIXA_VENDEDOR, VALOR_CANCELADO, origem)
        SELECT @CODIGO_FILIAL, @TERMINAL, @LANCAMENTO, COD_FORMA_PGTO, ISNULL(DESCONTO_PGTO, 0),
                (SELECT ISNULL(SUM(VALOR), 0) FROM [LOJA_PEDIDO_PGTO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO), VENDEDOR, 0, '0'
            FROM [LOJA_PEDIDO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO
    INSERT INTO [LOJA_VENDA_PARCELAS] (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, PARCELA, TIPO_PGTO, VALOR, Vencimento, NUMERO_TITULO, BANCO, AGENCIA,
            CONTA_CORRENTE, CHEQUE_CARTAO, CHEQUE_DIGITO, CODIGO_ADMINISTRADORA, NUMERO_APROVACAO_CARTAO, PARCELAS_CARTAO, MOEDA, VALOR_MOEDA, COTACAO, TROCO,
            ID_PLANO_FINANCIAMENTO, VALOR_PARCELA_FINANC, VALOR_TAC, VALOR_CANCELADO, DATA_PARA_TRANSFERENCIA)
        SELECT @CODIGO_FILIAL, @TERMINAL, @LANCAMENTO, PARCELA, TIPO_PGTO, VALOR, ISNULL(Vencimento, @DATA), NUMERO_TITULO, BANCO, AGENCIA,
                CONTA_CORRENTE, CHEQUE_CARTAO, CHEQUE_DIGITO, CODIGO_ADMINISTRADORA, NUMERO_APROVACAO_CARTAO, PARCELAS_CARTAO, MOEDA, VALOR_MOEDA, COTACAO, TROCO,
                ID_PLANO_FINANCIAMENTO, VALOR_PARCELA_FINANC, VALOR_TAC, 0, GETDATE()
            FROM [LOJA_PEDIDO_PGTO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO
    INSERT INTO [LOJA_PEDIDO_VENDA] (CODIGO_FILIAL_ORIGEM, PEDIDO, CODIGO_FILIAL, TICKET, TERMINAL, LANCAMENTO_CAIXA, PARCELA, TIPO_PGTO, VALOR, Vencimento,
            NUMERO_TITULO, BANCO, AGENCIA, CONTA_CORRENTE, CHEQUE_CARTAO, CHEQUE_DIGITO, CODIGO_ADMINISTRADORA, NUMERO_APROVACAO_CARTAO, PARCELAS_CARTAO,
            MOEDA, VALOR_MOEDA, COTACAO, TROCO, ID_PLANO_FINANCIAMENTO, VALOR_PARCELA_FINANC, VALOR_TAC, VALOR_CANCELADO)
        SELECT @CODIGO_FILIAL, PEDIDO, @CODIGO_FILIAL, @TICKET, @TERMINAL, @LANCAMENTO, PARCELA, TIPO_PGTO, VALOR, Vencimento,
                NUMERO_TITULO, BANCO, AGENCIA, CONTA_CORRENTE, CHEQUE_CARTAO, CHEQUE_DIGITO, CODIGO_ADMINISTRADORA, NUMERO_APROVACAO_CARTAO, PARCELAS_CARTAO,
                MOEDA, VALOR_MOEDA, COTACAO, TROCO, ID_PLANO_FINANCIAMENTO, VALOR_PARCELA_FINANC, VALOR_TAC, 0
            FROM [LOJA_PEDIDO_PGTO] WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO
    UPDATE [LOJA_PEDIDO] SET TICKET_VENDA = @TICKET, DIGITACAO_ENCERRADA = 1 WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL AND PEDIDO = @PEDIDO
    COMMIT TRANSACTION

    IF ISNULL(@TIPO_EMISSAO_NFE, 0) <> 0
    BEGIN
        SET @DATA_VENDA = CONVERT(varchar(8), @DATA, 112)
        EXEC [LX_GERAR_NFE_VENDA] @CODIGO_FILIAL, @TICKET, @DATA_VENDA, @TIPO_EMISSAO_NFE, @TRANSPORTADORA, @VOLUMES, @PESO, @TIPO_FRETE, @INFORMACAO_ADICIONAL
        -- the sale has no note of its own: the NF-e made is its note (NUMERO_FISCAL_VENDA / SERIE_NF_SAIDA), not a reference
        UPDATE [LOJA_VENDA_PGTO] SET NUMERO_FISCAL_VENDA = NF_Numero_Referencia, SERIE_NF_SAIDA = Serie_NF_Referencia, NF_Numero_Referencia = NULL, Serie_NF_Referencia = NULL
            WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND TERMINAL = @TERMINAL AND LANCAMENTO_CAIXA = @LANCAMENTO AND ISNULL(NUMERO_FISCAL_VENDA, '') = ''
        -- the note the sale's payment names takes the order's freight and the buyer's presence
        UPDATE [LOJA_NOTA_FISCAL] SET FRETE = @FRETE, INDICA_PRESENCA_COMPRADOR = @INDICA_PRESENCIAL
            WHERE CODIGO_FILIAL = @CODIGO_FILIAL AND EXISTS (SELECT 1 FROM [LOJA_VENDA_PGTO] G WHERE G.CODIGO_FILIAL = @CODIGO_FILIAL AND G.TERMINAL = @TERMINAL
                AND G.LANCAMENTO_CAIXA = @LANCAMENTO AND G.NUMERO_FISCAL_VENDA = [LOJA_NOTA_FISCAL].NF_NUMERO AND G.SERIE_NF_SAIDA = [LOJA_NOTA_FISCAL].SERIE_NF)
    END
END
GO
-- The store's price update (services' UpdatePrice): each pending change of LJ_PRECO_LOG, oldest first, goes into the price
-- of its product in its table (PRODUTOS_PRECOS, or PRODUTOS_PRECO_COR for a colour), a price it leaves empty keeping the one
-- there; the change is then marked applied.
CREATE PROCEDURE [LX_LJ_ATUALIZA_PRECO_LOG_CalvoZa]
AS
BEGIN
    DECLARE @ID int, @TABELA varchar(100), @PRODUTO varchar(100), @COR varchar(10), @P1 numeric(14,2), @P2 numeric(14,2), @P3 numeric(14,2),
        @P4 numeric(14,2), @PROMOCAO numeric(14,2)
    SELECT @ID = MIN(ID) FROM [LJ_PRECO_LOG] WHERE DATA_ATUALIZACAO IS NULL
    WHILE @ID IS NOT NULL
    BEGIN
        SELECT @TABELA = CODIGO_TAB_PRECO, @PRODUTO = PRODUTO, @COR = NULLIF(COR_PRODUTO, ''), @P1 = PRECO1, @P2 = PRECO2, @P3 = PRECO3, @P4 = PRECO4,
                @PROMOCAO = PROMOCAO_DESCONTO
            FROM [LJ_PRECO_LOG] WHERE ID = @ID
        IF @COR IS NULL
        BEGIN
            IF EXISTS (SELECT 1 FROM [PRODUTOS_PRECOS] WHERE PRODUTO = @PRODUTO AND CODIGO_TAB_PRECO = @TABELA)
                UPDATE [PRODUTOS_PRECOS] SET PRECO1 = ISNULL(@P1, PRECO1), PRECO2 = ISNULL(@P2, PRECO2), PRECO3 = ISNULL(@P3, PRECO3),
                        PRECO4 = ISNULL(@P4, PRECO4), PROMOCAO_DESCONTO = ISNULL(@PROMOCAO, PROMOCAO_DESCONTO)
                    WHERE PRODUTO = @PRODUTO AND CODIGO_TAB_PRECO = @TABELA
            ELSE
                INSERT INTO [PRODUTOS_PRECOS] (PRODUTO, CODIGO_TAB_PRECO, PRECO1, PRECO2, PRECO3, PRECO4, PROMOCAO_DESCONTO)
                    VALUES (@PRODUTO, @TABELA, @P1, @P2, @P3, @P4, @PROMOCAO)
        END
        ELSE
        BEGIN
            IF EXISTS (SELECT 1 FROM [PRODUTOS_PRECO_COR] WHERE PRODUTO = @PRODUTO AND COR_PRODUTO = @COR AND CODIGO_TAB_PRECO = @TABELA)
                UPDATE [PRODUTOS_PRECO_COR] SET PRECO1 = ISNULL(@P1, PRECO1), PRECO2 = ISNULL(@P2, PRECO2), PRECO3 = ISNULL(@P3, PRECO3),
                        PRECO4 = ISNULL(@P4, PRECO4), PROMOCAO_DESCONTO = ISNULL(@PROMOCAO, PROMOCAO_DESCONTO)
                    WHERE PRODUTO = @PRODUTO AND COR_PRODUTO = @COR AND CODIGO_TAB_PRECO = @TABELA
            ELSE
                INSERT INTO [PRODUTOS_PRECO_COR] (PRODUTO, COR_PRODUTO, CODIGO_TAB_PRECO, PRECO1, PRECO2, PRECO3, PRECO4, PROMOCAO_DESCONTO)
                    VALUES (@PRODUTO, @COR, @TABELA, @P1, @P2, @P3, @P4, @PROMOCAO)
        END
        UPDATE [LJ_PRECO_LOG] SET DATA_ATUALIZACAO = GETDATE() WHERE ID = @ID
        SELECT @ID = MIN(ID) FROM [LJ_PRECO_LOG] WHERE DATA_ATUALIZACAO IS NULL
    END
END
GO
