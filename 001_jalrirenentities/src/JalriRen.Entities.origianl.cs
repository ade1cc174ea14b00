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
		Saída
	}
	public enum MigrateCRT
	{
		Simples_Nacional = 1,
		Simples_Nacional_com_excesso_de_sublimite_da_receita_bruta,
		Regime_Normal
	}
	public enum MigrateEncontrarImpressora
	{
		Não_encontrar,
		Procura_velocidade,
		Procura_porta_e_velocidade
	}
	public enum MigrateImpressaoCompleta
	{
		Resumida,
		Completa,
		Não_imprimir
	}
	public enum MigrateMarcaImpressora
	{
		Daruma,
		Epson,
		Bematech
	}
	public enum MigrateTipoAmbiente
	{
		/// <summary>
		/// Homologação is 2 and Produção is 1 despite the declaration order; the explicit values
		/// are what gets stored and compared.
		/// </summary>
		Homologação = 2,
		Produção = 1
	}
	public enum MigratecRegTribISSQN
	{
		Não_disponível,
		Microempresa_Municipal,
		Estimativa,
		Sociedade_de_Profissionais,
		Cooperativa,
		Microempresário_Individual
	}
	public enum NotificacaoNotaFiscalTipo
	{
		Notificação_de_documento_fiscal,
		SAT_sem_comunicação_com_a_SEFAZ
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
		EmissaoNFCE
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
		refunded
	}
	public enum StatusCadastroCompleto
	{
		Imcompleto,
		Completo,
		CreditoGerado
	}
	public enum StatusLogShipay
	{
		AutenticacaoProxy,
		AutenticacaoShipay,
		RequisicaoQrCode,
		TransactionApproved,
		Cancel
	}
	public enum StatusMovimentacao
	{
		Pendente,
		Cancelada,
		Encerrada,
		Conferida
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
		Uso_denegado = 70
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
		ErroDesconhecido
	}
	public enum StatusPedido
	{
		Aberto,
		Concluído,
		Cancelado,
		Faturado,
		Suspenso
	}
	public enum StatusRetornoCancelamento
	{
		Falha,
		PedidoCancelado,
		PedidoNotaCancelados,
		PedidoAberto,
		PedidoFaturado
	}
	public enum StatusShipay
	{
		Pendente,
		Concluido,
		Cancelado
	}
	public enum StatusVenda
	{
		/// <summary>
		/// The member named "_" holds 0, the default for an unset StatusVenda.
		/// </summary>
		_,
		Concluído,
		Cancelado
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
		ContingenciaOffLine = 9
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
		Retorno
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
		Presente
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
		Recados
	}
}
