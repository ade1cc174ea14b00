namespace jalriren.entities
{
	public enum EstadoCivil
	{
		/// <summary>
		/// Numbering starts at 1, so 0 is not a named member.
		/// </summary>
		Solteiro = 1,
		Casado,
		Divorciado,
		Viúvo
	}
	public enum Genero
	{
		Feminino,
		Masculino
	}
	public enum IndicaTipoMovimentacao
	{
		Entrada,
		Saída,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Saida = Saída,
		TRANSFERENCIA
	}
	public enum MigrateCRT
	{
		Simples_Nacional = 1,
		Simples_Nacional_com_excesso_de_sublimite_da_receita_bruta,
		Regime_Normal,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		RegimeNormal = Regime_Normal,
		NormalComEmissorDeNotaEletronica
	}
	public enum MigrateEncontrarImpressora
	{
		Não_encontrar,
		Procura_velocidade,
		Procura_porta_e_velocidade,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Desativado = Não_encontrar
	}
	public enum MigrateImpressaoCompleta
	{
		Resumida,
		Completa,
		Não_imprimir,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		ApenasOrdemVenda
	}
	public enum MigrateMarcaImpressora
	{
		Daruma,
		Epson,
		Bematech,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Nenhuma
	}
	public enum MigrateTipoAmbiente
	{
		/// <summary>
		/// Homologação is 2 and Produção is 1 despite the declaration order; the explicit values
		/// are what gets stored and compared.
		/// </summary>
		Homologação = 2,
		Produção = 1,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Homologacao = Homologação,
		Producao = Produção
	}
	public enum MigratecRegTribISSQN
	{
		Não_disponível,
		Microempresa_Municipal,
		Estimativa,
		Sociedade_de_Profissionais,
		Cooperativa,
		Microempresário_Individual,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Tributavel
	}
	public enum NotificacaoNotaFiscalTipo
	{
		Notificação_de_documento_fiscal,
		SAT_sem_comunicação_com_a_SEFAZ,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Geral = Notificação_de_documento_fiscal
	}
	public enum OrigemNotaFiscal
	{
		Venda = 1,
		Troca,
		Saída,
		Consumível,
		Entrada,
		Reserva,
		Cancelamento_de_venda,
		Trocas_do_dia,
		Retorno_de_reserva,
		Venda_ao_consumidor,
		Entrada_para_conserto,
		Remessa_do_conserto,
		Devolução_do_conserto,
		Apuração_do_IPI,
		Complementar
	}
	public enum RomaneioStatus
	{
		Aberto,
		Concluido,
		Cancelado
	}
	public enum Servicos
	{
		Troca,
		EmissaoNFCE,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Devolucao,
		EmitirNotaFiscalMigrate
	}
	public enum ShipayStatusResult
	{
		/// <summary>
		/// Member names are lower case, so ToString() and Enum.Parse without ignoreCase use exactly
		/// these spellings.
		/// </summary>
		pending,
		approved,
		reject,
		cancelled,
		expired,
		refunded,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Pago = approved,
		Cancelado = cancelled,
		Estornado = refunded,
		Permitido
	}
	public enum StatusCadastroCompleto
	{
		Imcompleto,
		Completo,
		CreditoGerado,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Incompleto = Imcompleto,
		CompletoManualmente = 3
	}
	public enum StatusLogShipay
	{
		AutenticacaoProxy,
		AutenticacaoShipay,
		RequisicaoQrCode,
		TransactionApproved,
		Cancel,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		TokenProxy = AutenticacaoProxy,
		Login = AutenticacaoShipay,
		Venda = RequisicaoQrCode,
		IpFinanceiro = TransactionApproved,
		Estorno = Cancel
	}
	public enum StatusMovimentacao
	{
		Pendente,
		Cancelada,
		Encerrada,
		Conferida,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Aberta = Pendente,
		Aberto = Pendente,
		Digitada = Pendente,
		Encerrado = Encerrada,
		Conferido = Conferida
	}
	public enum StatusNFE
	{
		/// <summary>
		/// Values start at 1, so default(StatusNFE) is 0 and matches no named member.
		/// </summary>
		Não_enviada = 1,
		Aguardando_envio,
		Enviada,
		Rejeitada,
		Autorizada,
		/// <summary>
		/// Members are not in numeric order: 52 and 59 come before 42 and 49, so sorting by name or
		/// declaration does not sort by value.
		/// </summary>
		Aguardando_envio_de_inutilização = 52,
		Documento_inutilizado = 59,
		Aguardando_envio_de_cancelamento = 42,
		Nota_cancelada = 49,
		Uso_denegado = 70,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Pendente = Não_enviada,
		Enviado = Enviada,
		Autorizado = Autorizada,
		AUTORIZADO = Autorizada,
		Rejeitado = Rejeitada,
		REJEITADO = Rejeitada,
		Contingencia = Aguardando_envio,
		Cancelamento = Aguardando_envio_de_cancelamento,
		Cancelada = Nota_cancelada,
		CanceladaComValor = Autorizada,   // what the emission service records on "100 - Autorizado o uso"
		Inutilizado = Documento_inutilizado,
		Denegado = Uso_denegado,
		Denegada = Uso_denegado,
		NaoAutorizada = 80,
		Substituida,
		SobEspecieInutilizada,
		Reimpressao,
		ERRO,
		ErroAoAssinar,
		FALTA_COMPLEMENTACAO_INFO
	}
	public enum StatusOMNI
	{
		Pendente,
		Cancelado,
		Retirado
	}
	public enum StatusPayContingencia
	{
		SemPendencia,
		Inatividade,
		TransacaoEfetivada,
		CancelamentoEfetivado,
		NoConnection,
		ErroDesconhecido,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		nenhum = SemPendencia,
		SemInternet = NoConnection,
		Efetivado = TransacaoEfetivada,
		Estornado = CancelamentoEfetivado
	}
	public enum StatusPedido
	{
		Aberto,
		Concluído,
		Cancelado,
		Faturado,
		Suspenso,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Concluido = Concluído,
		Salvo = Aberto,
		EmEstoque = 5,
		CANCELADO = Cancelado,
		PENDENTE = Aberto,
		FINALIZADO = Concluído,
		ABERTO = Aberto,
		ORCAMENTO = Suspenso,
		ABORTADO = Cancelado
	}
	public enum StatusRetornoCancelamento
	{
		Falha,
		PedidoCancelado,
		PedidoNotaCancelados,
		PedidoAberto,
		PedidoFaturado,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Sucesso = PedidoCancelado,
		InSefaz = PedidoNotaCancelados,
		NotaEncontradaCancelamentoSolicitado = 5,
		PedidoEncontadoAcaoRealizada
	}
	public enum StatusShipay
	{
		Pendente,
		Concluido,
		Cancelado,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Aberta = Pendente,
		Pago = Concluido
	}
	public enum StatusVenda
	{
		/// <summary>
		/// The member named "_" holds 0, the default for an unset StatusVenda.
		/// </summary>
		_,
		Concluído,
		Cancelado,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Concluido = Concluído,
		Confirmada = Concluído,
		Processada = Concluído,
		Devolucao = 3
	}
	public enum TipoEmissaoNFENotaFiscal
	{
		Online,
		Contingência,
		Contingência_FSDA,
		/// <summary>
		/// Values run 0, 1, 2 and then jump to 9, so a value of 3 to 8 cast to this type matches no
		/// member.
		/// </summary>
		ContingenciaOffLine = 9,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Normal = Online,
		NORMAL = Online,
		NFE = Online,
		Contingencia = Contingência,
		CON = Contingência,
		ContingenciaFS = Contingência_FSDA,
		ContingenciaOffline = ContingenciaOffLine,
		Offline = ContingenciaOffLine,
		SCAN = 3,
		EPEC = 4,
		SAT = 10,
		SATNota,
		Indefinido,
		NENHUM
	}
	public enum TipoFrete
	{
		Por_conta_do_emitente,
		Por_conta_do_destinatario_ou_remetente,
		Por_conta_de_terceiros,
		/// <summary>
		/// Sem_frete is 9 while the other members take 0 to 2 implicitly.
		/// </summary>
		Sem_frete = 9
	}
	public enum TipoImpressaoConsignacao
	{
		Remessa = 1,
		Retorno,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Retirada = Remessa
	}
	public enum TipoOMNI
	{
		ativo,
		passivo
	}
	public enum TipoPedido
	{
		Loja = 1,
		Consignacao,
		JalriRen,
		B2C,
		Lista,
		Presente,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		PreVenda
	}
	public enum TipoProcessoRede
	{
		Pagamento,
		Estorno,
		ReImpressao
	}
	public enum TipoTelefone
	{
		Celular,
		Comercial,
		Residencial,
		Recados,
		/// <summary>
		/// Nomes com que o código se refere aos membros acima, e os membros que ele usa além deles.
		/// </summary>
		Locomocao,
		Outro
	}
}
