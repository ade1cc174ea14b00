-- The SELECT statements of the nativedata layer (005_jalrirennativedata/src), one per "####" header (file:lines),
-- as the code writes them; {?expr?} stands where the code puts a value or a piece of SQL.

#### 005_jalrirennativedata/src/Caixa.cs:26-59 [sql]
declare 
	                @aberturaEm datetime, @codigoTerminal varchar(8), @codigoFilial char(6), @codigoVendedor varchar(8);

                set @codigoTerminal = '{?Escape(codigoTerminal)?}';
                set @codigoFilial = '{?Escape(codigoFilial)?}';
                set @codigoVendedor = '{?Escape(codigoVendedor)?}';

                set @aberturaEm = 
	                (select top(1) [LancadoEm]
		                from [CLancamentoCaixa] 
		                where [Filial.CodigoLoja] = @codigoFilial
			                and [Terminal.Codigo] = @codigoTerminal
			                and [TipoLancamentoCaixa.Codigo] = '00'
		                order by [LancadoEm] desc)

                select top(1)
                    [Contato.ID],
	                [AberturaEm] = @aberturaEm,
                    [TerminoEm] = null,
                    [Terminal.Codigo] = @codigoTerminal,
	                [Contato.Codigo], 
	                [Contato.Nome],
	                [PossuiAcessoGerencial],
	                [Filial.Empresa.Nome],
	                [Filial.CodigoLoja],
                    [Contato.RG],
                    [Contato.CPF],
                    [Impressora.Nome] = null,
                    [Impressora.Codigo] = null
	                from [CVendedor] a (nolock)
	                where [Contato.Codigo] = @codigoVendedor 
		                and [Filial.CodigoLoja] = @codigoFilial

#### 005_jalrirennativedata/src/Caixa.cs:67-109 [sql]
declare 
	                @aberturaEm datetime, @codigoTerminal varchar(8), @codigoFilial varchar(8);

                set @codigoFilial = '{?Escape(codigoFilial)?}';
                set @codigoTerminal = '{?Escape(codigoTerminal)?}';
                set @aberturaEm = 
	                (select top(1) [LancadoEm] 
		                from [CLancamentoCaixa] (nolock) 
	                    where [Filial.CodigoLoja] = @codigoFilial 
		                and [Terminal.Codigo] = @codigoTerminal
		                and [TipoLancamentoCaixa.Codigo] = '00'
                        order by [LancadoEm] desc)

                select 
	                [TipoPagamento.Codigo], 
	                [TipoPagamento.Nome], 
	                [Valor] = sum(valor), 
	                [ValorInformado] = 0 
	                from (
		                select 
			                [TipoPagamento.Codigo] = c.[Codigo], 
			                [TipoPagamento.Nome] = c.[Nome], 
			                b.[Valor]
			                from [CVendaVarejo] a (nolock)
				                join [CPagamentoVendaVarejo] b (nolock) on a.[ID] = b.[VendaVarejo.ID]
				                join [CEnumTipoPagamento] c (nolock) on c.[Codigo] = b.[Tipo]
			                where a.[TerminoEm] > @aberturaEm 
				                and a.[Terminal.Codigo] = @codigoTerminal 
				                and a.[Filial.CodigoLoja] = @codigoFilial
		                union all
		                select 
			                [TipoPagamento.Codigo] = '0', 
			                [TipoPagamento.Nome] = 'Dinheiro',
			                a.[Valor]
			                from [CLancamentoCaixa] a (nolock)
			                where a.[TipoLancamentoCaixa.Codigo] != '00' 
				                and a.[TipoLancamentoCaixa.Codigo] != '99' 
				                and a.[Terminal.Codigo] = @codigoTerminal 
				                and a.[LancadoEm] > @aberturaEm
		                ) as sub
	                group by [TipoPagamento.Codigo], [TipoPagamento.Nome]

#### 005_jalrirennativedata/src/Caixa.cs:117-152 [sql]
declare 
	                @aberturaEm datetime, @codigoFilial varchar(8);

                set @codigoFilial = '{?Escape(codigoFilial)?}';

                select 
	                [TipoPagamento.Codigo], 
	                [TipoPagamento.Nome], 
					[Terminal.Codigo],
	                [Valor] = sum(valor), 
	                [ValorInformado] = 0 
	                from (
		                select 
			                [TipoPagamento.Codigo] = c.[Codigo], 
			                [TipoPagamento.Nome] = c.[Nome], 
							[Terminal.Codigo],
			                b.[Valor]
			                from [CVendaVarejo] a (nolock)
				                join [CPagamentoVendaVarejo] b (nolock) on a.[ID] = b.[VendaVarejo.ID]
				                join [CEnumTipoPagamento] c (nolock) on c.[Codigo] = b.[Tipo]
			                where a.[TerminoEm] > (select top(1) [LancadoEm] from [CLancamentoCaixa] (nolock) where [Filial.CodigoLoja] = @codigoFilial and [TipoLancamentoCaixa.Codigo] = '00' and [Terminal.Codigo] = a.[Terminal.Codigo] order by [LancadoEm] desc) 
				                and a.[Filial.CodigoLoja] = @codigoFilial
		                union all
		                select 
			                [TipoPagamento.Codigo] = '0', 
			                [TipoPagamento.Nome] = 'Dinheiro',
							[Terminal.Codigo],
			                a.[Valor]
			                from [CLancamentoCaixa] a (nolock)
			                where a.[TipoLancamentoCaixa.Codigo] != '00' 
				                and a.[TipoLancamentoCaixa.Codigo] != '99' 
				                and a.[LancadoEm] > (select top(1) [LancadoEm] from [CLancamentoCaixa] (nolock) where [Filial.CodigoLoja] = @codigoFilial and [TipoLancamentoCaixa.Codigo] = '00' and [Terminal.Codigo] = a.[Terminal.Codigo] order by [LancadoEm] desc) 
		                ) as sub
	                group by [TipoPagamento.Codigo], [TipoPagamento.Nome], [Terminal.Codigo]

#### 005_jalrirennativedata/src/Caixa.cs:160-184 [sql]
SELECT	fc.id,
		                    fc.lancamento_caixa_abertura,
		                    fc.codigo_filial,
		                    fc.terminal,
		                    fc.operador,
		                    fc.fim,
		                    fc.tentativas,
		                    fc.observacoes,
		                    fc.aceite,
		                    fc.lancamento_caixa_fechamento,
		                    lv.nome_vendedor,
		                    ccf.nome_clifor, 
                            ccf.clifor,
		                    ccf.cgc_cpf,
		                    ccf.rg_ie,
                            lt.codigo_impressora,
                            lt.impressora,
                            fc.inicio as data_abertura,
		                    fc.impresso
                    FROM fechamento_caixa fc
		                    INNER JOIN LOJA_VENDEDORES lv ON lv.vendedor = fc.operador
		                    INNER JOIN CADASTRO_CLI_FOR ccf on ccf.clifor = fc.codigo_filial
                            INNER JOIN LOJA_TERMINAIS lt ON lt.terminal = fc.terminal and lt.CODIGO_FILIAL = fc.CODIGO_FILIAL
	                    WHERE	fc.terminal in ({0}) and
			                    (impresso IS NULL OR impresso = 0)

#### 005_jalrirennativedata/src/Caixa.cs:193-200 [sql]
SELECT	lcv.tipo_pgto,
		                    tp.desc_tipo_pgto,
		                    lcv.valor_contabilizado as valor,
		                    lcv.valor_em_caixa as valorInformado,
		                    lcv.divergencia
	                    FROM fechamento_caixa_valores lcv
		                    INNER JOIN tipos_pgto tp on tp.tipo_pgto = lcv.tipo_pgto
	                    WHERE id_fechamento_caixa = '{0}'

#### 005_jalrirennativedata/src/Caixa.cs:209-229 [sql]
DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6), @tipo_pgto char(1);

                set @terminal = '{0}';
                set @codigo_filial_origem = '{1}';
		        set @tipo_pgto = '{2}'

                SELECT top(1)@data_abertura = digitacao FROM loja_caixa_lancamentos 
	                WHERE   codigo_filial = @codigo_filial_origem AND
			                terminal = @terminal AND
			                tipo_lancamento_caixa = '00'
                ORDER BY digitacao DESC

                SELECT '' as pedido, lv.ticket,tp.desc_tipo_pgto, tp.TIPO_PGTO, lvp.valor as valor, lvp.numero_titulo, lvp.banco, lvp.agencia, lvp.conta_corrente FROM loja_venda lv
		                INNER JOIN LOJA_VENDA_PARCELAS lvp ON lvp.lancamento_caixa = lv.lancamento_caixa and lvp.TERMINAL =  lv.TERMINAL and lvp.codigo_filial = lv.codigo_filial
		                INNER JOIN tipos_pgto tp ON tp.tipo_pgto = lvp.tipo_pgto
	                WHERE	lvp.data_para_transferencia > @data_abertura and
			                lv.TERMINAL = @terminal and
			                lv.CODIGO_FILIAL = @codigo_filial_origem and
					        lvp.TIPO_PGTO = @tipo_pgto

#### 005_jalrirennativedata/src/Caixa.cs:239-254 [sql]
DECLARE @data_abertura datetime, @data_fechamento datetime, @terminal char(3), @codigo_filial_origem char(6), @tipo_pgto char(1);

                    set @terminal = '{0}';
                    set @codigo_filial_origem = '{1}';
		            set @tipo_pgto = '{2}'
                    set @data_abertura = '{3}'
                    set @data_fechamento = '{4}'

                    SELECT '' as pedido, lv.ticket,tp.desc_tipo_pgto, tp.TIPO_PGTO, lvp.valor as valor, lvp.numero_titulo, lvp.banco, lvp.agencia, lvp.conta_corrente FROM loja_venda lv
		                    INNER JOIN LOJA_VENDA_PARCELAS lvp ON lvp.lancamento_caixa = lv.lancamento_caixa and lvp.TERMINAL =  lv.TERMINAL and lvp.codigo_filial = lv.codigo_filial
		                    INNER JOIN tipos_pgto tp ON tp.tipo_pgto = lvp.tipo_pgto
	                    WHERE	lvp.data_para_transferencia >= @data_abertura and
                                lvp.data_para_transferencia <= @data_fechamento and
			                    lv.TERMINAL = @terminal and
			                    lv.CODIGO_FILIAL = @codigo_filial_origem and
					            lvp.TIPO_PGTO = @tipo_pgto

#### 005_jalrirennativedata/src/Caixa.cs:263-291 [sql]
SELECT	fc.id,
		                    fc.lancamento_caixa_abertura,
		                    fc.codigo_filial as cod_filial,
		                    fc.terminal,
		                    fc.operador as vendedor,
		                    fc.fim,
		                    fc.tentativas,
		                    fc.observacoes,
		                    fc.aceite,
		                    fc.lancamento_caixa_fechamento,
		                    lv.nome_vendedor,
		                    ccf.nome_clifor as filial, 
                            ccf.clifor,
		                    ccf.cgc_cpf,
		                    ccf.rg_ie,
                            lt.codigo_impressora,
                            lt.impressora,
                            fc.inicio as data_abertura,
		                    fc.impresso,
                            null as rg_ie,
                            null as cgc_cpf,
                            null as impressora,
                            null as codigo_impressora
                    FROM fechamento_caixa fc
		                    INNER JOIN LOJA_VENDEDORES lv ON lv.vendedor = fc.operador
		                    INNER JOIN CADASTRO_CLI_FOR ccf on ccf.clifor = fc.codigo_filial
                            INNER JOIN LOJA_TERMINAIS lt ON lt.terminal = fc.terminal and lt.CODIGO_FILIAL = fc.CODIGO_FILIAL
	                    WHERE	fc.inicio > cast(getdate() as date)
                    order by terminal, inicio

#### 005_jalrirennativedata/src/Caixa.cs:298-310 [sql]
SELECT						
			                    lcv.tipo_pgto,
			                    tp.desc_tipo_pgto,
			                    sum(lcv.valor_contabilizado) as valor,
			                    sum(lcv.valor_em_caixa) as valorInformado,
			                    sum(lcv.divergencia) as divergencia
	                    FROM fechamento_caixa_valores lcv
		                    INNER JOIN tipos_pgto tp on tp.tipo_pgto = lcv.tipo_pgto
		                    INNER JOIN fechamento_caixa fc on fc.id = lcv.id_fechamento_caixa
	                    WHERE fc.inicio > cast(getdate() as date) AND
		                       terminal = '{0}' AND
		                       codigo_filial = '{1}'
	                    GROUP BY lcv.tipo_pgto,tp.desc_tipo_pgto

#### 005_jalrirennativedata/src/Caixa.cs:318-334 [sql]
SELECT	null as id,
		                    null as data_abertura,
		                    null as fim,
		                    lcj.TERMINAL,
		                    lv.vendedor, 
                            lv.nome_vendedor, 
                            ccf.nome_clifor as filial, 
                            ccf.cod_clifor as cod_filial,
		                    ccf.rg_ie,
		                    ccf.CGC_CPF,
                            lt.impressora,
							lt.codigo_impressora
	                    FROM fechamento_caixa_loja lcj
		                    INNER JOIN loja_vendedores lv ON lcj.responsavel = lv.vendedor AND lcj.CODIGO_FILIAL = lv.CODIGO_FILIAL
		                    INNER JOIN cadastro_cli_for ccf ON ccf.cod_clifor = lcj.codigo_filial
                            INNER JOIN loja_terminais lt ON lt.terminal = lcj.terminal and lt.codigo_filial = lcj.codigo_filial
	                    WHERE lcj.data_emissao >= cast(getdate() as date)

#### 005_jalrirennativedata/src/Caixa.cs:340-351 [sql]
SELECT						
			                    lcv.tipo_pgto,
			                    tp.desc_tipo_pgto,
			                    sum(lcv.valor_contabilizado) as valor,
			                    sum(lcv.valor_em_caixa) as valorInformado,
			                    sum(lcv.divergencia) as divergencia
	                    FROM fechamento_caixa_valores lcv
		                    INNER JOIN tipos_pgto tp on tp.tipo_pgto = lcv.tipo_pgto
		                    INNER JOIN fechamento_caixa fc on fc.id = lcv.id_fechamento_caixa
	                    WHERE fc.inicio > cast(getdate() as date) AND
		                       codigo_filial = '{0}'
	                    GROUP BY lcv.tipo_pgto,tp.desc_tipo_pgto

#### 005_jalrirennativedata/src/Cliente.cs:110-166 [sql]
select 
                    [ID] = a.ID,
					[CODIGO_CLIENTE] = a.Codigo,
					[CPF_CGC] = a.CPF,
					[RG_IE] = a.RG,
					[APELIDO] = a.Nome,
					[CLIENTE_VAREJO] = a.NomeCompleto,
					[ANIVERSARIO] = a.Nascimento,
					[EMAIL] = a.Email,
					[ESTADO_CIVIL] = a.EstadoCivil,
					[SEXO] = a.Genero,
					[OBS] = a.OBS,
					[PF_PJ] = ~a.IndicaEmpresa,
					[PROFISSAO] = a.Cargo,
					[TIPO_VAREJO] = a.[Cliente.TipoCliente.Nome],
					[DDD_FAX] = a.[Telefones.Fax.DDD],
					[FAX] = a.[Telefones.Fax.Numero],
                    [DDD_TELEFONE] = (
						SELECT CASE WHEN a.[Telefones.Comercial.Numero] IS NOT NULL AND a.[Telefones.Comercial.Numero] <> ' ' THEN a.[Telefones.Comercial.DDD]
							WHEN a.[Telefones.Residencial.Numero] IS NOT NULL AND a.[Telefones.Residencial.Numero] <> ' ' THEN a.[Telefones.Residencial.DDD]
							WHEN a.[Telefones.Outro.Numero] IS NOT NULL AND a.[Telefones.Outro.Numero] != '' THEN a.[Telefones.Outro.DDD]
							ELSE ''
						END
						),
					[TELEFONE] = (
						SELECT CASE WHEN a.[Telefones.Comercial.Numero] IS NOT NULL AND a.[Telefones.Comercial.Numero] != '' THEN a.[Telefones.Comercial.Numero]
							WHEN a.[Telefones.Residencial.Numero] IS NOT NULL AND a.[Telefones.Residencial.Numero] != '' THEN a.[Telefones.Residencial.Numero]
							WHEN a.[Telefones.Outro.Numero] IS NOT NULL AND a.[Telefones.Outro.Numero] != '' THEN a.[Telefones.Outro.Numero]
							ELSE ''
						END
						),
					[TIPO_TELEFONE] = (
						SELECT CASE WHEN a.[Telefones.Comercial.Numero] IS NOT NULL AND a.[Telefones.Comercial.Numero] <> ' ' THEN 'C'
							WHEN a.[Telefones.Residencial.Numero] IS NOT NULL AND a.[Telefones.Residencial.Numero] <> ' ' THEN 'R'
							WHEN a.[Telefones.Outro.Numero] IS NOT NULL AND a.[Telefones.Outro.Numero] <> ' ' THEN 'R'
							ELSE ''
						END
						),
					[DDD_CELULAR] = a.[Telefones.Celular.DDD],
					[CELULAR] = a.[Telefones.Celular.Numero],
					[BAIRRO] = a.[EnderecoCobranca.Bairro],
					[CEP] = a.[EnderecoCobranca.CEP],
					[CIDADE] = a.[EnderecoCobranca.Cidade.Nome],
					[UF] = a.[EnderecoCobranca.Estado.Nome],
					[ENDERECO] = a.[EnderecoCobranca.Linha1],
					[NUMERO] = a.[EnderecoCobranca.Linha2],
					[COMPLEMENTO] = a.[EnderecoCobranca.Linha3], 
					[ULTIMA_COMPRA] = null,
					[VENDEDOR] = a.[Cliente.Vendedor.Codigo],
					[VENDEDOR_APELIDO] = a.[Cliente.Vendedor.Nome],
					[NOME_VENDEDOR] = a.[Cliente.Vendedor.Nome],
                    [STATUS] = case when a.[Cliente.Ativo] = 1 then 1 else 2 end,
                    [FILIAL] = a.[Cliente.Filial.Nome],
                    [CADASTRAMENTO] = a.[CriadoEm]
					from [CContato] a (nolock)
                    where a.[IndicaCliente] = 1

#### 005_jalrirennativedata/src/Cliente.cs:177-180 [sql]
SELECT [Telefones.Comercial.Numero] 
                        FROM CContato
                    WHERE Codigo = '{?EscapeSql(codigocliente)?}'

#### 005_jalrirennativedata/src/Cliente.cs:189-192 [sql]
SELECT [Telefones.Residencial.Numero] 
                        FROM CContato
                    WHERE Codigo = '{?EscapeSql(codigocliente)?}'

#### 005_jalrirennativedata/src/Cliente.cs:200-203 [sql]
SELECT [Telefones.Outro.Numero] 
                        FROM CContato
                    WHERE Codigo = '{?EscapeSql(codigocliente)?}'

#### 005_jalrirennativedata/src/Cliente.cs:218-256 [sql]
select 
                    [ID] = a.ID,
					[CODIGO_CLIENTE] = a.Codigo,
					[CPF_CGC] = a.CPF,
					[RG_IE] = a.RG,
					[APELIDO] = a.Nome,
					[CLIENTE_VAREJO] = a.NomeCompleto,
					[ANIVERSARIO] = a.Nascimento,
					[EMAIL] = a.Email,
					[ESTADO_CIVIL] = a.EstadoCivil,
					[SEXO] = a.Genero,
					[OBS] = a.OBS,
					[PF_PJ] = ~a.IndicaEmpresa,
					[PROFISSAO] = a.Cargo,
					[TIPO_VAREJO] = a.[Cliente.TipoCliente.Nome],
					[DDD_FAX] = a.[Telefones.Fax.DDD],
					[FAX] = a.[Telefones.Fax.Numero],
					[DDD_TELEFONE] = {0},
					[TELEFONE] = {1},
					[TIPO_TELEFONE] = '{2}',
					[DDD_CELULAR] = a.[Telefones.Celular.DDD],
					[CELULAR] = a.[Telefones.Celular.Numero],
					[BAIRRO] = a.[EnderecoCobranca.Bairro],
					[CEP] = a.[EnderecoCobranca.CEP],
					[CIDADE] = a.[EnderecoCobranca.Cidade.Nome],
					[UF] = a.[EnderecoCobranca.Estado.Nome],
					[ENDERECO] = a.[EnderecoCobranca.Linha1],
					[NUMERO] = a.[EnderecoCobranca.Linha2],
					[COMPLEMENTO] = a.[EnderecoCobranca.Linha3], 
					[ULTIMA_COMPRA] = null,
					[VENDEDOR] = a.[Cliente.Vendedor.Codigo],
					[VENDEDOR_APELIDO] = a.[Cliente.Vendedor.Nome],
					[NOME_VENDEDOR] = a.[Cliente.Vendedor.Nome],
                    [STATUS] = case when a.[Cliente.Ativo] = 1 then 1 else 2 end,
                    [FILIAL] = a.[Cliente.Filial.Nome],
                    [CADASTRAMENTO] = a.[CriadoEm]
					from [CContato] a (nolock)
                    where a.[IndicaCliente] = 1

#### 005_jalrirennativedata/src/Cliente.cs:265-265 [sql]
select * from ({0}) as subitem where [CODIGO_CLIENTE] = '{1}' and [STATUS] != 2

#### 005_jalrirennativedata/src/Cliente.cs:304-304 [sql]
select * from ({0}) as subwhere where {1} and status <> '2'

#### 005_jalrirennativedata/src/Cliente.cs:307-307 [sql]
select * from ({0}) as subwhere where  status <> '2'

#### 005_jalrirennativedata/src/Cliente.cs:320-320 [sql]
select * from ({0}) as subwhere where {1}

#### 005_jalrirennativedata/src/Cliente.cs:323-323 [sql]
select * from ({0}) as subwhere where  status <> '2'

#### 005_jalrirennativedata/src/Cliente.cs:329-329 [sql]
select * from ({0}) as subitem where replace(replace(replace(cpf_cgc, '/', ''), '.', ''), '-', '') = '{1}'

#### 005_jalrirennativedata/src/Cliente.cs:351-351 [sql]
select count(0) from ({0}) as subcount

#### 005_jalrirennativedata/src/Cliente.cs:382-389 [sql]
select convert(int, max(left(b.Code, 6)))
	                    from [Contact] a (nolock)
		                    join [Object] b (nolock) on a.id = b.id
	                    where charindex('/', b.Code) > 0
		                    and isnumeric(left(b.Code, 6)) = 1
                            and right(b.Code, 6) = '{?codigoTransf?}'

#### 005_jalrirennativedata/src/Cliente.cs:440-440 [sql]
select CodigoIBGE from [CCidade] where Nome = '{?EscapeSql(cidade)?}'

#### 005_jalrirennativedata/src/Cliente.cs:465-465 [sql]
select [ID], [EnderecoCobranca.ID] from [CContato] where [Codigo] = '{?EscapeSql(codigo)?}'

#### 005_jalrirennativedata/src/Cliente.cs:476-476 [sql]
select count(0) from Address (nolock) where id = '{0}'

#### 005_jalrirennativedata/src/Cliente.cs:548-548 [sql]
select [ID] from [CEmpresa] (nolock) where [Codigo] = '{?codigoEmpresa?}'

#### 005_jalrirennativedata/src/Cliente.cs:565-565 [sql]
select [ID] from [CTipoCliente] (nolock) where [Nome] = '{?EscapeSql(tipoVarejo)?}'

#### 005_jalrirennativedata/src/Compra.cs:110-127 [sql]
select h.Name as nome, h.Code as posicao, d.qtty as QTDE_ORIGINAL, 
                                        d.qtty -  d.deliveredqtty    QTDE_ENTREGAR, 
                                        d.deliveredqtty QTDE_ENTREGUE
                                        from PurchaseOrder a
                                        join object a1 on a1.id = a.id
                                        join businessunit b on b.id = a.businessUnitDestinationID
                                        left  join object b1 on b1.id = b.id
                                        join PurchaseOrderitem c on c.PurchaseOrderid = a.id
                                        join PurchaseOrdersku d on c.id = d.PurchaseOrderitemid
                                        join sku e on e.id = d.skuid
                                        join productvariant f on f.id = e.productvariantid
                                        join product g on g.id = e.productid
                                        join object g1 on g1.id = g.id
                                        join gridofproductitem h on h.id = e.gridofproductitemid
                                    where b1.code = '{?this._manager.Config.CodLoja?}'-- filial
                                   and a1.Code = '{?Escape(inst.Compra.Numero)?}'-- codigo
                            and g1.code = '{?Escape(inst.Produto.Codigo)?}'-- produto
                        and f.Code = '{?Escape(inst.CorProduto.Codigo)?}'-- cor

#### 005_jalrirennativedata/src/Compra.cs:159-177 [sql]
select * from (
					select 
						b.Code as pedido,
						d.Code as codigo_filial_entrega,
						d.Name as filial, 
						'' as fornecedor, 
						'' as cod_clifor, 
						'' as cgc_cpf,
						a.Date as emissao, 
						a.TotalQtty as qtde_original, 
						a.TotalQtty - a.DeliveredQuantity as qtde_entregar, 
						a.DeliveredQuantity as qtde_entregue, 
						a.Total as valor_original
						from PurchaseOrder a
						join [object] b on a.id = b.id
						join [BusinessUnit] c on c.id = a.BusinessUnitDestinationID
						join [object] d on d.id = c.id
					where d.code = '{0}') compras

#### 005_jalrirennativedata/src/Compra.cs:187-224 [sql]
select * from (
					
					select distinct 
						a.ID as PurchaseOrderItemID,
						b1.Code as pedido, 
						a.Sequence as item_pedido, 
						a2.Code as codigo_filial_entrega, 
						a2.Name as filial, 
						b.Date as emissao, 
						[go].code as cod_clifor, 
						[go].name as fornecedor, 
						'' as cgc_cpf,
						a3.code as produto, 
						f.Code as cor_produto, 
						a.Qtty as qtde_original, 
						a.qtty - a.DeliveredQtty as qtde_entregar, 
						a.DeliveredQtty as qtde_entregue, 
						a.unitcost as custo1, 
						a.unitcost as custo2, 
						a.unitcost as custo3, 
						a.unitcost as custo4, 
						a.Amount as valor_original, 
						a.Amount as valor_entregar, 
						0 as valor_entregue,
						a.DeliveryDate as entrega,
						Tamanhos = ''
						from PurchaseOrderItem a
						join PurchaseOrder b on b.ID = a.PurchaseOrderID
                        join Object b1 on b1.id = b.id
						join BusinessUnit c on c.Id = b.BusinessUnitDestinationID
						join Object a2 on a2.id = c.id
						join Product e on E.ID = a.productid
						join Object a3 on a3.id = e.id
						join ProductVariant f on f.id = a.ProductVariantID
                        join businesspartner g on g.ID = b.BusinessPartnerOriginID
						join object [go] on [go].id = g.id
	                    where a2.Code = '{0}') as compras

#### 005_jalrirennativedata/src/Compra.cs:231-231 [sql]
select * from ({0}) as sw where PEDIDO = '{1}'

#### 005_jalrirennativedata/src/Compra.cs:238-238 [sql]
select * from ({0}) as sub order by EMISSAO desc

#### 005_jalrirennativedata/src/Compra.cs:263-263 [sql]
select count(0) from ({0}) as sc

#### 005_jalrirennativedata/src/Compra.cs:271-271 [sql]
select * from ({0}) as sw where PEDIDO = '{1}'

#### 005_jalrirennativedata/src/Compra.cs:288-288 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Compra.cs:295-295 [sql]
select distinct COD_CLIFOR, FORNECEDOR, CGC_CPF from ({0}) as sd where  QTDE_ENTREGAR > 0

#### 005_jalrirennativedata/src/Compra.cs:343-343 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Config.cs:299-299 [sql]
select name, value from parameter

#### 005_jalrirennativedata/src/Config.cs:312-315 [sql]
select Codigo 
                            from CTerminal 
                            where [Filial.CodigoLoja] = '{?SqlText(CodLoja)?}' 
                                and IP = '{?SqlText(IP)?}'

#### 005_jalrirennativedata/src/Config.cs:577-582 [sql]
select 
	                                        replace(replace(replace(a.federalidentity, '.', ''), '/', ''), '-', '') as cnpj_loja
                                        from businesspartner a
                                        join object a1 on a1.id = a.id
                                        join businessunit b on b.id = a.id
                                        where a1.code = '{?SqlText(CodLoja)?}'

#### 005_jalrirennativedata/src/Config.cs:592-596 [sql]
select a1.name 
                        from Seller a
						    join Object a1 on a1.ID = a.ID
						where a1.Code = '{?SqlText(CodVendedor)?}'

#### 005_jalrirennativedata/src/Config.cs:599-611 [sql]
select 
					NomeLoja = a1.name,
					CNPJLoja = b.FederalIdentity,
					NomeMatriz = c1.name,
					CodMatriz = c1.code
					from BusinessUnit a
					    join object a1 on a1.id = a.id
					    join BusinessPartner b on b.ID = a.id
					    join object b1 on b1.id = b.id
					    left join BusinessPartner c on b.ID = b.BackofficeID
					    left join object c1 on c1.id = c.id
					where a1.Code = '{?SqlText(CodLoja)?}'

#### 005_jalrirennativedata/src/Config.cs:620-635 [sql]
select 
				    a1.name as desc_operacao_venda,
				    a.canchangediscount as altera_desconto,
				    a.canchangeprice as altera_preco,
				    a.canchangepricetable as altera_tabela,
				    a.canchangeprice as altera_preco_bruto,
				    a.canregistercustomer as cadastra_cliente,
				    a.discountrate as desconto_operacao,
				    a.limitdiscount as limite_desconto,
				    a.itemlimitdiscount as limite_desconto_item,
				    a.managerlimitdiscount as limite_desconto_gerente,
				    a.manageritemlimitdiscount as limite_desconto_item_gerente
			    from salepreset a
			    join object a1 on a1.id = a.id
			    where a1.code = '{?SqlText(CodOperacao)?}'

#### 005_jalrirennativedata/src/Config.cs:878-878 [sql]
select count(0) from sys.tables where name = 'parameter'

#### 005_jalrirennativedata/src/Config.cs:888-888 [sql]
select [Name] from [Parameter]

#### 005_jalrirennativedata/src/Config.cs:921-921 [sql]
select Value from Parameter a where Name = '{?SqlText(strParam)?}'

#### 005_jalrirennativedata/src/Config.cs:925-927 [sql]
select a1.name from Seller a
											join Object a1 on a1.ID = a.ID
											where a1.Code = '{?SqlText(strValue)?}'

#### 005_jalrirennativedata/src/Config.cs:932-946 [sql]
select 
								NomeLoja = a1.name,
								CNPJLoja = b.FederalIdentity,
								NomeMatriz = c1.name,
								CodMatriz = c1.code
								from BusinessUnit a
								join object a1 on a1.id = a.id
								join BusinessPartner b on b.ID = a.id
								join object b1 on b1.id = b.id
								left
								join BusinessPartner c on b.ID = b.BackofficeID
								left
								join object c1 on c1.id = c.id
								where a1.Code = '{?SqlText(strValue)?}'

#### 005_jalrirennativedata/src/Config.cs:957-972 [sql]
select 
						a1.name as desc_operacao_venda,
						a.canchangediscount as altera_desconto,
						a.canchangeprice as altera_preco,
						a.canchangepricetable as altera_tabela,
						a.canchangeprice as altera_preco_bruto,
						a.canregistercustomer as cadastra_cliente,
						a.discountrate as desconto_operacao,
						a.limitdiscount as limite_desconto,
						a.itemlimitdiscount as limite_desconto_item,
						a.managerlimitdiscount as limite_desconto_gerente,
						a.manageritemlimitdiscount as limite_desconto_item_gerente
					from salepreset a
					join object a1 on a1.id = a.id
					where a1.code = '{?SqlText(strValue)?}'

#### 005_jalrirennativedata/src/Config.cs:992-992 [sql]
select convert(varchar(4096), value) from sys.extended_properties where name = '{?SqlText(nome)?}' and class = 0

#### 005_jalrirennativedata/src/Config.cs:1033-1040 [sql]
select 
						b1.code as codigo_tab_preco,
						b1.name as tabela
					from salepreset a
					join object a1 on a1.id = a.id
					join pricetable b on b.id = a.pricetableid
					join object b1 on b1.id = b.id
					where a1.code = '{?SqlText(CodOperacao)?}'

#### 005_jalrirennativedata/src/Config.cs:1051-1058 [sql]
select 
						b1.code as codigo_tab_preco,
						b1.name as tabela
					from
					 pricetable b 
					join object b1 on b1.id = b.id
					where b1.ID = (select [Value] from Parameter where id = '8C48B7F1-F6A2-4FDF-9D12-CE54B20EBE35')

#### 005_jalrirennativedata/src/Config.cs:1341-1343 [sql]
select * from [CTerminal] (nolock)
                        where [Filial.CodigoLoja] = '{?SqlText(CodLoja)?}'
                            and [Codigo] = '{?SqlText(Terminal)?}'

#### 005_jalrirennativedata/src/Config.cs:1373-1373 [sql]
SELECT name Parametro, value Valor_Atual, value NOTA_PROGRAMADOR FROM Parameter WHERE name = '{?SqlText(nome)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:21-28 [sql]
select *
                        from [CSaida] a (nolock)
                        where a.[Romaneio.ID] is null
                            and a.[Emitente.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Consumivel.cs:30-35 [sql]
select *
                        from [CEntrada] a (nolock)
                        where a.[Romaneio.ID] is null
                            and a.[Emitente.Codigo] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Consumivel.cs:40-46 [sql]
select *
                        from [CItemSaida] a (nolock)
                        where a.[Saida.Emitente.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Consumivel.cs:48-52 [sql]
select *
                        from [CItemEntrada] a (nolock)
                        where a.[Entrada.Emitente.Empresa.Codigo] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Consumivel.cs:284-289 [sql]
select *    
                        from [CPosicaoSaida] a (nolock) 
                        where [Item.ID] = '{?resultadoItem.Codigo?}' 
                        order by convert(int, [SKU.Posicao.Codigo])

#### 005_jalrirennativedata/src/Consumivel.cs:341-346 [sql]
select *    
                        from [CPosicaoEntrada] a (nolock) 
                        where [Item.ID] = '{?resultadoItem.Codigo?}' 
                        order by convert(int, [SKU.Posicao.Codigo])

#### 005_jalrirennativedata/src/Consumivel.cs:371-371 [sql]
select * from ({?query?}) as sw where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/Consumivel.cs:430-447 [sql]
SELECT 
                        A.ID,
	                    chave_nfe = a.InvoiceKey  , 
	                    CHAVE_ACESSO = a.InvoiceKey
                    FROM SaleInvoiceReference A 
                    join saleinvoice b on a.SaleInvoiceID = b.id
                    WHERE (a.SaleInvoiceID = '{?EscaparSql(consumivelID)?}'  or b.InvoiceID = '{?EscaparSql(consumivelID)?}')
                    union all
					
					SELECT 
                        A.ID,
	                    chave_nfe = a.InvoiceKey  , 
	                    CHAVE_ACESSO = a.InvoiceKey
                    FROM PurchaseInvoiceReference A
                    join Purchaseinvoice b on a.PurchaseInvoiceID = b.id
                    WHERE   (a.PurchaseInvoiceID = '{?EscaparSql(consumivelID)?}'  or b.InvoiceID = '{?EscaparSql(consumivelID)?}')

#### 005_jalrirennativedata/src/Consumivel.cs:501-542 [sql]
declare 
	                @emissaoDocumento datetime,
	                @naturezaOperacaoID uniqueidentifier,
	                @grupoFiscalOperacaoID uniqueidentifier,
	                @grupoFiscalProdutoID uniqueidentifier,
	                @empresaOrigemID uniqueidentifier,
	                @empresaDestinoID uniqueidentifier,
	                @consumidorDestinoID uniqueidentifier,
	                @origemTributoID uniqueidentifier,
	                @codigoFiscalOperacao varchar(8),
	                @codigoLoja varchar(36),
	                @produtoID uniqueidentifier,
	                @tipoItem int

                set @emissaoDocumento = '{?EscaparSql(data)?}'
                set @naturezaOperacaoID = (select id from CNaturezaOperacao (nolock) where Codigo = '{?EscaparSql(natureza_operacao)?}')                
                set @grupoFiscalOperacaoID = (select id from CGrupoFiscalOperacao (nolock) where Codigo = '{?EscaparSql(tipo_operacao)?}')
                set @grupoFiscalProdutoID = (select id from CGrupoFiscalProduto (nolock) where Codigo = '{?EscaparSql(operacao_fiscal)?}')
                set @empresaOrigemID = (select [Empresa.ID] from CFilial (nolock) where [Empresa.Nome] = '{?EscaparSql(filial_nome)?}')
                set @empresaDestinoID = (select [Empresa.ID] from CFilial (nolock) where [Empresa.Nome] = '{?EscaparSql(nome_cliente)?}')
                set @consumidorDestinoID = (select [Contato.ID] from CConsumidor (nolock) where [Contato.Codigo]='{?EscaparSql(codigo_cliente)?}')
	            set @origemTributoID = (select ID from COrigemTributo (nolock) where codigo = '{?EscaparSql(tributo_origem)?}')
	            set @codigoFiscalOperacao = (select id from CCodigoFiscalOperacao (nolock) where Codigo = '{?EscaparSql(indicador_cfop)?}')
	            set @codigoLoja = '{?EscaparSql(codigo_filial)?}'
	            set @produtoID = (select ID from CProduto (nolock) where Codigo = '{?EscaparSql(produto)?}')
	            set @tipoItem = 0 /* produto */

                select [dbo].[GetComposicaoImposto] (
	                @emissaoDocumento,
	                @naturezaOperacaoID,
	                @grupoFiscalOperacaoID,
	                @grupoFiscalProdutoID,
	                @empresaOrigemID,
	                @empresaDestinoID,
	                @consumidorDestinoID,
	                @origemTributoID,
	                @codigoFiscalOperacao,
	                @codigoLoja,
	                @produtoID,
	                @tipoItem)

#### 005_jalrirennativedata/src/Consumivel.cs:561-561 [sql]
select a.[Empresa.ID] from [CFilial] a (nolock) where CodigoLoja = '{?EscaparSql(item.Filial.Codigo)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:567-567 [sql]
select a.[ID] from [CEmpresa] a (nolock) where a.[Codigo] = '{?EscaparSql(item.FornecedorDestinatario.Codigo)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:572-572 [sql]
select a.[ID] from [CContato] a (nolock) where a.[Codigo] = '{?EscaparSql(item.ClienteDestinatario.Codigo)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:577-577 [sql]
select a.[Empresa.ID] from [CFilial] a (nolock) where CodigoLoja = '{?EscaparSql(item.FilialDestinatario?.Codigo)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:582-582 [sql]
select a.[ID] from [CEmpresa] a (nolock) where a.[Codigo] = '{?EscaparSql(item.Transportadora.Codigo)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:586-586 [sql]
select a.ID from [CNaturezaOperacao] a (nolock) where a.[Codigo] = '{?EscaparSql(item.NotaFiscal.NaturezaOperacao.CFOP)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:589-589 [sql]
select a.[GrupoFiscalOperacao.ID] from [CNaturezaOperacao] a (nolock) where a.[Codigo] = '{?EscaparSql(item.NotaFiscal.NaturezaOperacao.CFOP)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:592-592 [sql]
select a.[GrupoFiscalOperacao.TipoMovimentacao] from [CNaturezaOperacao] a (nolock) where a.[Codigo] = '{?EscaparSql(item.NotaFiscal.NaturezaOperacao.CFOP)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:718-731 [sql]
begin try
                        begin transaction
                        {?query.UpdateString()?}
                        {?saleInvoice.UpdateString()?}
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch

#### 005_jalrirennativedata/src/Consumivel.cs:735-748 [sql]
begin try
                        begin transaction
                        {?query.InsertString()?}
                        {?saleInvoice.InsertString()?}
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch

#### 005_jalrirennativedata/src/Consumivel.cs:971-983 [sql]
begin try
                        begin transaction
                        {?queryItem?}
                        {?querySKU?}
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch

#### 005_jalrirennativedata/src/Consumivel.cs:1074-1080 [sql]
select 
	                a1.code as COD_CLIFOR, 
	                a1.name as NOME_CLIFOR, 
	                a.FederalIdentity as CGC_CPF 
                from BusinessPartner a 
                join object a1 on a1.ID = a.id
                where a1.name like '%{?EscaparSql(chave)?}%'

#### 005_jalrirennativedata/src/Consumivel.cs:1151-1151 [sql]
select [Empresa.ID] from CTransportadora where [Empresa.Codigo] = '{?EscaparSql(consumivel.Transportadora.Codigo)?}'

#### 005_jalrirennativedata/src/Consumivel.cs:1154-1154 [sql]
select [Codigo] from CSerieNF where [Codigo] = '{?EscaparSql(consumivel.NotaFiscal.Serie.Codigo)?}'

#### 005_jalrirennativedata/src/ControleLembrarSenha.cs:63-67 [sql]
select *
                    from [CControleLembrancaSenha] a (nolock)
                    where a.[ID] = '{0}' 
                        and a.[Status] = 0 /* Pendente: 0, Efetivado: 1 */

#### 005_jalrirennativedata/src/DataApp/Data/Connection.cs:24-30 [sql]
select *
                    from (
                        select row_number() over (order by {?sortexpression?}) as [row_number], *
                        from ({?commandtext?}) as innercur
                        ) as cur
                    where [row_number] between {?skip?} + 1 and {?skip?} + {?take?}
                        order by [row_number]

#### 005_jalrirennativedata/src/DataApp/Filial.cs:18-18 [sql]
select [migrate.chavecliente], * from businessunit where storecode = '{?codFilial?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/DataApp/Pedido.cs:23-27 [sql]
select a.id ,
                                a.dateofissue emissao,
                                a.total ValorTotal,
                                a.TotalQtty as QuantidadeVenda
                                from RetailOrder a

#### 005_jalrirennativedata/src/DataApp/Pedido.cs:35-60 [sql]
select
		                        [ID] = a.ID,
		                        [PedidoVarejo.ID] = a.[RetailOrderID],
		                        [PedidoVarejo.Codigo] = go_.Code,
 
		                        [Sequencia] = a.Sequence,
		                        [SKU.ID] = a.SKUID,
		                        [SKU.Produto.ID] = c.ID,
		                        [SKU.Produto.Codigo] = co.Code,
		                        [SKU.Produto.Nome] = co.Name,
		                        [SKU.Produto.Imagem.ID] = h.ID,
		                        [SKU.Produto.Imagem.Url] = h.Url, 
		                        [PrecoUnitario] = a.UnitPrice, 
		                        [PrecoLiquido] = a.NetPrice, 
		                        [Quantidade] = a.Qtty,
	                            [ValorTotal] = a.Amount,
		                        [CodigoBarra] = a.BarCode
		                        from RetailOrderItem a (nolock)
			                        join [RetailOrder] g (nolock) on a.[RetailOrderID] = g.[ID]
			                        join [Object] go_ (nolock) on g.[ID] = go_.[ID] 
			                        join [SKU] b (nolock) on a.[SKUID] = b.[ID]
			                        join product c (nolock) on c.id = b.productid
			                        join [Object] co (nolock) on co.[ID] = c.[ID]
			 
			                        left join [File] h (nolock) on co.[PictureID] = h.[ID]

#### 005_jalrirennativedata/src/DataApp/Pedido.cs:142-147 [sql]
select max(PeriodoFechamento) from [CLancamentoCaixa] (nolock)
where [Filial.CodigoLoja] = '{?codLoja?}'
    and [Terminal.Codigo] = '{?Terminal?}'
    and [Emissao] = '{?DateTime.Today.ToSqlString()?}'

#### 005_jalrirennativedata/src/DataApp/Produto.cs:19-40 [sql]
select top 1 *
                    from (
                        select
                            a.codigo as CodigoBarra,
                            c.Code as Produto,
                            b.Id
                        from ccodigobarra a
                        join Product b on a.[sku.produto.id] = b.id
                        join object c on c.id = b.id
                        where a.codigo = '{?codigo?}'

                        union all

                        select
                            a.codigo,
                            c.Code,
                            b.Id
                        from ccodigobarra a
                        join Product b on a.[sku.produto.id] = b.id
                        join object c on c.id = b.id
                        where c.code = '{?codigo?}'
                    ) x

#### 005_jalrirennativedata/src/Entrada.cs:27-76 [sql]
select 
                        ROMANEIO_PRODUTO =          a.[Codigo], 
                        CODIGO_FILIAL =             case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Codigo] end,
                        FILIAL =                    case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Nome] end,  
                        CODIGO_FILIAL_origem =      case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Codigo] end,
                        FILIAL_origem =             case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Nome] end,    
                        INDICA_DEVOLUCAO =          a.[IndicaDevolucao],
                        CODIGO_FILIAL_DESTINO =     a.[Destinatario.Empresa.Codigo],
                        FILIAL_DESTINO =            a.[Destinatario.Empresa.Nome], 
                        TIPO_ENTRADA_SAIDA =        a.[TipoEntradaSaida.Codigo], 
                        NUMERO_NF_TRANSFERENCIA =   coalesce(a.[NotaFiscal.Codigo], a.[SugestaoNotaFiscal.Codigo]), 
                        CODIGO_TAB_PRECO =          a.[tabelapreco.codigo], 
                        ROMANEIO_NF_SAIDA =         a.[SaidaReferenciada.Codigo], 
                        FORNECEDOR =                case when a.[IndicaTransferencia] = 1 then null else a.[Emitente.Nome] end, 
                        RESPONSAVEL =               a.[Responsavel], 
                        EMISSAO =                   a.[emissao], 
                        DATA_SAIDA =                a.[modificadoem], 
                        DESC_TIPO_ENTRADA_SAIDA =   a.[TipoEntradaSaida.Nome], 
                        --OBS =                     a.[descricao], 
                        ENTRADA_CONFERIDA =         CASE WHEN a.[Status] = '3' THEN 1 ELSE 0 END, 
                        ENTRADA_SEM_PRODUTOS =      0, 
                        QTDE_TOTAL =                a.[Quantidade], 
                        VALOR_TOTAL =               a.[valortotal], 
                        FATOR_PRECO =               0, 
                        STATUS_TRANSITO =           null, 
                        QTDE_NAO_CONFERIDA =        0, 
                        VALOR_NAO_CONFERIDO =       0, 
                        ENTRADA_POR =               case when a.[IndicaTransferencia] = 0 then 2 else 1 end , 
                        CGC_FORNECEDOR =            '', 
                        PEDIDO_STATUS_LOJA =        0, 
                        DATA_BAIXA_PEDIDO =         a.[modificadoem], 
                        Entrada_ENCERRADA =         CASE WHEN a.[Status] = '2' THEN 1 ELSE 0 END, 
                        Entrada_CANCELADA =         CASE WHEN a.[Status] = '1' THEN 1 ELSE 0 END,
                        DATA_PARA_TRANSFERENCIA =   a.[modificadoem],
                        SUGESTAO_TRANSFERENCIA =    a.[modificadoem],
                        SERIE_NF_Entrada =          coalesce(a.[NotaFiscal.Serie.Codigo], a.[SugestaoNotaFiscal.CodigoSerie]), 
                        TABELA =                    a.[tabelapreco.codigo], 
                        DESC_SERIE_NF =             '', 
                        ESPECIE_SERIE =             '', 
                        --DESC_ESPECIE_SERIE =      a.[NotaFiscal.Serie.Especie.Nome], 
                        NUMERO_MODELO_FISCAL =      coalesce(a.[NotaFiscal.Serie.Especie.NumeroModeloFiscal], a.[SugestaoNotaFiscal.NumeroModeloFiscal]),
                        CHAVE_NFE =                 coalesce(a.[NotaFiscal.Sefaz.Chave], a.[SugestaoNotaFiscal.ChaveAcesso]),
                        COD_CLIFOR =                case when a.[IndicaTransferencia] = 1 then null else a.[Emitente.Codigo] end, 
                        Notas =                     a.[Notas],
                        RAZAO_SOCIAL =              '', 
                        STATUS
                        from [CEntrada] a (nolock)
		                    where [Destinatario.Empresa.Codigo] = '{?_manager.Config.CodLoja?}' and  (case when [Romaneio.ID] is  null and [NotaFiscal.Sefaz.Status] = 5 then 0 else 1 end) = 1

#### 005_jalrirennativedata/src/Entrada.cs:86-116 [sql]
select  
                        [ROMANEIO_PRODUTO]		= a.[Entrada.Codigo], 
                        [FILIAL]				= a.[Entrada.Destinatario.Empresa.Nome], 
                        [CODIGO_FILIAL]			= a.[Entrada.Destinatario.CodigoLoja],
                        [STATUS]				= a.[Entrada.Status],
                        [PRODUTO]				= a.[Produto.Codigo], 
                        [DESC_PRODUTO]			= a.[Produto.Nome], 
	                    [VARIACAO_PRECO]		= b.[VariacaoPreco],
	                    [MAPA_PRECO_POSICAO]	= b.[MapaPrecoPosicao],
                        [COR_PRODUTO]			= a.[Variante.Codigo], 
                        [COR]			        = a.[Variante.Nome], 
                        [QTDE_ENTRADA]			= a.[Quantidade], 
                        [PRECO1]				= a.[PrecoLiquido1], 
                        [PRECO2]				= a.[PrecoLiquido2], 
                        [PRECO3]				= a.[PrecoLiquido3], 
                        [PRECO4]				= a.[PrecoLiquido4], 
                        [VALOR]					= a.[ValorTotal],
                        [COD_FORNECEDOR]		= a.[Entrada.Emitente.Empresa.Codigo],
                        [FORNECEDOR]			= a.[Entrada.Emitente.Empresa.Nome],
                        [PEDIDO_COMPRA]			= a.[ItemPedidoCompra.PedidoCompra.Codigo], 
                        [TOTAL]					= a.[ValorTotal],
                        [COR_SORTIDA_TROCADA]	= '', 
                        [PEDIDO]				= '', 
	                    [LJ_PEDIDO_COMPRA]		= '', 
                        [LJ_ITEM_PEDIDO]		= '', 
                        [ENTREGA_PEDIDO]		= ''
	                    from [CItemEntrada] a (nolock)
	                    join CProduto b (nolock) on a.[Produto.ID] = b.ID
	                where a.[Entrada.Destinatario.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Entrada.cs:329-340 [sql]
select 
	                    [Codigo] = a.[SKU.Posicao.Codigo],
	                    [Nome] = a.[SKU.Posicao.Nome],
	                    [Quantidade] = coalesce(a.Quantidade, 0)
	                    from [CPosicaoEntrada] a (nolock)
		                    join [CFilial] b (nolock) on a.[Item.Entrada.Destinatario.Empresa.ID] = b.[Empresa.ID]
	                    where b.CodigoLoja = '{?_manager.Config.CodLoja?}'
		                    and a.[Item.Entrada.Codigo] = '{?Escape(codigo)?}'
		                    and a.[SKU.Produto.Codigo] = '{?Escape(produto)?}'
		                    and a.[SKU.Variante.Codigo] = '{?Escape(cor_produto)?}'

#### 005_jalrirennativedata/src/Entrada.cs:397-397 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Entrada.cs:421-421 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Entrada.cs:445-445 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Entrada.cs:470-470 [sql]
select * from ({?Query?}) as sw where ROMANEIO_PRODUTO = '{?Escape(codigo)?}'

#### 005_jalrirennativedata/src/Entrada.cs:478-478 [sql]
select * from ({?Query?}) as sub order by EMISSAO desc

#### 005_jalrirennativedata/src/Entrada.cs:504-504 [sql]
select * from ({?Query?}) as sub where ENTRADA_ENCERRADA = 0 and ENTRADA_CANCELADA = 0 order by EMISSAO desc

#### 005_jalrirennativedata/src/Entrada.cs:513-513 [sql]
select count(0) from ({?GetQuery(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emiss?}) as sc

#### 005_jalrirennativedata/src/Entrada.cs:552-552 [sql]
select count(0) from ({?GetQueryItem(chaves, codigoTerceiro, codigoEntrada, status)?}) as sc

#### 005_jalrirennativedata/src/Entrada.cs:568-578 [sql]
select distinct 
                    [SERIE_NF]      = Codigo, 
                    [DESCRICAO]     = Nome
                    from (
                        select Codigo, Nome 
                            from [CSerieNF] (nolock)
                        union all select distinct [SugestaoNotaFiscal.CodigoSerie], null
                            from [CEntrada] a (nolock)
                    ) a

#### 005_jalrirennativedata/src/Entrada.cs:589-594 [sql]
select top 1 *
                    from [CTipoEntradaSaida] a (nolock)
                    where a.[Indicador] = '{0}'
                        and a.[Nome] like '%{1}%'

#### 005_jalrirennativedata/src/Entrada.cs:599-603 [sql]
select top 1 *
                        from [CTipoEntradaSaida] a (nolock)
                        where a.[Indicador] = '{0}'

#### 005_jalrirennativedata/src/Entrada.cs:864-864 [sql]
SELECT A.StockIOID FROM PurchaseInvoice A INNER JOIN [Object] A1 on A1.ID = A.ID WHERE A1.Code = '{?Escape(codigo)?}'

#### 005_jalrirennativedata/src/EspecieSerie.cs:53-53 [sql]
select a1.Code, a1.Name, a.ModelNumber from KindSerie a join Object a1 on a1.id = a.id

#### 005_jalrirennativedata/src/EspecieSerie.cs:58-58 [sql]
select * from ({0}) as sw where code = '{1}'

#### 005_jalrirennativedata/src/EspecieSerie.cs:68-68 [sql]
select * from ({0}) as sub order by name

#### 005_jalrirennativedata/src/Estoque.cs:50-69 [sql]
select sum(Quantidade) as Quantidade , [SKU.Posicao.Codigo],[SKU.Posicao.Nome] from(
                    select [SKU.Posicao.Codigo],[SKU.Posicao.Nome], a.Quantidade
                        from [CPosicaoEstoque] a
                        where a.[Estoque.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                            and a.[SKU.Produto.Codigo] = '{?EscapeSql(produto)?}'
                            and a.[SKU.Variante.Codigo] = '{?EscapeSql(cor_produto)?}'
                            	union all
                            select [SKU.Posicao.Codigo],[SKU.Posicao.Nome], -a1.Quantidade
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null /* sem movimentação física de estoque */
		                            and a1.[PedidoVarejo.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
		                            and a1.[SKU.Produto.Codigo] = '{?EscapeSql(produto)?}'
		                            and a1.[SKU.Variante.Codigo] = '{?EscapeSql(cor_produto)?}'
		                            and a1.[IndicaCancelado] = 0
                                    and cast(criadoem as date) = cast(getdate() as date)
		                            and (b1.Status = 1 or b1.Status = 0 or b1.Status = 4 ) /* Concluído */
									) as x group by [SKU.Posicao.Codigo],[SKU.Posicao.Nome]

#### 005_jalrirennativedata/src/Estoque.cs:91-127 [sql]
select [Variante.Codigo],
					[Variante.Nome],
					[Produto.Codigo],
                    sum([Quantidade]) as Quantidade,
                 
                    max( [UltimaEntrada.Emissao]) as [UltimaEntrada.Emissao] ,
                    max([UltimaSaida.Emissao]) as [UltimaSaida.Emissao],
					[Filial.CodigoLoja]
					     from (
				select  [Variante.Codigo],
				 [Variante.Nome],
                    [Quantidade],
                    [Produto.Codigo],
                    [UltimaEntrada.Emissao],
                    [UltimaSaida.Emissao],
					a.[Filial.CodigoLoja] 
	                from [CEstoque] a (nolock)
				    union all
					select 
					 [Variante.Codigo] = [SKU.variante.Codigo],
					  [Variante.Nome] = [SKU.variante.Nome],
					 Quantidade = -a1.Quantidade,
					  [Produto.Codigo] = [sku.Produto.Codigo],
                    [UltimaEntrada.Emissao] = null,
                    [UltimaSaida.Emissao] = null,
					b1.[Filial.CodigoLoja]
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null
                                and cast(criadoem as date) = cast(getdate() as date)
                                and (b1.Status = 1 or b1.Status = 0 or b1.Status = 4)
					
					) x 
				    where [Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                    group by  [Variante.Codigo],[Variante.Nome],
                    [Produto.Codigo],		[Filial.CodigoLoja]

#### 005_jalrirennativedata/src/Estoque.cs:149-149 [sql]
select * from ({?query?}) subwhere where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/Estoque.cs:200-227 [sql]
select 
                        a.[SKU.Posicao.Nome],
                        a.[SKU.Posicao.Codigo],
                        [Quantidade] = a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
			                    and a.[Estoque.Produto.Codigo] = '{?EscapeSql(produto)?}'
			                    and a.[Estoque.Variante.Codigo] = '{?EscapeSql(cor_produto)?}'

#### 005_jalrirennativedata/src/Estoque.cs:247-273 [sql]
select 
                        a.[Estoque.Produto.Codigo], 
                        a.[Estoque.Variante.Codigo], 
                        [Quantidade] = a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
			                    and a.[Estoque.Produto.Codigo] = '{?EscapeSql(produto)?}'

#### 005_jalrirennativedata/src/Estoque.cs:280-307 [sql]
select 
                        a.[Estoque.Produto.Codigo], 
                        a.[Estoque.Variante.Codigo], 
                        [Quantidade] = a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
			                    and a.[Estoque.Produto.Codigo] = '{?EscapeSql(produto)?}'
			                    and a.[Estoque.Variante.Codigo] = '{?EscapeSql(cor)?}'

#### 005_jalrirennativedata/src/Estoque.cs:314-340 [sql]
select 
                        a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '{0}'
			                    and a.[Estoque.Produto.Codigo] = '{1}'
			                    and a.[Estoque.Variante.Codigo] = '{2}'
			                    and a.[SKU.Posicao.Codigo] = '{3}'

#### 005_jalrirennativedata/src/Estoque.cs:392-392 [sql]
select * from ({?query?}) subwhere where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/Estoque.cs:399-402 [sql]
select *
	                from [CEstoque] a (nolock)
				    where a.[Filial.CodigoLoja] = '{?EscapeSql(filial)?}'

#### 005_jalrirennativedata/src/FilaImpressaoEtiquetaProduto.cs:95-98 [sql]
select  *
                        from PrintTag  (nolock)
                        where Terminal in ({?ListaSql(terminal)?}) and StatusImpressao = 0

#### 005_jalrirennativedata/src/FilaImpressaoTroca.cs:27-30 [sql]
select a.*
                        from [CFilaImpressaoTroca] a (nolock)
                        where a.ImpressoEm is null

#### 005_jalrirennativedata/src/FilaImpressaoTroca.cs:78-78 [sql]
select * from ({?sql?}) sw where {?filtro.Substring(5)?}

#### 005_jalrirennativedata/src/FilaImpressaoTroca.cs:102-102 [sql]
select * from ({?Query?}) sw where [IndicaSomentePreVenda] = 1 and [PedidoVarejo.Terminal.Codigo] in ({?listaTerminais?})

#### 005_jalrirennativedata/src/FilaImpressaoTroca.cs:111-111 [sql]
select * from ({?Query?}) sw where [IndicaSomentePreVenda] = 0 and [PedidoVarejo.Terminal.Codigo] in ({?listaTerminais?})

#### 005_jalrirennativedata/src/FilaNotasCancelamento.cs:39-42 [sql]
select a.*
                    from CFilaNotaFiscalCancelamento a (nolock)

#### 005_jalrirennativedata/src/FilaNotasCancelamento.cs:69-69 [sql]
select * from ({?this.GetQuery()?}) as sub where ProcessadaEm is null and [NotaFiscal.Emitente.Filial.CodigoLoja] = '{?EscapeSql(this._manager.Config.CodLoja)?}'

#### 005_jalrirennativedata/src/FilaNotasCancelamento.cs:77-77 [sql]
select * from ({?this.GetQuery()?}) as sub where ProcessadaEm is null and [NotaFiscal.Emitente.Filial.CodigoLoja] = '{?EscapeSql(this._manager.Config.CodLoja)?}' and [NotaFiscal.VendaVarejo.Terminal.Codigo] = '{?EscapeSql(terminal)?}'

#### 005_jalrirennativedata/src/FilaNotasCancelamento.cs:85-85 [sql]
select * from ({?this.GetQuery()?}) as sub where [NotaFiscal.Sefaz.Chave] = '{?EscapeSql(chave)?}' or ([NotaFiscal.Codigo] = '{?EscapeSql(NFNumero)?}' and [NotaFiscal.Serie.Codigo] = '{?EscapeSql(SerieNF)?}')

#### 005_jalrirennativedata/src/FilaNotificacaoNotaFiscal.cs:24-33 [sql]
select top 1 
                    a.*
				    from [CNotificacaoNotaFiscal] a (nolock)
				    where a.[VisualizadaEm] is null 
                        and a.[Terminal.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                        and a.[Terminal.Codigo] = '{?_manager.Config.Terminal?}'
                        and a.[NotaFiscal.NumeroModeloFiscal] = '59'
				    order by a.[CriadaEm] desc

#### 005_jalrirennativedata/src/FilaNotificacaoNotaFiscal.cs:179-186 [sql]
select a.*
				    from [CNotificacaoNotaFiscal] a (nolock)
				    where a.[VisualizadaEm] is null 
                        and a.[Terminal.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                        and a.[Terminal.Codigo] = '{?_manager.Config.Terminal?}'
				    order by a.[CriadaEm] desc

#### 005_jalrirennativedata/src/FilaSlipPreVenda.cs:14-24 [sql]
select distinct  
		                                lpp.PEDIDO,
		                                lpp.DATA_INCLUSAO, 
		                                cv.CLIENTE_VAREJO, 
		                                cv.CPF_CGC as CPF_CLIENTE, 
		                                f.CGC_CPF, f.FILIAL 
	                                from LOJA_PEDIDO_PRODUTO lpp
		                                inner join LOJA_PEDIDO lp on lp.PEDIDO = lpp.PEDIDO
		                                left join CLIENTES_VAREJO cv on cv.CODIGO_CLIENTE = lp.CODIGO_CLIENTE
		                                inner join FILIAIS f on f.COD_FILIAL = lp.CODIGO_FILIAL_ORIGEM
	                                where  lpp.impresso = 0 and lp.SUSPENSO = '1' and lpp.codigo_filial_origem = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/FilaSlipPreVenda.cs:30-37 [sql]
select * from LOJA_PEDIDO_PRODUTO lpp
                                            JOIN FILIAIS f
                                                on lpp.CODIGO_FILIAL_ORIGEM = f.COD_FILIAL
                                            inner join PRODUTOS p
                                                on p.PRODUTO = lpp.PRODUTO
                                            inner join PRODUTO_CORES pc 
												on pc.COR = lpp.COR_PRODUTO and pc.PRODUTO = lpp.PRODUTO
                                        where lpp.Impresso = 0 and lpp.pedido = '{?pedido?.Replace("`", "``")?}' and lpp.CODIGO_FILIAL_ORIGEM = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/FilaTicketsTroca.cs:29-29 [sql]
select * from RetailTicketItem where IsChanged = 1

#### 005_jalrirennativedata/src/FilaTicketsTroca.cs:34-50 [sql]
select distinct  
                                        b1.code as pedido,
                                        b.startedon as data_inclusao, 
                                        c1.name as cliente_varejo, 
                                        c2.federalidentity as cpf_cliente, 
                                        d2.federalidentity as cgc_cpf, 
                                        d1.name as filial 
                                    from retailorderitem a
                                    join retailorder b on b.id = a.retailorderid
                                    join object b1 on b1.id = b.id
                                    join customer c on c.id = b.customerid
                                    join object c1 on c1.id = c.id
                                    join contact c2 on c2.id = c.id
                                    join businessunit d on d.id = b.businessunitid
                                    join object d1 on d1.id = d.id
                                    join businesspartner d2 on d2.id = d.id
                                    where a.qtty < 0 and d1.code = '{0}'

#### 005_jalrirennativedata/src/FilaTicketsTroca.cs:55-76 [sql]
select 
                                            b.startedon as data_inclusao, 
                                            b1.code as pedido,
                                            d1.name as filial,
	                                        g1.code as produto, 
	                                        g1.name as desc_produto, 
	                                        f.code as cor_produto, 
	                                        f.name as desc_cor_produto, 
	                                        a.qtty as qtde, 
	                                        h.code as tamanho, 
	                                        a.unitprice as preco_liquido
                                        from retailorderitem a
                                        join retailorder b on b.id = a.retailorderid
                                        join object b1 on b1.id = b.id
                                        join businessunit d on d.id = b.businessunitid
                                        join object d1 on d1.id = d.id
                                        join sku e on e.id = a.skuid
                                        join productvariant f on f.id = e.productvariantid
                                        join product g on g.id = f.productid
                                        join object g1 on g1.id = g.id
                                        join gridofproductitem h on h.id = e.gridofproductitemid
                                        where a.qtty < 0 and b1.code = '{0}' and d1.code = '{1}'

#### 005_jalrirennativedata/src/FilaTicketsTroca.cs:81-99 [sql]
select distinct  
                                        b1.code as ticket,
                                        b.startedon as data_venda, 
                                        c1.name as cliente_varejo, 
                                        c2.federalidentity as cpf_cliente, 
                                        d2.federalidentity as cgc_cpf, 
                                        d1.name as filial,
                                        '' as Impressora,
                                        '' as Codigo_Impressora
                                    from retailticketitem a
                                    join retailticket b on b.id = a.retailticketid
                                    join object b1 on b1.id = b.id
                                    join customer c on c.id = b.customerid
                                    join object c1 on c1.id = c.id
                                    join contact c2 on c2.id = c.id
                                    join businessunit d on d.id = b.businessunitid
                                    join object d1 on d1.id = d.id
                                    join businesspartner d2 on d2.id = d.id
                                    where a.IsChanged = 1 and a.qtty < 0 and d1.code = '{0}'

#### 005_jalrirennativedata/src/FilaTicketsTroca.cs:105-128 [sql]
select 
							b.startedon as data_venda, 
							b1.code as ticket,
							d1.name as filial,
							g1.code as produto, 
							g1.name as desc_produto, 
							f.code as cor_produto, 
							f.name as desc_cor_produto, 
							a.qtty as qtde, 
							h.code as tamanho, 
							a.unitprice as preco_liquido,
							d1.Code as codigo_filial
						from retailticketitem a
						join retailticket b on b.id = a.retailticketid
						join object b1 on b1.id = b.id
						join businessunit d on d.id = b.businessunitid
						join object d1 on d1.id = d.id
						join sku e on e.id = a.skuid
						join productvariant f on f.id = e.productvariantid
						join product g on g.id = f.productid
						join object g1 on g1.id = g.id
						join gridofproductitem h on h.id = e.gridofproductitemid
						where a.qtty < 0 and b1.Code = '{0}' and d1.code = '{1}'

#### 005_jalrirennativedata/src/FilaTicketsTroca.cs:305-329 [sql]
select 
													b.startedon as data_venda, 
													b1.code as ticket,
													d1.name as filial,
													d1.Code AS codigo_filial,
													g1.code as produto, 
													g1.name as desc_produto, 
													f.code as cor_produto, 
													f.name as desc_cor_produto, 
													a.qtty, 
													h.code as tamanho, 
													a.unitprice as preco_liquido,
													'' as impressora,
													'' as codigo_impressora
												from retailticketitem a
												join retailticket b on b.id = a.retailticketid
												join object b1 on b1.id = b.id
												join businessunit d on d.id = b.businessunitid
												join object d1 on d1.id = d.id
												join sku e on e.id = a.skuid
												join productvariant f on f.id = e.productvariantid
												join product g on g.id = f.productid
												join object g1 on g1.id = g.id
												join gridofproductitem h on h.id = e.gridofproductitemid
												where IsChanged = 1 and a.qtty < 0 and b1.code = '{0}' and d1.code = '{1}'

#### 005_jalrirennativedata/src/FilaValeProduto.cs:27-60 [sql]
select
	                    c1.Code AS TERMINAL,
	                    i.Code AS NUMERO_TITULO,
	                    i.id as CHAVE_RETAGUARDA,
	                    'Vale Produto' as DESCR_PRODUTO,
	                    b1.code as PEDIDO, 
	                    a.UnitPrice as PRECO_LIQUIDO,
	                    b1.CreatedOn as DATA,
	                    d1.name as FILIAL, 
	                    f1.Name as MATRIZ,
	                    d1.Code AS CODIGO_FILIAL_ORIGEM, 
	                    0 as VALEIMPRESSO,
	                    e.FederalIdentity as CGC_CPF, 
	                    g1.Code as CODIGO_CLIENTE, 
	                    g1.Name AS APELIDO,
	                    '' as IMPRESSORA,
	                    '' as CODIGO_IMPRESSORA
                    from RetailOrderItem a
                    join RetailOrder b on b.id = a.RetailOrderID
                    join Object b1 on b1.ID = b.id
                    join CashRegister c on c.ID = b.CashRegisterID
                    join Object c1 on c1.ID = c.id
                    join BusinessUnit d on d.ID = b.BusinessUnitID
                    join Object d1 on d1.ID = d.id
                    join BusinessPartner e on e.ID = d.ID
                    left join BusinessPartner f on f.ID = e.BackofficeID
                    left join Object f1 on f1.ID = f.id
                    join Customer g on g.ID = b.CustomerID
                    join Object g1 on g1.ID = g.id
                    join ProductVoucherOrder h on h.RetailOrderID = a.RetailOrderID
                    join ProductVoucher i on i.ID = h.ProductVoucherID 
                    where i.ID is not null

#### 005_jalrirennativedata/src/Filial.cs:80-104 [sql]
select * from (
					select 
                            [Empresa.ID] as ID,
							[Empresa.Codigo] as codigo_filial,
							[Empresa.Nome] as filial,
							[Empresa.RazaoSocial] as razao_social,
							[Empresa.CNPJ] as cgc_cpf,
		                    [Empresa.Matriz.Nome] as matriz,
							[Empresa.InscricaoEstadual] as rg_ie,
							[Empresa.Telefones.Telefone.DDD] as ddd1, 
							[Empresa.Telefones.Telefone.Numero] as telefone1,
							[Empresa.EnderecoEntrega.Linha1] as endereco,
							[Empresa.EnderecoEntrega.Linha2] as numero,
							[Empresa.EnderecoEntrega.Linha3] as complemento,
							[Empresa.EnderecoCobranca.Bairro] as bairro,
							[Empresa.EnderecoCobranca.Cidade.Nome] as cidade,
							isnull([Empresa.EnderecoEntrega.Cidade.CodigoIBGE], '') as cod_municipio_ibge,
							isnull([Empresa.EnderecoEntrega.Estado.Sigla], '') as uf,
							isnull([Empresa.EnderecoEntrega.Estado.CodigoIBGE], '') as cod_uf_ibge,
							[Empresa.EnderecoEntrega.CEP] as cep
						from  CFilial
                             where indicaloja = 1
					) as filiais

#### 005_jalrirennativedata/src/Filial.cs:115-116 [sql]
select * from ({0}) as sub where codigo_filial = (
			select value from parameter where name = 'pos.filial.codigo')

#### 005_jalrirennativedata/src/Filial.cs:125-125 [sql]
select * from ({0}) as sub where codigo_filial = '{1}'

#### 005_jalrirennativedata/src/Filial.cs:134-134 [sql]
select * from ({0}) as sub

#### 005_jalrirennativedata/src/Filial.cs:143-148 [sql]
select a1.code, a1.name 
									from Seller a
									join object a1 on a1.id = a.id
									join BusinessUnit b on b.id = a.BusinessUnitID
									join object b1 on b1.id = b.id
									where a.ManagerID is null and b1.code = '{0}'

#### 005_jalrirennativedata/src/Filial.cs:184-184 [sql]
select * from ({0} {1}) as sub

#### 005_jalrirennativedata/src/FormaPGTO.cs:29-34 [sql]
select 
                     a1.name as forma_pgto, 
                     a1.code as cod_forma_pgto, 
                     isnull(a.isPreSale, 0) as nfe 
                    from PaymentTerm a 
                    join Object a1 on a1.ID = a.ID

#### 005_jalrirennativedata/src/FormaPGTO.cs:40-41 [sql]
select * from ({0}) as sub
                where nfe = {1}

#### 005_jalrirennativedata/src/Grade.cs:28-31 [sql]
select *
					    from [CPosicao] a (nolock)

#### 005_jalrirennativedata/src/Grade.cs:43-43 [sql]
select * from ({?result?}) as a where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/Grade.cs:49-49 [sql]
select * from ({?Query?}) as sub where [Grade.Codigo] = '{?codigo?.Replace("`", "``")?}' order by convert(int, [Codigo])

#### 005_jalrirennativedata/src/Grade.cs:63-63 [sql]
select * from ({?Query?}) as sub where [Codigo] = '{?codigo?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/Grade.cs:75-75 [sql]
select count(0) from ({0}) subcount

#### 005_jalrirennativedata/src/Inventario.cs:65-90 [sql]
select 
                        a.Id,
	                    a1.code as codigo_inventario, 
	                    b1.name as filial, 
	                    b1.Code as codigofilial,
	                    a1.name as desc_inventario, 
	                    c1.name as responsavel, 
	                    a.Date as emissao, 
	                    null as arquivo_contagem, 
	                    a.TotalQtty as qtde_total, 
	                    a.AllProducts as todos_produtos, 
	                    --a.validAndFinished as valido_e_finalizado,
                        a.LocalName as Localizacao,
                        a.DepartmentName as Setor,
	                    a1.description as obs, 
	                    case when a.DateofAdjustment is not null then 1 else 0 end as estoque_ajustado, 
	                    a.DateofAdjustment as data_ajuste, 
	                    c1.name as responsavel_ajuste, 
	                    --a.dateFinalization as data_finalizacao, 
	                    a.Date as data_saldo
                    from inventory a
                    join object a1 on a1.id = a.id
                    join BusinessUnit b on b.ID = a.BusinessUnitID
                    join object b1 on b1.id = b.id
                    join object c1 on c1.id = a1.createdbyid

#### 005_jalrirennativedata/src/Inventario.cs:119-119 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Inventario.cs:126-126 [sql]
select * from ({0}) as si where codigo_inventario = '{1}'

#### 005_jalrirennativedata/src/Inventario.cs:135-135 [sql]
select * from ({0}) so order by EMISSAO desc

#### 005_jalrirennativedata/src/Inventario.cs:164-164 [sql]
select count(0) from ({0}) as sc

#### 005_jalrirennativedata/src/Inventario.cs:171-187 [sql]
select 
	                    a1.code as codigo_inventario, 
	                    b1.name as filial, 
	                    g1.code as produto,
	                    f.Code as cor_produto,
	                    d.TotalQtty as qtde
                    from inventory a
                    join object a1 on a1.id = a.id
                    join businessunit b on b.id = a.businessunitid
                    join object b1 on b1.id = b.id
                    join object c1 on c1.id = a1.createdbyid
                    join inventoryitem d on d.inventoryid = a.id
                    join sku e on e.id = d.skuid
                    join productvariant f on f.id = e.productvariantid
                    join product g on g.id = e.productid
                    join object g1 on g1.id = g.id
                    where b1.name = '{0}' and a1.code = '{1}'

#### 005_jalrirennativedata/src/Inventario.cs:227-244 [sql]
select 
	                            h.Name as nome, h.Code as posicao, d.TotalQtty as quantidade
                            from inventory a
                            join object a1 on a1.id = a.id
                            join businessunit b on b.id = a.businessunitid
                            join object b1 on b1.id = b.id
                            join object c1 on c1.id = a1.createdbyid
                            join inventoryitem d on d.inventoryid = a.id
                            join sku e on e.id = d.skuid
                            join productvariant f on f.id = e.productvariantid
                            join product g on g.id = e.productid
                            join object g1 on g1.id = g.id
                            join GridOfProductItem h on h.ID = e.GridOfProductItemID
                            where b1.code = '{?_manager.Config.CodLoja?}'	-- filial
                            and a1.Code = '{?EscapeSql(codigo)?}'		            -- codigo
                            and g1.code = '{?EscapeSql(produto)?}'		            --produto
                            and f.Code = '{?EscapeSql(cor_produto)?}'	            --cor

#### 005_jalrirennativedata/src/Inventario.cs:262-267 [sql]
select INV.*,[Posicao.Codigo],[Posicao.Nome],CP.[Grade.Nome],CP.[Grade.Codigo] from InventorySKU AS INV 
                            JOIN CSKU CS ON CS.ID  = INV.SKUID
                            JOIN CProduto CP ON CP.ID = CS.[Produto.ID]
                            JOIN CGrade CG ON CG.ID = CP.[Grade.ID]
                            where InventoryItemID = '{?id?}'

#### 005_jalrirennativedata/src/Inventario.cs:433-503 [sql]
select	TIPO = 'Saida',
		                                    IP.PRODUTO, 
		                                    P.DESC_PRODUTO, 
		                                    PC.DESC_COR_PRODUTO,
                                            sum(LSP.QTDE_SAIDA) as qnt, 
		                                    {0}, 
	                                        {1} 
			                             from INVENTARIO I
			                                    inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
			                                    inner join LOJA_SAIDAS LS on LS.FILIAL = IP.FILIAL and LS.EMISSAO >= I.EMISSAO
			                                    inner join LOJA_SAIDAS_PRODUTO LSP on LSP.ROMANEIO_PRODUTO = ls.ROMANEIO_PRODUTO and LSP.FILIAL = IP.FILIAL and LSP.COR_PRODUTO = ip.COR_PRODUTO and LSP.PRODUTO = IP.PRODUTO
			                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
			                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
			                                    inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
		                                  where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}'
                                                group by I.EMISSAO, IP.PRODUTO, PC.COR, DESC_PRODUTO, PC.DESC_COR_PRODUTO, {1} 
                                    union all
                                     select 
		                                TIPO = 'Entrada',
		                                        IP.PRODUTO, 
		                                        P.DESC_PRODUTO, 
		                                        PC.DESC_COR_PRODUTO, 
		                                        sum(LE.QTDE_TOTAL) as qnt,
                                                {4}, 
	                                            {1} 
	                                    from LOJA_ENTRADAS le
			                                    inner join INVENTARIO i on le.EMISSAO>= i.emissao
			                                    inner join INVENTARIO_PRODUTO ip on i.CODIGO_INVENTARIO = ip.CODIGO_INVENTARIO and i.FILIAL = ip.FILIAL
			                                    inner join LOJA_ENTRADAS_PRODUTO lep on le.ROMANEIO_PRODUTO = lep.ROMANEIO_PRODUTO and le.FILIAL = lep.FILIAL and lep.PRODUTO = ip.PRODUTO
			                                    inner join FILIAIS f on f.FILIAL = i.FILIAL
			                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
			                                    inner join PRODUTOS_TAMANHOS PT ON p.GRADE = PT.GRADE
			                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
			                                    where i.CODIGO_INVENTARIO = '{3}' and i.FILIAL like '%{2}%'
			                                    group by I.EMISSAO, IP.PRODUTO, PC.COR, DESC_PRODUTO, PC.DESC_COR_PRODUTO, {1}
                                    union all
                                    select	TIPO = 'Venda',
                                            IP.PRODUTO, 
                                            P.DESC_PRODUTO, 
                                            PC.DESC_COR_PRODUTO,
                                            sum(LPP.QTDE) as qnt, 
                                            {5}
                                            {1}
                                         from INVENTARIO I
			                                    inner join FILIAIS F on F.FILIAL = I.FILIAL
                                                inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
                                                inner join LOJA_PEDIDO LP on LP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LP.DATA >= I.EMISSAO
                                                inner join LOJA_PEDIDO_PRODUTO LPP on LPP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LPP.COR_PRODUTO = ip.COR_PRODUTO and LPP.PRODUTO = IP.PRODUTO
                                                inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
                                                inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
                                                inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                          where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}' and LP.DATA > I.EMISSAO and LPP.QTDE > 0
                                                group by I.EMISSAO, IP.PRODUTO, DESC_PRODUTO, PC.COR, PC.DESC_COR_PRODUTO, {1} 
                                        union all
                                        select	TIPO = 'Troca',
                                                IP.PRODUTO, 
                                                P.DESC_PRODUTO, 
                                                PC.DESC_COR_PRODUTO,
                                                sum(LPP.QTDE) as qnt, 
                                                {6}
                                                {1}
                                             from INVENTARIO I
			                                        inner join FILIAIS F on F.FILIAL = I.FILIAL
                                                    inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
                                                    inner join LOJA_PEDIDO LP on LP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LP.DATA >= I.EMISSAO
                                                    inner join LOJA_PEDIDO_PRODUTO LPP on LPP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LPP.COR_PRODUTO = ip.COR_PRODUTO and LPP.PRODUTO = IP.PRODUTO
                                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
                                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
                                                    inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                              where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}' and LP.DATA > I.EMISSAO and LPP.QTDE < 0
                                                    group by I.EMISSAO, IP.PRODUTO, DESC_PRODUTO, PC.COR, PC.DESC_COR_PRODUTO, {1}

#### 005_jalrirennativedata/src/Inventario.cs:559-559 [sql]
(select sum(QTDE) from LOJA_PEDIDO_PRODUTO subLPP WHERE subLPP.DATA_INCLUSAO > i.EMISSAO and PRODUTO = ip.PRODUTO and QTDE > 0 and TAMANHO = {0}  and COR = PC.COR)  AS EN{0},

#### 005_jalrirennativedata/src/Inventario.cs:565-565 [sql]
(select sum(QTDE) from LOJA_PEDIDO_PRODUTO subLPP WHERE subLPP.DATA_INCLUSAO > i.EMISSAO and PRODUTO = ip.PRODUTO and QTDE < 0 and TAMANHO = {0}  and COR = PC.COR)  AS EN{0},

#### 005_jalrirennativedata/src/Inventario.cs:582-582 [sql]
select * from citeminventario where [Inventario.id] = '{?id?}'

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:114-118 [sql]
select a.*
                        from [CLancamentoCaixa] a (nolock)
                        where a.[Filial.CodigoLoja] = '{?EscapeSql(_manager.Config.CodLoja)?}'

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:143-143 [sql]
select * from ({?Query?}) as a where {?filter?}

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:150-150 [sql]
select * from ({?Query?}) as sub where [Terminal.Codigo] = '{?EscapeSql(codigoTerminal)?}' and [Codigo] = '{?EscapeSql(lancamentoCaixa)?}'

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:172-172 [sql]
select count(0) from ({?query?}) subcount

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:181-181 [sql]
select distinct PeriodoFechamento from ({?query?}) as sub

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:192-192 [sql]
select max(PeriodoFechamento) from ({?GetQueryAll(emissao, emissao, codigoTerminal, null, null, null, null)?}) as sp

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:202-202 [sql]
select distinct [TipoLancamentoCaixa.Codigo] from ({?query?}) as sub where [TipoLancamentoCaixa.Codigo] in ('00', '99')

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:221-221 [sql]
select [ID] from [CTerminal] where [Codigo] = '{?EscapeSql(item.Terminal.Codigo)?}' and [Filial.CodigoLoja] = '{?EscapeSql(item.Filial.Codigo)?}'

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:223-223 [sql]
select [Empresa.ID] from [CFilial] where [CodigoLoja] = '{?EscapeSql(item.Filial.Codigo)?}'

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:225-225 [sql]
select [ID] from [CTipoLancamentoCaixa] where [Codigo] = '{?EscapeSql(item.Tipo.Codigo)?}'

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:227-227 [sql]
select [Contato.ID] from [CVendedor] where [Contato.Codigo] = '{?EscapeSql(item.CaixaVendedor.Codigo)?}'

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:284-284 [sql]
select dbo.GetNewCodigoLancamentoCaixa('{?EscapeSql(codigoFilial)?}', '{?EscapeSql(codigoTerminal)?}', '{?emissao.ToSqlString()?}')

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:430-437 [sql]
SELECT sum(a.VALOR) as VALOR, b.TIPO_PGTO, b.DESC_TIPO_PGTO FROM LOJA_PEDIDO_PGTO a 
	                                    INNER JOIN TIPOS_PGTO b ON
		                                    a.TIPO_PGTO = b.TIPO_PGTO
		                                    INNER JOIN LOJA_PEDIDO c ON
		                                    c.PEDIDO = a.PEDIDO
	                                    WHERE (c.DATA_DIGITACAO BETWEEN (SELECT MAX(DATA) from CONFERENCIA_CEGA_PAGAMENTOS where TERMINAL = '{?EscapeSql(codigoTerminal)?}') AND getdate()) AND
			                                    c.TERMINAL = '{?EscapeSql(codigoTerminal)?}' AND a.CODIGO_FILIAL_ORIGEM = '{?EscapeSql(codigoFilial)?}'
                                    group by b.TIPO_PGTO, b.DESC_TIPO_PGTO

#### 005_jalrirennativedata/src/LancamentoCaixa.cs:442-456 [sql]
select SUM(ENTRADA_CAIXA) as ENTRADA_CAIXA, SUM(SAIDA_CAIXA) as SAIDA_CAIXA, TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, LANCAMENTO_CAIXA from (SELECT 
	                                    A.TERMINAL, A.CODIGO_FILIAL, A.LANCAMENTO_CAIXA, A.DATA, A.DIGITACAO, A.CAIXA_VENDEDOR, A.ENTRADA_CAIXA, A.SAIDA_CAIXA, A.HISTORICO, A.TIPO_LANCAMENTO_CAIXA, A.VALOR_CANCELADO, A.PERIODO_FECHAMENTO, A.MOTIVO_CANCELAMENTO, A.DATA_HORA_CANCELAMENTO, A.QTDE_CLIENTES_ATENDIDOS,
	                                    B.DESC_LANC_CAIXA, B.INDICADOR_MOV_CAIXA, TIPO_LANCAMENTO_CAIXA_INATIVO = B.INATIVO,
	                                    C.FILIAL,
	                                    D.NOME_VENDEDOR, D.VENDEDOR_APELIDO, CODIGO_FILIAL_VENDEDOR = D.CODIGO_FILIAL, FILIAL_VENDEDOR = E.FILIAL,
	                                    F.IP,
                                        G.DESC_MOTIVO
	                                    FROM LOJA_CAIXA_LANCAMENTOS A
		                                    JOIN LOJA_CAIXA_TIPOS B ON A.TIPO_LANCAMENTO_CAIXA = B.TIPO_LANCAMENTO_CAIXA
		                                    JOIN LOJAS_VAREJO C ON A.CODIGO_FILIAL = C.CODIGO_FILIAL
		                                    LEFT JOIN LOJA_VENDEDORES D ON A.CAIXA_VENDEDOR = D.VENDEDOR
		                                    LEFT JOIN LOJAS_VAREJO E ON D.CODIGO_FILIAL = E.CODIGO_FILIAL
		                                    LEFT JOIN LOJA_TERMINAIS F ON A.CODIGO_FILIAL = F.CODIGO_FILIAL AND A.TERMINAL = F.TERMINAL
                                            LEFT JOIN LOJA_MOTIVOS_CANCELAMENTOS G ON A.MOTIVO_CANCELAMENTO = G.MOTIVO_CANCELAMENTO) as a where A.CODIGO_FILIAL = '{?EscapeSql(codigoFilial)?}' and (digitacao BETWEEN (SELECT MAX(DATA) from CONFERENCIA_CEGA_PAGAMENTOS where TERMINAL = '{?EscapeSql(codigoTerminal)?} ') AND getdate()) and terminal = '{?EscapeSql(codigoTerminal)?}' and (tipo_lancamento_caixa not in ('00', '99', 'RT') and tipo_lancamento_caixa not like 'F%')
                                        GROUP BY TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, LANCAMENTO_CAIXA

#### 005_jalrirennativedata/src/Linha.cs:41-49 [sql]
select * from (
					select 
                         [NOME] as Linha,
							[CODIGO] as Codigo_Linha		
						from  CLinha
                           where ATIVO = 1
					) as Linhas

#### 005_jalrirennativedata/src/NFeDevolucao.cs:35-48 [sql]
select 
		                        d1.Code as codigo_filial, 
		                        c.StartedOn as data_venda, 
		                        a.Sequence as item, 
		                        c1.code as ticket,
                                a.ID ItemID,
                                a.ChangedInvoiceID
                         from retailticketitem a  
	                        left join invoice b  on a.changedinvoiceid = b.id 
	                        join RetailTicket c on c.ID = a.RetailTicketID
	                        join Object c1 on c1.ID = c.id
	                        join BusinessUnit d on d.ID = c.BusinessUnitID
	                        join Object d1 on d1.ID = d.id
                        where (a.changedinvoiceid is null or edocstatuscode = 1) and ischanged = 1 and a.iscancelled = 0

#### 005_jalrirennativedata/src/NFeDevolucao.cs:52-65 [sql]
select distinct
		                        d1.Code as codigo_filial, 
		                        c.StartedOn as data_venda, 
		                        0 as item, 
		                        c1.code as ticket,
                                a.retailticketID ItemID,
                                a.ChangedInvoiceID
                         from retailticketitem a  
	                        left join invoice b  on a.changedinvoiceid = b.id 
	                        join RetailTicket c on c.ID = a.RetailTicketID
	                        join Object c1 on c1.ID = c.id
	                        join BusinessUnit d on d.ID = c.BusinessUnitID
	                        join Object d1 on d1.ID = d.id
                        where (a.changedinvoiceid is null or edocstatuscode = 1) and ischanged = 1 and a.iscancelled = 0

#### 005_jalrirennativedata/src/NFeDevolucao.cs:128-146 [sql]
SELECT top 1 
														a1.Code as NF_NUMERO,
														e1.code as SERIE_NF, 
														c1.Code as CODIGO_FILIAL 
														FROM Invoice a 
														join Object a1 on a1.ID = a.id
														join RetailTicket b on b.InvoiceID = a.id
														join Object b1 on b1.ID = b.id
														join BusinessUnit c on c.ID = b.BusinessUnitID
														join Object c1 on c1.ID = c.id
														join RetailTicketItem d on d.RetailTicketID = b.id
														join InvoiceSerie e on e.id = a.InvoiceSerieID
														join Object e1 on e1.ID = e.id
														
														WHERE 
														c1.Code = '{?EscapeSql(codigofilial)?}'
														and b1.Code = '{?EscapeSql(ticket)?}'
														and b.StartedOn = '{?datavenda.ToString("yyyyMMdd")?}'
														and d.Sequence = '{?EscapeSql(item)?}'

#### 005_jalrirennativedata/src/Naturezas.cs:24-37 [sql]
select 
									a1.code as natureza_operacao_codigo,
									a1.name as natureza_operacao, 
									~a1.Active as inativo, --inverter bit de active
									b.code as ctb_tipo_operacao, 
									b.name as desc_tipo_operacao, 
									b.IOTypeCode as tipo_operacao
								from taxoperation a  
								join Object a1 on a1.ID = a.id
								left join taxoperationtype b on b.id = a.taxoperationtypeid 
								where a1.active = 1
								and b.Active = 1
								and b.IOTypeCode = 1
								order by a1.code

#### 005_jalrirennativedata/src/Naturezas.cs:62-74 [sql]
select 
									a1.code as natureza_operacao_codigo,
									a1.name as natureza_operacao, 
									~a1.Active as inativo,  --inverter bit de active
									b.code as ctb_tipo_operacao, 
									b.name as desc_tipo_operacao, 
									b.IOTypeCode as tipo_operacao
								from taxoperation a  
								join Object a1 on a1.ID = a.id
								left join taxoperationtype b on b.id = a.taxoperationtypeid 
								where a1.active = 1
								and b.Active = 1 and isnull(selfreferencecode, '') != ''
								order by a1.code

#### 005_jalrirennativedata/src/NotaFiscal.cs:305-319 [sql]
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
                    where a.[Emitente.Filial.CodigoLoja] = '{?codigoFilial?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:348-348 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:381-381 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:388-402 [sql]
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

#### 005_jalrirennativedata/src/NotaFiscal.cs:420-420 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:444-444 [sql]
select * from ({?GetQuery()?}) as sub where [Codigo] = '{?Escape(nf_numero)?}' and [Serie.Codigo] = '{?Escape(serie_nf)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:449-455 [sql]
select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '{?Escape(nf_numero)?}' and B.[Serie.Codigo] = '{?Escape(serie_nf)?}' and B.[Emitente.Codigo] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:474-474 [sql]
select InvoiceKey from InvoiceReference where InvoiceID = '{?id?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:486-487 [sql]
select * from ({?GetQuery()?}) as sub where [Codigo] = '{?Escape(nf_numero)?}' and [Serie.Codigo] = '{?Escape(serie_nf)?}' and ISNULL([VendaVarejo.Terminal.Codigo], '') = '{?Escape(terminal)?}'  and [Sefaz.Chave] = '{?Escape(chave)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:491-497 [sql]
select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '{?Escape(nf_numero)?}' and B.[Serie.Codigo] = '{?Escape(serie_nf)?}' and B.[Emitente.Codigo] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:516-516 [sql]
select * from ({?GetQuery()?}) as sub where [ID] = '{?id?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:553-557 [sql]
select top (1)
	                            [Xml] = a.eDocXmlContentBase64, [XmlCancelamento] = a.eDocXmlCancelContentBase64
                            from Invoice A (nolock)
	                            inner join [CNotaFiscal] B (nolock) on A.ID = B.ID
                            where B.Codigo = '{?Escape(item.Numero)?}' and B.[Serie.Codigo] = '{?Escape(item.Serie.Codigo)?}' and B.[Emitente.Codigo] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:580-580 [sql]
select count(0) from ({?GetQueryAll(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, sta?}) as subcount

#### 005_jalrirennativedata/src/NotaFiscal.cs:597-610 [sql]
select a.*,(
			                select top 1 Codigo from
					                CCodigoBarra b (nolock) where a.Referencia = b.[SKU.Produto.Codigo] and a.[Variante.Codigo] = b.[SKU.Variante.Codigo] and a.[Posicao.Codigo] = b.[SKU.Posicao.Codigo]
					                and Tipo = 0
			                ) as GTIN,
							c.CodigoBeneficiario
                    from [CItemNotaFiscal] a (nolock)
                        join invoice b on a.[notafiscal.id] = b.id
                        left join citemcomposicaoimposto  c on c.[ComposicaoImposto.ID] = a.[ComposicaoImposto.ID] and c.[Imposto.Codigo] = 1
                    where [NotaFiscal.Emitente.Filial.CodigoLoja] = '{?codigoFilial?}'
                        and ([NotaFiscal.Codigo] = '{?Escape(nf_numero)?}' and [NotaFiscal.Serie.Codigo] = '{?Escape(serie_nf)?}')
                        {?(string.IsNullOrWhiteSpace(idLojaCfSat) ? "" : "and (b.[SATEquipmentNumber] = `(?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:651-664 [sql]
select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                        join invoice d on d.id = b.[notafiscal.id]
                    where b.[NotaFiscal.Emitente.Filial.CodigoLoja] = '{?codigoFilial?}'
                        and b.[NotaFiscal.Codigo] = '{?Escape(nf_numero)?}' 
                        and b.[NotaFiscal.Serie.Codigo] = '{?Escape(serie_nf)?}'
                        and b.[Sequencia] = '{?Escape(item_impressao)?}'
                        and b.[Posicao.Codigo] = '{?sub_item_tamanho?}'
                {?(string.IsNullOrWhiteSpace(idCfSAT) ? "" : $" and d.[SATEquipmentNumber] = `(Esc?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:668-676 [sql]
select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                    where b.[NotaFiscal.ID] = '{?nf_numero.ToGuid()?}'
                        and b.[Sequencia] = '{?Escape(item_impressao)?}'
                        and b.[Posicao.Codigo] = '{?sub_item_tamanho?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:699-707 [sql]
select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                    where b.[NotaFiscal.Emitente.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                        and b.[NotaFiscal.Codigo] = '{?Escape(nf_numero)?}'
                        and b.[NotaFiscal.Serie.Codigo] = '{?Escape(serie_nf)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:711-717 [sql]
select a.*, [Imposto.Aliquota] = c.AliquotaPadrao
                    from CImpostoItemNotaFiscal a (nolock)
                        join CItemNotaFiscal b (nolock) on a.[Item.ID] = b.ID
                        join CImposto c (nolock) on a.[Imposto.ID] = c.ID
                    where b.[NotaFiscal.ID] = '{?nf_numero.ToGuid()?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:748-770 [sql]
select 
                    a.[ID],a.[VendaVarejo.ID],a.[VendaVarejo.Codigo],a.[VendaVarejo.Filial.CodigoLoja],a.[Vencimento],a.[Parcela],
                    a.[Tipo],[Tipo.Nome]=d.Nome,a.[Valor],a.[Cartao.BandeiraCartao.ID],a.[Cartao.BandeiraCartao.Codigo],a.[Cartao.BandeiraCartao.Nome],
                    a.[Cartao.Autorizacao],a.[Cartao.Numero],a.[Cartao.NumeroParcelas],a.[Cheque.Banco],a.[Cheque.Agencia],
                    a.[Cheque.ContaCorrente],a.[Cheque.Numero],a.[Cheque.CMC7],a.[Titulo.Numero],a.[Confirmado],a.[TEF.ID]
	                from CPagamentoVendaVarejo a (nolock)
		                join CVendaVarejo b (nolock) on a.[VendaVarejo.ID] = b.ID
		                join CNotaFiscal c (nolock) on b.[NotaFiscal.ID] = c.ID
                        left join CEnumTipoPagamento d (nolock) on a.Tipo = d.Codigo
	                where c.[Emitente.Filial.CodigoLoja] = '{?codigoFilial?}'
		                and c.Codigo = '{?Escape(nf_numero)?}'
		                and c.[Serie.Codigo] = '{?Escape(serie_nf)?}'
                         {?(string.IsNullOrWhiteSpace(idEquipamento) ? "" : " and c.[SAT.NumeroEquipamento]?}  
                union all
                select null, b.ID, b.Codigo, b.[Filial.CodigoLoja], b.Emissao, 0, 99,'Outros', b.ValorTroca, null, null, null, null, null, 1, null, null, null, null, null, null, 1, null
	                from CVendaVarejo b (nolock)
		                join CNotaFiscal c (nolock) on b.[NotaFiscal.ID] = c.ID
	                where c.[Emitente.Filial.CodigoLoja] = '{?codigoFilial?}'
		                and c.Codigo = '{?Escape(nf_numero)?}'
		                and c.[Serie.Codigo] = '{?Escape(serie_nf)?}'
		                and b.ValorTroca > 0

#### 005_jalrirennativedata/src/NotaFiscal.cs:820-830 [sql]
select count(0)
	                from CNotaFiscal a (nolock)
	                where a.[Emitente.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
		                and a.NumeroModeloFiscal = '{?Escape(numeroModeloFiscal)?}'
		                and a.[Sefaz.Status] in (1, 2, {?(int)StatusNFE.Autorizada?})
                        and coalesce(a.[SAT.QuantidadeFalhas], 0) <= 4
                        and a.IndicaImpressa = 0
		                and a.IndicaConsumidor = 1
		                and a.IndicaCancelada = 0

#### 005_jalrirennativedata/src/NotaFiscal.cs:838-853 [sql]
select count(0)
	                from CNotaFiscal a (nolock)
		                join CVendaVarejo b (nolock) on a.ID = b.[NotaFiscal.ID]
	                where a.[Emitente.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
		                and a.NumeroModeloFiscal = '{?Escape(numeroModeloFiscal)?}'
		                and b.[Terminal.Codigo] in ({?ListaSql(terminal)?})
		                and a.[Sefaz.Status] in (1, 2)
                        and coalesce(a.[SAT.QuantidadeFalhas], 0) <= 4
                        and a.IndicaImpressa = 0
		                and a.IndicaConsumidor = 1
		                and a.IndicaCancelada = 0
                        and not exists(
						select 1 from logsenviosat b where nfnumero = a.Codigo and b.SerieNF = b.SerieNF and Status = 2
						)

#### 005_jalrirennativedata/src/NotaFiscal.cs:878-878 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?} order by Emissao desc, ModificadoEm desc

#### 005_jalrirennativedata/src/NotaFiscal.cs:897-908 [sql]
IndicaImpressa = 0 
                and IndicaConsumidor = 1 
                and IndicaCancelada = 0 
                and [Sefaz.Status] in (1, 2) 
                and coalesce([SAT.QuantidadeFalhas], 0) <= 4
                and NumeroModeloFiscal = '{?Escape(numeroModeloFiscal)?}'
                and not exists(
						select 1 from logsenviosat x where nfnumero = sub.Codigo and x.SerieNF = x.SerieNF and x.Status = 2
						)

#### 005_jalrirennativedata/src/NotaFiscal.cs:915-915 [sql]
select * from ({?query?}) as sub where {?where?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:952-952 [sql]
select * from ({?query?}) as sub where {?where?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:978-978 [sql]
select * from ({?query?}) as sub where {?where?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:1010-1010 [sql]
select * from ({?GetQuery()?}) as sub where [Sefaz.Chave] = '{?Escape(chaveNFE)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:1052-1052 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?} order by Emissao desc, ModificadoEm desc

#### 005_jalrirennativedata/src/NotaFiscal.cs:1082-1082 [sql]
select * from ({?query?}) as sub where {?where?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:1089-1094 [sql]
select 
                                    eDocXMLContentBase64, 
                                    eDocCancelationIsStoredInCloud, 
                                    eDocXmlCancelContentBase64 
                               from Invoice a (nolock) 
                               where a.ID = '{?nota.ID?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:1321-1321 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/NotaFiscal.cs:1366-1384 [sql]
select top 1 
				    AliquotaNacional,
				    AliquotaEstadual,
				    AliquotaMunicipal
				    from [CItemNotaFiscal] a (nolock)
					    join [CNotaFiscal] b (nolock) on a.[NotaFiscal.ID] = b.ID
					    join [CTabelaIBPT] c (nolock) on replace(a.[Fisco.NCM.Codigo], '.', '') = c.Codigo and b.[Emitente.EnderecoCobranca.Estado.Sigla] = c.[Estado.Sigla]
				    where b.[Emitente.Filial.CodigoLoja] = '{?Escape(filial)?}'
					    and b.[Codigo] = '{?Escape(!string.IsNullOrWhiteSpace(itemNota.Numero) ? itemNota.Numero : numero)?}'

                        {?(string.IsNullOrWhiteSpace(itemNota.Numero) ? "" : $@" and b.[SAT.NumeroEquipame?}
					    and b.[Serie.Codigo] = '{?Escape(serie)?}'
					    and a.[Sequencia] = '{?Escape(item)?}'
					    and c.Tipo = '0'
					    and convert(smallint, substring(replace(a.[Fisco.NCM.Codigo], '.', ''), 9, 2)) = coalesce(c.EX, 0)
					    and '{?DateTime.Today.ToSqlString()?}' between c.[Vigencia.Inicio] and c.[Vigencia.Termino]
				    order by c.Versao desc, len(c.Codigo) desc

#### 005_jalrirennativedata/src/NotaFiscal.cs:1429-1429 [sql]
select id from [CNotaFiscal] (nolock) where [Emitente.Filial.CodigoLoja] = '{?Escape(codigofilial)?}' and Codigo = '{?Escape(nf_numero)?}' and [Serie.Codigo] = '{?Escape(serie_nf)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:1577-1583 [sql]
select 
	                [sefaz.finalidade] 
                    from CNotaFiscal a (nolock)
                    Where a.[Emitente.Nome] = '{?Escape(filial)?}'
                        and a.Codigo = '{?Escape(numero)?}'
                        and a.[Serie.Codigo] = '{?Escape(serie)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:1618-1622 [sql]
select a.Codigo, a.[Serie.Codigo]
                    from CNotaFiscal a (nolock)
                    where ID = '{?idCfSAT.ToGuid()?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:1780-1787 [sql]
select 
                        a.[SEFAZ.Chave]
                        from CNotaFiscal a (nolock)
                        where a.Codigo = '{?Escape(nfnumero)?}' 
                            and a.[Serie.Codigo] = '{?Escape(serie)?}'
                            and a.[Emitente.Filial.CodigoLoja] = '{?Escape(filial)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:1886-1891 [sql]
select [NotaReferenciada.ID] 
                    from CVendaVarejo 
                    where Codigo = '{?Escape(Ticket)?}' 
                        and [Filial.CodigoLoja] = '{?Escape(filial)?}'

#### 005_jalrirennativedata/src/NotaFiscal.cs:1909-1909 [sql]
select dbo.validagtin('{?Escape(EAN)?}')

#### 005_jalrirennativedata/src/NotaFiscalComplementar.cs:34-57 [sql]
SELECT
	                 LNFC.ID
                    ,LNFC.FILIAL_NF_ORIGEM
	                ,LNFC.NF_NUMERO_ORIGEM
	                ,LNFC.SERIE_NF_ORIGEM
	                ,LNFC.DATA_CRIACAO
	                ,LNFC.DATA_EMISSAO
	                ,LNF_GERADO.CODIGO_FILIAL AS NF_FILIAL_GERADO
	                ,LNF_GERADO.NF_NUMERO AS NF_NUMERO_GERADO
	                ,LNF_GERADO.SERIE_NF AS NF_SERIE_GERADO
	                ,LNF_GERADO.STATUS_NFE AS NF_STATUS_GERADO
                    ,LNFC.OBS
                FROM [DBO].[LOJA_NF_COMPLEMENTAR] LNFC
                INNER JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_ORIGEM
	                ON LNF_ORIGEM.NF_NUMERO = LNFC.NF_NUMERO_ORIGEM
	                AND LNF_ORIGEM.SERIE_NF = LNFC.SERIE_NF_ORIGEM
	                AND LNF_ORIGEM.CODIGO_FILIAL = LNFC.FILIAL_NF_ORIGEM
                LEFT JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_GERADO
	                ON LNF_GERADO.NF_NUMERO = LNFC.NF_NUMERO_GERADO
	                AND LNF_GERADO.SERIE_NF = LNFC.NF_SERIE_GERADO
	                AND LNF_GERADO.CODIGO_FILIAL = LNF_ORIGEM.CODIGO_FILIAL
                WHERE LNFC.ID = '{0}'

#### 005_jalrirennativedata/src/NotaFiscalComplementar.cs:63-88 [sql]
SELECT
	                 LNFC.ID
                    ,LNFC.FILIAL_NF_ORIGEM
	                ,LNFC.NF_NUMERO_ORIGEM
	                ,LNFC.SERIE_NF_ORIGEM
	                ,LNFC.DATA_CRIACAO
	                ,LNFC.DATA_EMISSAO
	                ,LNF_GERADO.CODIGO_FILIAL AS NF_FILIAL_GERADO
	                ,LNF_GERADO.NF_NUMERO AS NF_NUMERO_GERADO
	                ,LNF_GERADO.SERIE_NF AS NF_SERIE_GERADO
	                ,LNF_GERADO.STATUS_NFE AS NF_STATUS_GERADO
                    ,LNFC.OBS
                FROM [DBO].[LOJA_NF_COMPLEMENTAR] LNFC
                INNER JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_ORIGEM
	                ON LNF_ORIGEM.NF_NUMERO = LNFC.NF_NUMERO_ORIGEM
	                AND LNF_ORIGEM.SERIE_NF = LNFC.SERIE_NF_ORIGEM
	                AND LNF_ORIGEM.CODIGO_FILIAL = LNFC.FILIAL_NF_ORIGEM
                LEFT JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_GERADO
	                ON LNF_GERADO.NF_NUMERO = LNFC.NF_NUMERO_GERADO
	                AND LNF_GERADO.SERIE_NF = LNFC.NF_SERIE_GERADO
	                AND LNF_GERADO.CODIGO_FILIAL = LNF_ORIGEM.CODIGO_FILIAL
                WHERE LNFC.NF_NUMERO_ORIGEM = '{0}'
                AND LNFC.SERIE_NF_ORIGEM = '{1}'
                AND FILIAL_NF_ORIGEM = '{2}'

#### 005_jalrirennativedata/src/NotaFiscalComplementar.cs:94-112 [sql]
SELECT
	                 LNFCI.ID
	                ,LNFCI.ITEM_IMPRESSAO
	                ,LNFCI.SUB_ITEM_TAMANHO
	                ,LNFCI.DESCRICAO_ITEM
	                ,LNFCI.QTDE_ITEM
	                ,LNFCI.CODIGO_ITEM
	                ,LNFCI.UNIDADE
	                ,LNFCI.VALOR_ITEM
	                ,LNFCI.PRECO_UNITARIO
	                ,LNFCI.PORCENTAGEM_ITEM_RATEIO
	                ,LNFCI.DESCONTO_ITEM
	                ,LNFCI.PESO
	                ,LNFCI.CODIGO_FISCAL_OPERACAO
	                ,LNFCI.ID_EXCECAO_IMPOSTO
                FROM [DBO].[LOJA_NF_COMPLEMENTAR_ITEM] LNFCI
                WHERE LNFCI.ID_NF_COMPLEMENTAR = '{0}'

#### 005_jalrirennativedata/src/NotaFiscalComplementar.cs:118-135 [sql]
SELECT
	                 LNCI.ITEM_IMPRESSAO
	                ,LNCI.SUB_ITEM_TAMANHO
	                ,LNCI.ID_IMPOSTO
	                ,CLIT.IMPOSTO
	                ,LNCI.TAXA_IMPOSTO
	                ,LNCI.INCIDENCIA
	                ,LNCI.VALOR_IMPOSTO
	                ,LNCI.BASE_IMPOSTO
	                ,LNCI.AGREGA_APOS_ENCARGO
	                ,LNCI.AGREGA_APOS_DESCONTO
	                ,LNCI.DATA_PARA_TRANSFERENCIA
                FROM [DBO].[LOJA_NF_COMPLEMENTAR_IMPOSTO] LNCI
                INNER JOIN [DBO].[CTB_LX_IMPOSTO_TIPO] CLIT
	                ON LNCI.ID_IMPOSTO = CLIT.ID_IMPOSTO
                WHERE ID_NF_COMPLEMENTAR_ITEM = '{0}'

#### 005_jalrirennativedata/src/Pagamento.cs:126-173 [sql]
select 
						codigo_filial = b.[Filial.CodigoLoja],
						ticket = b.[Codigo],
						parcela = a.[Parcela],
                          vendedorcontato = b.[vendedor.Contato.Codigo],
						tipo_pgto = a.[Tipo],
						desc_tipo_pgto = c.[Nome],
						valor = a.[Valor],
						vencimento = a.[Vencimento],
						numero_titulo = a.[Titulo.Numero],
						banco = a.[Cheque.Banco],
						agencia = a.[Cheque.Agencia],
						conta_corrente = a.[Cheque.ContaCorrente],
						moeda = '',
						valor_moeda = a.[Valor],
						codigo_administradora = a.[Cartao.BandeiraCartao.Codigo],
						administradora = a.[Cartao.BandeiraCartao.Nome],
						numero_aprovacao_cartao = a.[Cartao.Autorizacao],
						parcelas_cartao = a.[Cartao.NumeroParcelas],
						valor_cancelado = 0,
						cotacao = null,
						troco = null,
						cheque_digito = null,
						cheque_cartao = a.[Cheque.Numero],
						id_plano_financiamento = 0,
						valor_parcela_financ = 0,
						valor_tac = 0,
						cmc7 = a.[Cheque.CMC7],
						terminal = b.[Terminal.Codigo],
						periodo_fechamento = b.PeriodoFechamento,
						vendedor = b.[OperadorCaixa.Contato.Codigo],
						data_venda = b.[Emissao],
						codigo_filial_origem = b.[Filial.CodigoLoja],
						pedido = b.[PedidoVarejo.Codigo],
						data = b.[Emissao],
                        a.[VendaVarejo.ID],
						IDSHIPAY = 	'',
						IDORDER ='',
						WALLET ='',
                        
                        a.[TEF.ID] as TefID
					from [CPagamentoVendaVarejo] a (nolock)
                        join [CVendaVarejo] b (nolock) on a.[VendaVarejo.ID] = b.[ID]
						left join [CEnumTipoPagamento] c (nolock) on a.[Tipo] = c.[Codigo]
                    where a.[VendaVarejo.Filial.CodigoLoja] = '{0}'
                        and b.Status = '{1}'

#### 005_jalrirennativedata/src/Pagamento.cs:190-235 [sql]
select 
						codigo_filial = b.[Filial.CodigoLoja],
						ticket = b.[VendaVarejo.Codigo],
                        vendedorcontato = b.[vendedor.Contato.Codigo],
						parcela = a.[Parcela],
						IDSHIPAY = 	a.[Carteira.Pay.Id],
						IDORDER =a.[Carteira.Pay.PayOrder],
						WALLET =a.[Carteira.Pay.CarteiraDigital],
						tipo_pgto = a.[Tipo],
						desc_tipo_pgto = c.[Nome],
						valor = a.[Valor],
						vencimento = a.[Vencimento],
						numero_titulo = a.[Titulo.Numero],
						banco = a.[Cheque.Banco],
						agencia = a.[Cheque.Agencia],
						conta_corrente = a.[Cheque.ContaCorrente],
						moeda = '',
						valor_moeda = a.[Valor],
						codigo_administradora = a.[Cartao.BandeiraCartao.Codigo],
						administradora = a.[Cartao.BandeiraCartao.Nome],
						numero_aprovacao_cartao = a.[Cartao.Autorizacao],
						parcelas_cartao = a.[Cartao.NumeroParcelas],
						valor_cancelado = 0,
						cotacao = null,
						troco = null,
						cheque_digito = null,
						cheque_cartao = a.[Cheque.Numero],
						id_plano_financiamento = 0,
						valor_parcela_financ = 0,
						valor_tac = 0,
						cmc7 = a.[Cheque.CMC7],
						terminal = b.[Terminal.Codigo],
						periodo_fechamento = b.PeriodoFechamento,
						vendedor = b.[OperadorCaixa.Contato.Codigo],
						data_venda = b.[Emissao],
						codigo_filial_origem = b.[Filial.CodigoLoja],
						pedido = b.[Codigo],
						data = b.[Emissao],
                       TefID = a.[tef.id]
					from [CPagamentoPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                        left join [CEnumTipoPagamento] c (nolock) on a.[Tipo] = c.[Codigo]
                    where b.[Filial.CodigoLoja] = '{0}' and ((a.valor = 0 and [TEF.ID] is null ) or a.valor != 0)
                        and b.Status in ('{1}', '{2}', '{3}')

#### 005_jalrirennativedata/src/Pagamento.cs:246-293 [sql]
select 
						codigo_filial = b.[Filial.CodigoLoja],
						ticket = b.[VendaVarejo.Codigo],
						parcela = a.[Parcela],
                        vendedorcontato = b.[vendedor.Contato.Codigo],
						tipo_pgto = a.[Tipo],
						desc_tipo_pgto = c.[Nome],
						valor = a.[Valor],
						vencimento = a.[Vencimento],
						numero_titulo = a.[Titulo.Numero],
						banco = a.[Cheque.Banco],
						agencia = a.[Cheque.Agencia],
						conta_corrente = a.[Cheque.ContaCorrente],
						moeda = '',
						valor_moeda = a.[Valor],
						codigo_administradora = a.[Cartao.BandeiraCartao.Codigo],
						administradora = a.[Cartao.BandeiraCartao.Nome],
						numero_aprovacao_cartao = a.[Cartao.Autorizacao],
						parcelas_cartao = a.[Cartao.NumeroParcelas],
						valor_cancelado = 0,
						cotacao = null,
						troco = null,
						cheque_digito = null,
						cheque_cartao = a.[Cheque.Numero],
						id_plano_financiamento = 0,
						valor_parcela_financ = 0,
						valor_tac = 0,
						cmc7 = a.[Cheque.CMC7],
						terminal = b.[Terminal.Codigo],
						periodo_fechamento = b.PeriodoFechamento,
						vendedor = b.[OperadorCaixa.Contato.Codigo],
						data_venda = b.[Emissao],
						codigo_filial_origem = b.[Filial.CodigoLoja],
						pedido = b.[Codigo],
						data = b.[Emissao],
                        b.[VendaVarejo.ID],
                        IDSHIPAY = 	'',
						IDORDER ='',
						WALLET ='',
                        null as TefID
					    from [CPagamentoPedidoVarejo] a (nolock)
                            join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                            left join [CEnumTipoPagamento] c (nolock) on a.[Tipo] = c.[Codigo]
                        where b.[Filial.CodigoLoja] = '{0}'
                            and b.[VendaVarejo.ID] is null
                            and b.Status in ('{1}', '{2}', '{3}')

#### 005_jalrirennativedata/src/Pagamento.cs:304-304 [sql]
select * from ({?this.QueryPedido?}) as sub where pedido = '{?EscapeSql(pedido)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:326-326 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/Pagamento.cs:354-354 [sql]
select * from ({?query?}) as sub where {?where.Substring(5)?}

#### 005_jalrirennativedata/src/Pagamento.cs:363-363 [sql]
select * from ({?this.QueryVenda?}) as sub where ticket = '{?EscapeSql(ticket)?}' and data_venda = '{?emissao.ToSqlString()?}'

#### 005_jalrirennativedata/src/Pagamento.cs:391-391 [sql]
select * from ({?query?}) as sub where {?(where = where.Substring(5))?}

#### 005_jalrirennativedata/src/Pagamento.cs:444-444 [sql]
select * from ({?queryPed?}) as sub where {?wherePed.Substring(5)?}

#### 005_jalrirennativedata/src/Pagamento.cs:458-461 [sql]
select 
											TypeCode, a1.Name, Active = 1, case when TermInDays = 0 then 1 else 0 end as InCash
											from PaymentMethod a
											join object a1 on a1.id = a.id

#### 005_jalrirennativedata/src/Pagamento.cs:472-477 [sql]
select 
											TypeCode, a1.Name, Active = 1, case when TermInDays = 0 then 1 else 0 end as InCash
											from PaymentMethod a
											join object a1 on a1.id = a.id
                                            where a1.code = '{0}'

#### 005_jalrirennativedata/src/Pagamento.cs:512-515 [sql]
select ValorMinimo = min(a.ValorMinimo), ValorMaximo = max(a.ValorMaximo)
						from [CParcelaPagamento] a (nolock)
						where a.[CondicaoPagamento.Codigo] = '{?EscapeSql(pCodPgto)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:529-537 [sql]
select 
	                    [NumeroParcelas] = count(0), 
                        [PermiteAlterar] = 0,
	                    [ValorMinimo] = min([ValorMinimo]), 
                        [ValorMaximo] = max([ValorMaximo])
	                    from [CParcelaPagamento] (nolock)
	                    where [CondicaoPagamento.Codigo] = '{?EscapeSql(pCodPgto)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:571-577 [sql]
select b.PercentualDesconto
                            from [CCondicaoPagamento] a (nolock)
                            join [COperacaoVendaCondicaoPagamentoPermitida] b (nolock) on a.[ID] = b.[CondicaoPagamento.ID]
                            where a.[Codigo] = '{?EscapeSql(pCodPgto)?}'
	                            and b.[OperacaoVenda.Codigo] = '{?EscapeSql(_manager.Config.CodOperacao)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:600-604 [sql]
select coalesce(count(0), 0) + 1 
								from [CPagamentoPedidoVarejo] a (nolock)
								where a.[PedidoVarejo.Filial.CodigoLoja] = '{?EscapeSql(_manager.Config.CodLoja)?}' 
								    and a.[PedidoVarejo.Codigo] = '{?EscapeSql(_manager.Pedido.PedNumber)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:616-627 [sql]
select
							[CondicaoPagamento.Codigo], 
                            [Codigo], 
							[TipoPagamento], 
							[PrazoEmDias], 
							[PermiteAlterar] = 0, 
							[Percentual]
							from [CParcelaPagamento] a (nolock)
							where a.[CondicaoPagamento.Codigo] = '{?EscapeSql(this.CodPgto)?}'
                                and a.[Codigo] = '{?this.ParcCount?}'

#### 005_jalrirennativedata/src/Pagamento.cs:656-659 [sql]
select count(0) 
                                    from [CParcelaPagamento] a (nolock) 
                                    where [CondicaoPagamento.Codigo] = '{?EscapeSql(this.CodPgto)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:696-699 [sql]
select top 1 [ID] 
                                    from [CPedidoVarejo] (nolock) 
                                    where [Codigo] = '{?EscapeSql(_manager.Pedido.PedNumber)?}' 
                                        and [Filial.CodigoLoja] = '{?EscapeSql(_manager.Config.CodLoja)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:702-704 [sql]
select top 1 [ID] 
                            from [CBandeiraCartao] (nolock) 
                            where [Codigo] = '{?EscapeSql(this.CurrentParcel.AdminCard)?}'

#### 005_jalrirennativedata/src/Pagamento.cs:743-750 [sql]
select count(0) from [CPagamentoPedidoVarejo] a (nolock) where [Cheque.Numero] = '{?EscapeSql(this.CurrentParcel.Title)?}'     and [Cheque.Agencia] = '{?EscapeSql(this.CurrentParcel.Agency)?}'     and [Cheque.Banco] = '{?EscapeSql(this.CurrentParcel.Bank)?}'     and [Cheque.ContaCorrente] = '{?EscapeSql(this.CurrentParcel.Account)?}'    and [Tipo] in  ('1', '2') /*Cheque à vista,Cheque pré-datado*/

#### 005_jalrirennativedata/src/Pagamento.cs:873-883 [sql]
select b1.code as cod_forma_pgto, count(0) as Parcelas, sum(c.amount) as TotParcela 
												from retailorder a 
												join object a1 on a1.id = a.id
												join PaymentTerm b on b.id = a.PaymentTermID
												join object b1 on b1.id = b.id
												join retailorderpayment c on c.RetailOrderID = a.id
												join BusinessUnit d on d.id = a.businessunitid
												join object d1 on d1.id = d.id
												where d1.code = '{?EscapeSql(_manager.Config.CodLoja)?}' and a1.code = '{?EscapeSql(_manager.Pedido.PedNumber)?}'
												group by b1.code

#### 005_jalrirennativedata/src/Pagamento.cs:1018-1021 [sql]
select count(0) 
						from [CFilaTef] a (nolock)
						where a.[Filial.CodigoLoja] = '{?EscapeSql(_manager.Config.CodLoja)?}'
                            and a.[PedidoVarejo.Codigo] = '{?EscapeSql(_manager.Pedido.PedNumber)?}' and Processado = 0

#### 005_jalrirennativedata/src/Pedido.cs:163-180 [sql]
select a.*,
				    [Contato.IndicaPessoaFisica] = ~ b.[IndicaEmpresa],
				    [Contato.Email] = b.[Email],
				    [Contato.Telefones.Celular.DDD] = b.[Telefones.Celular.DDD],
				    [Contato.Telefones.Celular.Numero] = b.[Telefones.Celular.Numero],
				    [Contato.EnderecoCobranca.Linha1] = b.[EnderecoCobranca.Linha1],
				    [Contato.EnderecoCobranca.Linha2] = b.[EnderecoCobranca.Linha2],
				    [Contato.EnderecoCobranca.Linha3] = b.[EnderecoCobranca.Linha3],
				    [Contato.EnderecoCobranca.Bairro] = b.[EnderecoCobranca.Bairro],
				    [Contato.EnderecoCobranca.Cidade.Nome] = b.[EnderecoCobranca.Cidade.Nome],
				    [Contato.EnderecoCobranca.Estado.Nome] = b.[EnderecoCobranca.Estado.Nome],
				    [Contato.EnderecoCobranca.Pais] = b.[EnderecoCobranca.Pais],
				    [Contato.EnderecoCobranca.CEP] = b.[EnderecoCobranca.CEP],
				    [NumeroItens] = (select count(0) from [RetailOrderItem] a0 (nolock) where a.ID = a0.RetailOrderID)
				    from [CPedidoVarejo] a (nolock)
					   left join [CContato] b (nolock) on a.[Cliente.Contato.ID] = b.ID
				    where a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Pedido.cs:228-228 [sql]
select * from ({?query?}) as sub where 1=1 {?where?}

#### 005_jalrirennativedata/src/Pedido.cs:235-235 [sql]
select * from ({?GetQuery()?}) as sub where [Codigo] = '{?pedido?}'

#### 005_jalrirennativedata/src/Pedido.cs:269-269 [sql]
select count(0) from ({?GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codig?}) as subcount

#### 005_jalrirennativedata/src/Pedido.cs:280-285 [sql]
select a.*
					from [CItemPedidoVarejo] a (nolock)
					where a.[PedidoVarejo.Codigo] = '{?pedido?}' 
						and a.[PedidoVarejo.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                    order by a.[Sequencia]

#### 005_jalrirennativedata/src/Pedido.cs:332-348 [sql]
select
                    a.[PedidoVarejo.Codigo],
					[PedidoVarejo.Emissao] = b.[Emissao],
                    a.[Vendedor.Contato.ID],
					a.[Vendedor.Contato.Codigo], 
                    a.[Vendedor.Contato.Nome]
                    from [CItemPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                    where a.[PedidoVarejo.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                        and b.[Emissao] between '{?data30dias.ToSqlString()?}' and '{?dataAtual.ToSqlString()?}'
                    group by a.[PedidoVarejo.Codigo], 
                        b.[Emissao], 
                        a.[Vendedor.Contato.ID], 
                        a.[Vendedor.Contato.Codigo], 
                        a.[Vendedor.Contato.Nome]

#### 005_jalrirennativedata/src/Pedido.cs:370-386 [sql]
select
                    a.[PedidoVarejo.Codigo],
					[PedidoVarejo.Emissao] = b.[Emissao],
                    a.[Vendedor.Contato.ID],
					a.[Vendedor.Contato.Codigo], 
                    a.[Vendedor.Contato.Nome]
                    from [CItemPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                    where a.[PedidoVarejo.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                        and b.[Emissao] between '{?dataInicio.ToSqlString()?}' and '{?dataFim.ToSqlString()?}'
                    group by a.[PedidoVarejo.Codigo], 
                        b.[Emissao], 
                        a.[Vendedor.Contato.ID], 
                        a.[Vendedor.Contato.Codigo], 
                        a.[Vendedor.Contato.Nome]

#### 005_jalrirennativedata/src/Pedido.cs:560-560 [sql]
select count(0) from [CPedidoVarejo] a (nolock) where a.[Filial.CodigoLoja] =
                '{?_manager.Config.CodLoja?}' and a.[Codigo] = '{?_manager.Pedido.PedNumber?}'

#### 005_jalrirennativedata/src/Pedido.cs:575-580 [sql]
select max(PeriodoFechamento) 
                        from [CLancamentoCaixa] (nolock)
                        where [Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                            and [Terminal.Codigo] = '{?_manager.Config.Terminal?}'
                            and [Emissao] = '{?DateTime.Today.ToSqlString()?}'

#### 005_jalrirennativedata/src/Pedido.cs:595-595 [sql]
(select billtoid from contact where id = '{?_manager.Cliente.ID?}')

#### 005_jalrirennativedata/src/Pedido.cs:600-600 [sql]
(select top(1) a.id from[customer] a(nolock) join object a1 (nolock)on a1.id = a.id where a1.code = '{?_manager.Cliente.Codigo?}')

#### 005_jalrirennativedata/src/Pedido.cs:654-660 [sql]
select count(0) 
                            from [CPedidoVarejo] a
						    where a.[Codigo] = '{?numeroPedido?}' 
                                and a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                                and a.[VendaVarejo.ID] is not null

#### 005_jalrirennativedata/src/Pedido.cs:697-702 [sql]
select [QuantidadeVenda]
					from [CPedidoVarejo] a
					where a.[Codigo] = '{?PedNumber?}' 
                        and a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Pedido.cs:1016-1039 [sql]
select sum(a.Quantidade)
                        from (
                            select a1.[Quantidade]
                                from [CPosicaoEstoque] a1 
                                where a1.[Estoque.Filial.CodigoLoja] = '{?loja?}'
                                    and a1.[SKU.Produto.Codigo] = '{?sku?}'
                                    and a1.[SKU.Variante.Codigo] = '{?variante?}'
                                    and a1.[SKU.Posicao.Codigo] = '{?posicao?}'
                            union all
                            select a1.[Quantidade]
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null /* sem movimentação física de estoque */
		                            and a1.[PedidoVarejo.Filial.CodigoLoja] = '{?loja?}'
		                            and a1.[SKU.Produto.Codigo] = '{?sku?}'
		                            and a1.[SKU.Variante.Codigo] = '{?variante?}'
		                            and a1.[SKU.Posicao.Codigo] = '{?posicao?}'
		                            and a1.[IndicaCancelado] = 0
                                    and cast(criadoem as date) = cast(getdate() as date)
		                            and (b1.Status = 1 or b1.Status = 0 or b1.Status = 4) /* Concluído */
		                            {?(excludeCurrentOrder ? "and a1.[PedidoVarejo.Codigo] != `" + PedNumber + "`" : s?}
                            ) a

#### 005_jalrirennativedata/src/Pedido.cs:1068-1078 [sql]
select top 1 b.Code
									from RetailOrderItem a
									join BarCode b on b.skuid = a.SKUID
									join RetailOrder c on c.id = a.retailorderid
									join object c1 on c1.id = c.id
									join BusinessUnit d on d.id = c.BusinessUnitID
									join object d1 on d1.id = d.id
									where d1.code = '{0}'		
										and c1.code = '{1}'		
										and a.Sequence = '{2}'	
										and b.Active = 1

#### 005_jalrirennativedata/src/Pedido.cs:1140-1145 [sql]
select [Emissao]
					from [CPedidoVarejo] a (nolock)
					where a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
						and a.[Codigo] = '{?pedido?}'

#### 005_jalrirennativedata/src/Pedido.cs:1199-1199 [sql]
select isnull(SEQUENCIA_PRE_VENDA, '0000000000001') SEQUENCIAL from lojas_varejo where codigo_filial = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Pedido.cs:1207-1207 [sql]
select sequencial_pre_venda from loja_pedido where sequencial_pre_venda= '{?sequencialtemp.ToString().PadLeft(10, `0`)?}' and codigo_filial_origem = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Pedido.cs:1286-1293 [sql]
select 
                        top 1 Codigo
					    from [CPedidoVarejo] a
					    where a.[TerminoEm] is null
					        and a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
					        and a.[Terminal.Codigo] = '{?terminal?}'
					        and a.[Status] = {?(int)entities.StatusPedido.Salvo?}

#### 005_jalrirennativedata/src/Pedido.cs:1390-1399 [sql]
select 
				    [OperacaoVenda.Nome] = a.[OperacaoVenda.Nome], 
				    [PercentualDesconto] = a.[PercentualDesconto], 
				    [INATIVO] = ~b.[Ativo], 
				    [TipoCliente.Nome] = a.[TipoCliente.Nome]
			        from [COperacaoVendaTipoClientePermitido] a (nolock)
                        join [COperacaoVenda] b (nolock) on a.[OperacaoVenda.ID] = b.[ID]
			        where a.[TipoCliente.Codigo] = '{?tipovarejo?}' 
                        and a.[OperacaoVenda.Codigo] = '{?_manager.Config.CodOperacao?}'

#### 005_jalrirennativedata/src/Pedido.cs:1467-1467 [sql]
select * from ({?query?}) so order by Codigo desc

#### 005_jalrirennativedata/src/Pedido.cs:1568-1568 [sql]
select count(0) from [CVendaVarejo] a (nolock) where a.[Codigo] = '{?ticket?}'

#### 005_jalrirennativedata/src/Pedido.cs:1617-1622 [sql]
select count(0) 
                    from [CPedidoVarejo] a (nolock)
					where a.[Codigo] = '{?pBoleta?}' 
					    and a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Pedido.cs:1627-1632 [sql]
select count(0) 
                    from [CVendaVarejo] a (nolock)
					where a.[Codigo] = '{?pBoleta?}' 
					    and a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Pedido.cs:1673-1681 [sql]
select 
										isnull(c.eDocKey, '') as chave
									from RetailTicket a 
									join Object a1 on a1.ID = a.id
									join RetailTicketPayment b on b.RetailTicketID = a.id
									left join Invoice c on c.ID = a.InvoiceID
									join BusinessUnit d on d.ID = a.BusinessUnitID
									join Object d1 on d1.ID = d.id
									where a1.Code = '{?ticket?}' and d1.Code = '{?filial?}' and c.eDocStatusCode = '5'

#### 005_jalrirennativedata/src/Pedido.cs:1692-1699 [sql]
select 
										a.UnitPrice 
									from RetailTicketItem a
									join SKU b on b.ID = a.SKUID
									where a.Amount > 0 
										and a.Qtty > 0 
									and a.RetailTicketID = (select x.id from RetailTicket x join object x1 on x1.id = x.id where x1.code = '{?retorno.ticketOrigem?}')  and b.ID = (select skuid from BarCode where Code = '{?codigobarra?}')

#### 005_jalrirennativedata/src/Pedido.cs:1710-1722 [sql]
select 
										        a.UnitPrice - (a.UnitPrice * (a.DiscountRate * 0.01)) - (b.Subtotal * (b.DiscountRate * 0.01)) 
										        from 
										        RetailOrderItem a 
										        join RetailOrder b on b.ID = a.RetailOrderID
										        join Object b1 on b1.ID = b.ID
										        join BusinessUnit d on d.ID = b.BusinessUnitID
										        join Object d1 on d1.ID = d.id 
										        join SKU e on e.ID = a.SKUID
									        where 
									        b1.Code = '{?ticket?}' {?System.Environment.NewLine?}									        and d1.Code = '{?filial?}' {?System.Environment.NewLine?}									        and e.ID = (select skuid from BarCode where Code = '{?codigobarra?}')

#### 005_jalrirennativedata/src/Pedido.cs:1735-1746 [sql]
select 
							'' as refnfe, 
							b1.code as tickettrocaorigem, 
							b1.name as filialtrocaorigem, 
							(select top 1 code from BarCode where SKUID = a.skuid) as codigo_barra 
						from retailorderitem a 
						join RetailOrder b on b.ID = a.RetailOrderID
						join object b1 on B1.id = b.id 
						where 
						b1.code = '{?pedido?}' 	and a.iscancelled = 0
							and a.qtty < 1

#### 005_jalrirennativedata/src/Pedido.cs:1772-1778 [sql]
select 
									coalesce(b.MinimumAmount, a.MinimumAllowed, 0) as VALOR_MINIMO
								from PaymentTerm a
								join Object a1 on a1.ID = a.id
								left join PaymentMethod b on b.PaymentTermID = a.ID
								left join Object b1 on b1.ID = b.id
								where a1.Code = '{?codPgto?}' or b1.Code = '{?tipoPgto?}'

#### 005_jalrirennativedata/src/Pedido.cs:1791-1798 [sql]
select coalesce(c.[PercentualDesconto], b.[Desconto.PercentualPadrao], 0)
	                from [COperacaoVendaCondicaoPagamentoPermitida] a (nolock)
		                join [COperacaoVenda] b (nolock) on a.[OperacaoVenda.ID] = b.[ID]
		                join [CCondicaoPagamento] c (nolock) on a.[CondicaoPagamento.ID] = c.[ID]
	                where a.[OperacaoVenda.Codigo] = '{?_manager.Config.CodOperacao?}' 
		                and a.[CondicaoPagamento.Codigo] = '{?_manager.Payment.CodPgto?}'

#### 005_jalrirennativedata/src/Pedido.cs:1816-1838 [sql]
select sum(a.Quantidade)
                        from (
                            select a1.[Quantidade]
                                from [CPosicaoEstoque] a1 
                                where a1.[Estoque.Filial.CodigoLoja] = '{?loja?}'
                                    and a1.[SKU.Produto.Codigo] = '{?sku?}'
                                    and a1.[SKU.Variante.Codigo] = '{?variante?}'
                                    and a1.[SKU.Posicao.Codigo] = '{?posicao?}'
                            union all
                            select a1.[Quantidade]
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null /* sem movimentação física de estoque */
		                            and a1.[PedidoVarejo.Filial.CodigoLoja] = '{?loja?}'
		                            and a1.[SKU.Produto.Codigo] = '{?sku?}'
		                            and a1.[SKU.Variante.Codigo] = '{?variante?}'
		                            and a1.[SKU.Posicao.Codigo] = '{?posicao?}'
		                            and a1.[IndicaCancelado] = 0
		                            and b1.Status = 1 /* Concluído */
		                            {?(v2 ? "and a1.[PedidoVarejo.Codigo] != `" + PedNumber + "`" : string.Empty)?}
                            ) a

#### 005_jalrirennativedata/src/Pedido.cs:1849-1851 [sql]
select LimiteNFCe from CEstado where Sigla = '{?uf?}'

#### 005_jalrirennativedata/src/PedidoItem.cs:206-217 [sql]
select coalesce(case when count(0) > 0 then 1 else 0 End, 0)
                            from [CItemPedidoVarejo] a (nolock)
                                join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.ID
                            where b.[Codigo] = '{0}'
	                            and b.[Filial.CodigoLoja] = '{1}'
	                            and a.[SKU.Produto.Codigo] = '{2}'
	                            and a.[SKU.Variante.Codigo] = '{3}'
	                            and a.[SKU.Posicao.Codigo] = '{4}'
                                and a.[IndicaTroca] = '{5}'
                                and a.[IndicaCancelado] = 0

#### 005_jalrirennativedata/src/PedidoItem.cs:238-244 [sql]
select coalesce(MAX(a.[Sequencia]) + 1, 1)
                        from [CItemPedidoVarejo] a (nolock)
                            join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                        where b.[Codigo] = '{?_manager.Pedido.PedNumber?}'
                            and b.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/PedidoProduto.cs:66-69 [sql]
select 
	                    [Ativo]
                        from [CProduto] a (nolock)
                        where a.[Codigo] = '{?EscapeSql(produto)?}'

#### 005_jalrirennativedata/src/PedidoProduto.cs:78-81 [sql]
select 
	                        a.[SKU.Produto.Codigo]
                            from [CCodigoBarra] a (nolock)
                                where a.[Codigo] = '{?EscapeSql(pBarra)?}'

#### 005_jalrirennativedata/src/PedidoProduto.cs:87-107 [sql]
select 
	                        [ID] = a.ID,	
	                        [CODIGO_BARRA] = a.[Codigo], 
	                        [PRODUTO_ID] = a.[SKU.Produto.ID],
	                        [PRODUTO] = a.[SKU.Produto.Codigo], 
	                        [DESC_PRODUTO] = a.[SKU.Produto.Nome], 
                            [VARIA_PRECO_COR] = case when a.[SKU.Produto.VariacaoPreco] in (1, 3) then 1 else 0 end,
                            [VARIA_PRECO_TAM] = case when a.[SKU.Produto.VariacaoPreco] in (2, 3) then 1 else 0 end,
                            [VARIA_CUSTO_COR] = case when a.[SKU.Produto.VariacaoCusto] in (1, 3) then 1 else 0 end,
                            [VARIA_CUSTO_TAM] = case when a.[SKU.Produto.VariacaoCusto] in (2, 3) then 1 else 0 end,
                            [PONTEIRO_PRECO_TAM] = a.[SKU.Produto.MapaPrecoPosicao],
	                        [COR_PRODUTO_ID] = a.[SKU.Variante.ID],
	                        [COR_PRODUTO] = a.[SKU.Variante.Codigo], 
	                        [DESC_COR_PRODUTO] = a.[SKU.Variante.Nome], 
	                        [POSICAO_ID] = a.[SKU.Posicao.ID],
	                        [GRADE] = a.[SKU.Posicao.Codigo], 
                            [DESC_GRADE] = a.[SKU.Posicao.Nome],
	                        [TAMANHO] = convert(int, a.[SKU.Posicao.Codigo]), 
	                        [INATIVO] = ~a.Ativo
                            from[CCodigoBarra] a (nolock)
                            where a.[Codigo] = '{?EscapeSql(pBarra)?}'

#### 005_jalrirennativedata/src/PedidoProduto.cs:127-149 [sql]
select 
	                        [ID] = a.ID,	
	                        [CODIGO_BARRA] = a.[Codigo], 
	                        [PRODUTO_ID] = a.[SKU.Produto.ID],
	                        [PRODUTO] = a.[SKU.Produto.Codigo], 
	                        [DESC_PRODUTO] = a.[SKU.Produto.Nome], 
                            [VARIA_PRECO_COR] = case when a.[SKU.Produto.VariacaoPreco] in (1, 3) then 1 else 0 end,
                            [VARIA_PRECO_TAM] = case when a.[SKU.Produto.VariacaoPreco] in (2, 3) then 1 else 0 end,
                            [VARIA_CUSTO_COR] = case when a.[SKU.Produto.VariacaoCusto] in (1, 3) then 1 else 0 end,
                            [VARIA_CUSTO_TAM] = case when a.[SKU.Produto.VariacaoCusto] in (2, 3) then 1 else 0 end,
                            [PONTEIRO_PRECO_TAM] = a.[SKU.Produto.MapaPrecoPosicao],
	                        [COR_PRODUTO_ID] = a.[SKU.Variante.ID],
	                        [COR_PRODUTO] = a.[SKU.Variante.Codigo], 
	                        [DESC_COR_PRODUTO] = a.[SKU.Variante.Nome], 
	                        [POSICAO_ID] = a.[SKU.Posicao.ID],
	                        [GRADE] = a.[SKU.Posicao.Codigo], 
                            [DESC_GRADE] = a.[SKU.Posicao.Nome],
	                        [TAMANHO] = convert(int, a.[SKU.Posicao.Codigo]), 
	                        [INATIVO] = ~a.Ativo
                            from [CCodigoBarra] a (nolock)
                            where a.[SKU.Produto.Codigo] = '{?EscapeSql(pProd)?}'
                                and a.[SKU.Variante.Codigo] = '{?EscapeSql(pCor)?}'

#### 005_jalrirennativedata/src/PedidoProduto.cs:168-191 [sql]
select 
	                        [ID] = a.ID,	
	                        [CODIGO_BARRA] = a.[Codigo], 
	                        [PRODUTO_ID] = a.[SKU.Produto.ID],
	                        [PRODUTO] = a.[SKU.Produto.Codigo], 
	                        [DESC_PRODUTO] = a.[SKU.Produto.Nome], 
                            [VARIA_PRECO_COR] = case when a.[SKU.Produto.VariacaoPreco] in (1, 3) then 1 else 0 end,
                            [VARIA_PRECO_TAM] = case when a.[SKU.Produto.VariacaoPreco] in (2, 3) then 1 else 0 end,
                            [VARIA_CUSTO_COR] = case when a.[SKU.Produto.VariacaoCusto] in (1, 3) then 1 else 0 end,
                            [VARIA_CUSTO_TAM] = case when a.[SKU.Produto.VariacaoCusto] in (2, 3) then 1 else 0 end,
                            [PONTEIRO_PRECO_TAM] = a.[SKU.Produto.MapaPrecoPosicao],
	                        [COR_PRODUTO_ID] = a.[SKU.Variante.ID],
	                        [COR_PRODUTO] = a.[SKU.Variante.Codigo], 
	                        [DESC_COR_PRODUTO] = a.[SKU.Variante.Nome], 
	                        [POSICAO_ID] = a.[SKU.Posicao.ID],
	                        [GRADE] = a.[SKU.Posicao.Codigo], 
                            [DESC_GRADE] = a.[SKU.Posicao.Nome],
	                        [TAMANHO] = convert(int, a.[SKU.Posicao.Codigo]), 
	                        [INATIVO] = ~a.Ativo
                            from [CCodigoBarra] a (nolock)
                            where a.[SKU.Produto.Codigo] = '{?EscapeSql(pProd)?}'
                                and a.[SKU.Variante.Codigo] = '{?EscapeSql(pCor)?}'
                                and a.[SKU.Posicao.Codigo] = '{?EscapeSql(pTam)?}'

#### 005_jalrirennativedata/src/PedidoProduto.cs:255-259 [sql]
select 
	                a.Codigo as Produto
                    from [CProduto] a
                    where a.Codigo = '{?EscapeSql(pProduto)?}'

#### 005_jalrirennativedata/src/PedidoProduto.cs:277-290 [sql]
select 
	                    [PRECO1] = a.[Preco1],
	                    [PRECO2] = a.[Preco2],
	                    [PRECO3] = a.[Preco3],
	                    [PRECO4] = a.[Preco4],
                        [MAPA_POSICAO_PRECO] = a.[Produto.MapaPrecoPosicao],
                        [VARIACAO_PRECO] = a.[Produto.VariacaoPreco],
                        [VARIACAO_CUSTO] = a.[Produto.VariacaoCusto],
	                    [DESCONTO] = a.[Promocao.PercentualDesconto],
                        [COR_PRODUTO] = a.[Variante.Codigo]
                        from [CPrecoProduto] a (nolock)
                        where a.[Produto.Codigo] = '{?EscapeSql(Produto)?}'
                            and a.[TabelaPreco.Codigo] = '{?EscapeSql(tabPreco)?}'

#### 005_jalrirennativedata/src/PedidoTotal.cs:40-51 [sql]
select
                        Qtde = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade else 0 end), 0), 
	                    QtdeTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) else 0 end), 0), 
	                    Total = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade * a.PrecoLiquido else 0 end), 0),
	                    TotalTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) * a.PrecoLiquido else 0 end), 0),
                        Acrescimo = b.ValorAcrescimo 
                        from [CItemPedidoVarejo] a (nolock)
						   left join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.ID 
                        where b.Codigo = '{?SqlText(_manager.Pedido.PedNumber)?}'
                            and b.[Filial.CodigoLoja] = '{?SqlText(_manager.Config.CodLoja)?}'
                            and a.IndicaCancelado = 0
                        group by  b.ValorAcrescimo

#### 005_jalrirennativedata/src/PedidoTotal.cs:89-100 [sql]
select
                        Qtde = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade else 0 end), 0), 
	                    QtdeTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) else 0 end), 0), 
	                    Total = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade * a.PrecoLiquido else 0 end), 0),
	                    TotalTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) * a.PrecoLiquido else 0 end), 0),
                        Acrescimo = b.ValorAcrescimo 
                        from [CItemPedidoVarejo] a (nolock)
						   left join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.ID 
                        where b.Codigo = '{?SqlText(_manager.Pedido.PedNumber)?}'
                            and b.[Filial.CodigoLoja] = '{?SqlText(_manager.Config.CodLoja)?}'
                            and a.IndicaCancelado = 0
                        group by  b.ValorAcrescimo

#### 005_jalrirennativedata/src/Preco.cs:58-77 [sql]
select 
	                    c1.code as codigo,
	                    c1.name as tabela,
	                    b1.code as produto,
                        d.code as corProduto,
	                    a.price1 as preco1,
	                    a.price2 as preco2,
	                    a.price3 as preco3,
	                    a.price4 as preco4,
	                    a.limitdiscount as limite_desconto,
	                    a.discount as promocao_desconto,
	                    b.PricePositionMap as ponteiro_preco_tam
                    from productprice a
                    join product b on b.id = a.productid
                    join object b1 on b1.id = b.id
                    join pricetable c on c.id = a.pricetableid
                    join object c1 on c1.id = c.id
                    left join productvariant d on d.id = a.productvariantid and d.ProductID = b.ID
                    left join gridofproductitem e on e.id = a.griditemid
                    where a.price1 > 0

#### 005_jalrirennativedata/src/Preco.cs:85-92 [sql]
select B.Code as COR_PRODUTO from Product A
                        inner join [Object] A1 on A.ID = A1.ID
                        inner join ProductVariant B on A.ID = B.ProductID
                        --inner join ProductPrice C on A.ID = C.ProductID and B.ID = C.ProductVariantID
                        --inner join PriceTable D on D.ID = C.PriceTableID
                        --inner join [Object] D1 on D.ID = D1.ID
                        where A1.Code = '{0}'

#### 005_jalrirennativedata/src/Preco.cs:107-107 [sql]
select * from ({0}) subwhere where {1}

#### 005_jalrirennativedata/src/Preco.cs:121-121 [sql]
select * from ({0}) subwhere where {1}

#### 005_jalrirennativedata/src/Preco.cs:129-129 [sql]
select * from ({0}) subwhere where codigo = '{1}' and produto = '{2}'

#### 005_jalrirennativedata/src/Produto.cs:51-51 [sql]
select * from CTipoProduto

#### 005_jalrirennativedata/src/Produto.cs:59-59 [sql]
select * from CVarianteBasica

#### 005_jalrirennativedata/src/Produto.cs:181-183 [sql]
select *
                        from [CProduto] a (nolock)

#### 005_jalrirennativedata/src/Produto.cs:190-192 [sql]
select *
                        from [CEstoque] a (nolock)

#### 005_jalrirennativedata/src/Produto.cs:298-298 [sql]
select * from ({0}) as subwhere where {1}

#### 005_jalrirennativedata/src/Produto.cs:304-325 [sql]
select 
	                b.[InicioEm] as data,
	                a.[SKU.Produto.Codigo] as produto,	
	                a.[Quantidade] as qtde
                    from [CItemPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                    where year(b.[InicioEm]) = '{0}'
                        and a.[SKU.Produto.Codigo] = '{1}'
                        and b.[VendaVarejo.ID] is null

                    union all

                    select 
	                    b.[InicioEm] as data,
	                    a.[SKU.Produto.Codigo] as produto,	
	                    a.[Quantidade] as qtde
                    from [CItemVendaVarejo] a (nolock)
                        join [CVendaVarejo] b (nolock) on a.[VendaVarejo.ID] = b.[ID]
                    where year(b.[InicioEm]) = '{2}'
                        and a.[SKU.Produto.Codigo] = '{3}'

#### 005_jalrirennativedata/src/Produto.cs:377-377 [sql]
select * from ({0}) as subwhere where {1}

#### 005_jalrirennativedata/src/Produto.cs:383-383 [sql]
select * from (select *
                        from [CProduto] a (nolock)
                    ) as subitem where [Codigo] LIke '{?EscapeSql(codigo)?}%'

#### 005_jalrirennativedata/src/Produto.cs:392-392 [sql]
select * from (select *
                        from[CProduto] a(nolock)
                    ) as subitem where[Codigo] = '{?EscapeSql(codigo)?}'

#### 005_jalrirennativedata/src/Produto.cs:408-408 [sql]
select count(0) from ({0}) as subcount

#### 005_jalrirennativedata/src/Produto.cs:413-417 [sql]
select *
                    from [CVariante] a (nolock)
                    where a.[Produto.Codigo] = '{?EscapeSql(produto)?}'

#### 005_jalrirennativedata/src/Produto.cs:433-437 [sql]
select Top(1) *
                    from [CVarianteBasica] a (nolock)
                    where a.[Nome] = '{?EscapeSql(nomeCor)?}'

#### 005_jalrirennativedata/src/Produto.cs:452-458 [sql]
select top(1) *
                    from [CCodigoBarra] (nolock)
                    where [SKU.Produto.Codigo] = '{?EscapeSql(produto)?}' 
                        and [SKU.Variante.Codigo] = '{?EscapeSql(cor)?}' 
                        and [SKU.Posicao.Codigo] = '{?EscapeSql(tamanho)?}'

#### 005_jalrirennativedata/src/Produto.cs:483-487 [sql]
select *
                    from [CCodigoBarra] (nolock)
                    where [SKU.Produto.Codigo] = '{?EscapeSql(produto)?}'

#### 005_jalrirennativedata/src/Produto.cs:511-514 [sql]
select TOP(1) f.Url  as URL from CProduto p Join ProductMedia (nolock) pm on p.ID = pm.ProductID
               join [File] f on f.ID = pm.MediaID where p.ID = '{0}'

#### 005_jalrirennativedata/src/Produto.cs:522-526 [sql]
select top(1) *
                    from [CCodigoBarra] (nolock)
                    where [Codigo] = '{?EscapeSql(codigoBarra)?}'

#### 005_jalrirennativedata/src/Produto.cs:554-558 [sql]
select top(1) *
                    from [CCodigoBarra] (nolock)
                    where [SKU.Produto.Codigo] = '{?EscapeSql(produto)?}'

#### 005_jalrirennativedata/src/Produto.cs:587-594 [sql]
select top(1) cp.[Fabricacao.ReferenciaFabricante],*
                    from [CCodigoBarra] cc (nolock)
					join CProduto cp on cp.ID =  cc.[SKU.Produto.ID]
                    where cc.[Codigo] = '{?EscapeSql(codigoBarra)?}' 
                        or cc.[SKU.Produto.Codigo] = '{?EscapeSql(codigoBarra)?}'

#### 005_jalrirennativedata/src/Produto.cs:645-651 [sql]
select a.* from [CItemPedidoVarejo] a
                                    join [RetailOrder] b on a.[PedidoVarejo.ID] = b.[ID]
                                    join [CashRegister] c on b.CashRegisterID = c.ID
	                                where 
		                                a.[PedidoVarejo.Filial.CodigoLoja] = '{0}' and
                                        b.[RetailTicketID] is not null
                                        {1}

#### 005_jalrirennativedata/src/Produto.cs:679-693 [sql]
select [SKU.Produto.Codigo],
                                                [SKU.Produto.Nome], 
		                                        [SKU.Produto.Tipo.Nome], 
		                                        [SKU.Produto.Grupo.Nome], 
		                                        [SKU.Produto.SubGrupo.Nome], 
		                                        [SKU.Produto.Colecao.Codigo], 
		                                        [SKU.Produto.Colecao.Nome], 
		                                        [SKU.Posicao.Nome], 
		                                        [SKU.Produto.Linha.Nome], 
                                                [SKU.Produto.Marca.Nome],
		                                        sum(sub.Quantidade) as quantidade,
		                                        max(sub.PrecoUnitario) as valorUnitario,
		                                        sum(sub.ValorTotal) as total
                                                from ({0}) as sub
			                                           group by [SKU.Produto.Codigo], [SKU.Produto.Nome], [SKU.Produto.Tipo.Nome], [SKU.Produto.Grupo.Nome], [SKU.Produto.SubGrupo.Nome], [SKU.Produto.Colecao.Codigo], [SKU.Produto.Colecao.Nome], [SKU.Posicao.Nome], [SKU.Produto.Linha.Nome], [SKU.Produto.Marca.Nome]

#### 005_jalrirennativedata/src/Produto.cs:758-764 [sql]
select isnull(sum(isnull(Quantidade, 0)),0) from (select a.Quantidade,[Transito.Destinatario.CodigoLoja], codigo [Produto.Codigo], nome [Produto.Nome],[Tipo.Nome] [Produto.Tipo.Nome],
					[Grupo.Nome] [Produto.Grupo.Nome], [Subgrupo.Nome] [Produto.Subgrupo.Nome], [Colecao.Nome] [Produto.Colecao.Nome],
					[Linha.Nome] [Produto.Linha.Nome], [Marca.Nome] [Produto.Marca.Nome],
					[Grade.Nome] [Produto.Grade.Nome]
                        from CItemTransito a (nolock)
						left join CProduto b on a.[Produto.ID] = b.ID
                    ) as subwhere  where 1=1

#### 005_jalrirennativedata/src/Produto.cs:856-856 [sql]
select Id from CSKU where [Produto.Codigo] = '{?EscapeSql(produto)?}' and [Variante.Codigo] = '{?EscapeSql(variante)?}' and [Posicao.Codigo] = '{?EscapeSql(posicao)?}'

#### 005_jalrirennativedata/src/Produto.cs:864-864 [sql]
select top(10) * from CProduto where [Fabricacao.ReferenciaFabricante] Like '%{?EscapeSql(codigo)?}%'

#### 005_jalrirennativedata/src/Produto.cs:874-874 [sql]
select top(10) * from CProduto where [Fabricacao.ReferenciaFabricante] = '{?EscapeSql(codigo)?}'

#### 005_jalrirennativedata/src/Reserva.cs:30-73 [sql]
select 
	                        a.id, 
                            a1.code as numero_reserva, 
                            b1.code as codigo_loja, 
                            b1.name as filial, 
                            b2.federalidentity as cnpj_filial,
                            c1.code as codigo_cliente, 
                            c1.name as cliente_varejo, 
                            c2.federalidentity as cpf_cliente, 
                            c2.email,
                            a.starton as emissao, 
                            a.returnon as previsao_retorno, 
                            a.finishon as encerramento, 
                            a.totalqtty as qtde_total, 
                            a.totalamount as valor_total, 
                            a.notes as obs,
                            case when a.sendinginvoiceid is not null then 0 else 1 end as gerencial, 
                            d1.code as numero_nf, 
                            e1.code as serie_nf,
                            a.responsible as responsavel, 
                            f1.code as numero_nf_retorno, 
                            g1.code as serie_nf_retorno, 
                            i1.code as vendedor
                        from consignment a
                        join object a1 on a1.id = a.id
                        join businessunit b on b.id = a.businessunitid
                        join object b1 on b1.id = b.id
                        join businesspartner b2 on b2.id = b.id
                        join customer c on c.id = a.customerid
                        join object c1 on c1.id = c.id
                        join contact c2 on c2.id = c.id
                        left join invoice d on d.id = a.sendinginvoiceid
                        left join object d1 on d1.id = d.id
                        left join invoiceserie e on e.id = d.invoiceserieid
                        left join object e1 on e1.id = e.id
                        left join invoice f on f.id = a.returninvoiceid
                        left join object f1 on f1.id = f.id
                        left join invoiceserie g on g.id = f.invoiceserieid
                        left join object g1 on g1.id = g.id
                        join consignmenttype h on h.id = a.consignmenttypeid
                        join seller i on i.id = a.sellerid
                        join object i1 on i1.id = i.id
                        where b1.code = '{0}' and h.typecode = 1

#### 005_jalrirennativedata/src/Reserva.cs:123-123 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Reserva.cs:213-213 [sql]
select id as codigo_reserva, description as tipo_reserva from consignmenttype where typecode = 1

#### 005_jalrirennativedata/src/Reserva.cs:278-278 [sql]
select a.id from businessunit a join object a1 on a1.id = a.id where code = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Reserva.cs:279-279 [sql]
select id from consignmenttype a where typecode = '{0}'

#### 005_jalrirennativedata/src/Reserva.cs:280-280 [sql]
select a.id from PriceTable a join object a1 on a1.id = a.id where code = '{?reserva.TabelaPreco.Codigo?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/Reserva.cs:312-316 [sql]
select a.ID from ProductVariant a
                                            join Product b on b.id = a.ProductID
                                            join Object b1 on b1.id = b.ID
                                            where b1.Code = '{?itReservaItem.Produto.Codigo?.Replace("`", "``")?}' and a.Code = '{?itReservaItem.CorProduto.Codigo?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/Reserva.cs:317-322 [sql]
select a.id
                                        from sku a
                                        join GridOfProductItem b on b.ID = a.GridOfProductItemID
                                        where a.ProductVariantID = '{?codProductVariant?.Replace("`", "``")?}'
                                        and b.Name = '{?itTamanho.Tamanho.Nome?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/Reserva.cs:347-395 [sql]
select 
	                            a.id, 
                                a1.code as numero_reserva, 
                                b1.code as codigo_loja, 
                                b1.name as filial, 
                                b2.federalidentity as cnpj_filial,
                                c1.code as codigo_cliente, 
                                c1.name as cliente_varejo, 
                                c2.federalidentity as cpf_cliente, 
                                c2.email,
                                a.starton as emissao, 
                                a.returnon as previsao_retorno, 
                                a.finishon as encerramento, 
                                a.totalqtty as qtde_total, 
                                a.totalamount as valor_total, 
                                a.notes as obs,
                                case when a.sendinginvoiceid is not null then 0 else 1 end as gerencial, 
                                d1.code as numero_nf, 
                                e1.code as serie_nf,
                                a.responsible as responsavel, 
                                f1.code as numero_nf_retorno, 
                                g1.code as serie_nf_retorno, 
                                i1.code as vendedor,
                                j1.code as codigo_tab_preco, 
                                h.id as codigo_reserva, 
                                h.description as tipo_reserva
                            from consignment a
                            join object a1 on a1.id = a.id
                            join businessunit b on b.id = a.businessunitid
                            join object b1 on b1.id = b.id
                            join businesspartner b2 on b2.id = b.id
                            join customer c on c.id = a.customerid
                            join object c1 on c1.id = c.id
                            join contact c2 on c2.id = c.id
                            left join invoice d on d.id = a.sendinginvoiceid
                            left join object d1 on d1.id = d.id
                            left join invoiceserie e on e.id = d.invoiceserieid
                            left join object e1 on e1.id = e.id
                            left join invoice f on f.id = a.returninvoiceid
                            left join object f1 on f1.id = f.id
                            left join invoiceserie g on g.id = f.invoiceserieid
                            left join object g1 on g1.id = g.id
                            join consignmenttype h on h.id = a.consignmenttypeid
                            join seller i on i.id = a.sellerid
                            join object i1 on i1.id = i.id
                            join PriceTable j on j.ID = a.PriceTableID
                            join object j1 on j1.id = j.id
                            where b1.code = '{0}' and a1.code = '{1}'

#### 005_jalrirennativedata/src/Reserva.cs:409-429 [sql]
select 
                        e1.code as produto,
                        d.code as cor_produto,
                        d.name as desc_cor_produto,
                        c.unitprice as preco1,
                        null as preco2,
                        null as preco3,
                        null as preco4,
                        null as qtde_saida,
                        c.unitprice as valor
                    from consignment a
                    join object a1 on a1.id = a.id
                    join businessunit b on b.id = a.businessunitid
                    join object b1 on b1.id = b.id
                    join consignmentitem c on c.consignmentid = a.id
                    join productvariant d on d.id = c.productvariantid
                    join product e on e.id = d.productid
                    join object e1 on e1.id = e.id
                    where b1.code = '{0}' and a1.code = '{1}'

#### 005_jalrirennativedata/src/Reserva.cs:461-479 [sql]
select 
                                h.Name as nome, h.Code as posicao, c.Quantity as quantidade
                            from 
                                consignment a
                                join object a1 on a1.id = a.id
                                join businessunit b on b.id = a.businessunitid
                                join object b1 on b1.id = b.id
                                join consignmentitem c on c.consignmentid = a.ID
                                join SKU d on d.ID = c.SKUID
                                join ProductVariant e on e.ID = d.ProductVariantID
                                join product f on f.id = d.ProductID
                                join object f1 on f1.ID = f.ID
                                join GridOfProductItem h on h.ID = d.GridOfProductItemID
                            where b1.code = '{?_manager.Config.CodLoja?}'
                            and a1.Code = '{?codigo?.Replace("`", "``")?}'		           
                            and f1.code = '{?produto?.Replace("`", "``")?}'		           
                            and e.Code = '{?cor_produto?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/Reserva.cs:529-535 [sql]
select 
	                                    a.id
                                    from consignment a
                                    join object a1 on a1.id = a.id
                                    join businessunit b on b.id = a.businessunitid
                                    join object b1 on b1.id = b.id
                                    where b1.code = '{0}' and a1.code = '{1}'

#### 005_jalrirennativedata/src/Reserva.cs:539-539 [sql]
select a.notes from consignment a where a.id = '{0}'

#### 005_jalrirennativedata/src/Reserva.cs:559-565 [sql]
select 
	                                    a.id
                                    from consignment a
                                    join object a1 on a1.id = a.id
                                    join businessunit b on b.id = a.businessunitid
                                    join object b1 on b1.id = b.id
                                    where b1.code = '{0}' and a1.code = '{1}'

#### 005_jalrirennativedata/src/Reserva.cs:569-569 [sql]
select a.notes from consignment a where a.id = '{0}'

#### 005_jalrirennativedata/src/Saida.cs:122-148 [sql]
select 
	                        A1.Code AS Produto, 
	                        B.Code  AS Cor,
	                        D.Name  AS Nome, 
	                        D.Code  AS Posicao,
	                        Quantidade = ISNULL(X.Qtty, 0)
                        from Product A
	                        inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                        inner join ProductVariant B (NOLOCK) on A.ID = B.ProductID
	                        inner join SKU C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                        inner join GridOfProductItem D (NOLOCK) on D.ID = C.GridOfProductItemID
	                        left join (
                                    select 
	                                    E.SKUID, E.Qtty
                                    from Product A
	                                    inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                                    inner join [ProductVariant] B (NOLOCK) on A.ID = B.ProductID
	                                    inner join [SKU] C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                                    inner join [GridOfProductItem] D (NOLOCK) on D.ID = C.GridOfProductItemID
	                                    left join  [SaleInvoiceSKU] E (NOLOCK) on E.SKUID = C.ID
	                                    left join  [SaleInvoiceitem] F (NOLOCK) on E.SaleInvoiceItemID = F.ID
	                                    left join  [SaleInvoice] G (NOLOCK) on F.SaleInvoiceID = G.ID
	                                    left join  [Object] G1 (NOLOCK) on G1.id = G.ID
                                    where G1.Code = '{0}' and A1.Code = '{1}' and B.Code = '{2}'
	                        ) X on C.ID = X.SKUID
                        where A1.Code = '{1}' and B.Code = '{2}'

#### 005_jalrirennativedata/src/Saida.cs:211-237 [sql]
select 
	                        A1.Code AS Produto, 
	                        B.Code  AS Cor,
	                        D.Name  AS Nome, 
	                        D.Code  AS Posicao,
	                        Quantidade = ISNULL(X.Qtty, 0)
                        from Product A
	                        inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                        inner join ProductVariant B (NOLOCK) on A.ID = B.ProductID
	                        inner join SKU C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                        inner join GridOfProductItem D (NOLOCK) on D.ID = C.GridOfProductItemID
	                        left join (
                                    select 
	                                    E.SKUID, E.Qtty
                                    from Product A
	                                    inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                                    inner join ProductVariant B (NOLOCK) on A.ID = B.ProductID
	                                    inner join SKU C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                                    inner join GridOfProductItem D (NOLOCK) on D.ID = C.GridOfProductItemID
	                                    left join SaleInvoiceSKUOrigin E (NOLOCK) on E.SKUID = C.ID
	                                    left join SaleInvoiceitemOrigin F (NOLOCK) on E.SaleInvoiceItemOriginID = F.ID
	                                    left join SaleInvoice G (NOLOCK) on F.InvoiceID = G.ID
	                                    left join [Object] G1 (NOLOCK) on G1.id = G.ID
                                    where G1.Code = '{0}' and A1.Code = '{1}' and B.Code = '{2}'
	                        ) X on C.ID = X.SKUID
                        where A1.Code = '{1}' and B.Code = '{2}'

#### 005_jalrirennativedata/src/Saida.cs:265-318 [sql]
select 
			            ROMANEIO_PRODUTO = codigo, 
                        CODIGO_FILIAL = [Emitente.empresa.codigo],
                        FILIAL = [Emitente.empresa.nome],  
                        INDICA_DEVOLUCAO = [IndicaDevolucao],
                        CODIGO_FILIAL_DESTINO = CASE WHEN [IndicaDevolucao] = 0 THEN [Destinatario.Codigo] ELSE NULL END,
                        FILIAL_DESTINO = CASE WHEN [IndicaDevolucao] = 0 THEN [Destinatario.Nome] ELSE NULL END, 
		                COD_FORNECEDOR_DEVOLUCAO = CASE WHEN [IndicaDevolucao] = 1 THEN [Destinatario.Codigo] ELSE NULL END,
		                FORNECEDOR_DEVOLUCAO = CASE WHEN [IndicaDevolucao] = 1 THEN [Destinatario.Nome] ELSE NULL END,
                        CODIGO_TAB_PRECO = [TabelaPreco.Codigo], 
                        TABELA_PRECO = [TabelaPreco.Nome],
                        TIPO_ENTRADA_SAIDA = [TipoEntradaSaida.Codigo], 
                        DESC_TIPO_ENTRADA_SAIDA = [TipoEntradaSaida.Descricao],
                        NUMERO_NF_TRANSFERENCIA = [NotaFiscal.Codigo], 
                        ROMANEIO_NF_SAIDA = [Romaneio.Codigo],  
                        FORNECEDOR = '', 
                        RESPONSAVEL = [Responsavel], 
                        EMISSAO = [emissao], 
                        DATA_SAIDA = [modificadoem],  
                        OBS = [descricao], 
                        ENTRADA_CONFERIDA = CASE WHEN [Status] = '3' THEN 1 ELSE 0 END, 
                        ENTRADA_SEM_PRODUTOS = 0, 
                        QTDE_TOTAL = [quantidade], 
                        VALOR_TOTAL = [valortotal], 
                        FATOR_PRECO = 0, 
                        STATUS_TRANSITO = null, 
                        QTDE_NAO_CONFERIDA = 0, 
                        VALOR_NAO_CONFERIDO = 0, 
                        ENTRADA_POR = 0, 
                        CGC_FORNECEDOR = '', 
                        PEDIDO_STATUS_LOJA = 0, 
                        DATA_BAIXA_PEDIDO = [modificadoem], 
                        SAIDA_ENCERRADA = CASE WHEN STATUS = '2' THEN 1 ELSE 0 END, 
                        SAIDA_CANCELADA = CASE WHEN STATUS = '1' THEN 1 ELSE 0 END,
                        DATA_PARA_TRANSFERENCIA = [modificadoem],
                        SUGESTAO_TRANSFERENCIA = [modificadoem],
                        SERIE_NF = [NotaFiscal.Serie.Codigo], 
                        TABELA = [tabelapreco.codigo], 
                        DESC_SERIE_NF = '', 
                        ESPECIE_SERIE = '', 
                        DESC_ESPECIE_SERIE = '', 
                        NUMERO_MODELO_FISCAL = '',
                        CHAVE_NFE = [NotaFiscal.Sefaz.Chave],
                        COD_CLIFOR = '', 
                        RAZAO_SOCIAL = '', 
                        STATUS
                        --when a.Cancelled = 1	then 1 --cancelada
                        --when a.Closed = 1		then 2 --encerrada
                        --when a.Checked = 1		then 3 --conferida
                        --else 0                         --pendente
                        --end
                    from [CSaida]
		            where [Emitente.Empresa.Codigo] = '{0}' and  (case when [Romaneio.ID] is  null and [NotaFiscal.Sefaz.Status] = 5 then 0 else 1 end) = 1

#### 005_jalrirennativedata/src/Saida.cs:324-344 [sql]
SELECT 
	                A1.Code AS ROMANEIO_PRODUTO, 
                    B1.Name AS FILIAL, 
                    F1.Code AS PRODUTO, 
                    F1.Name AS DESC_PRODUTO,
                    E.Code AS COR_PRODUTO, 
                    C.Qtty AS QTDE_SAIDA, 
                    C.UnitPrice1 AS PRECO1, 
                    C.UnitPrice2 AS PRECO2, 
                    C.UnitPrice3 AS PRECO3, 
                    C.UnitPrice4 AS PRECO4, 
                    C.UnitPrice1 * C.Qtty AS VALOR
                FROM SaleInvoice A (NOLOCK)
	                INNER JOIN [Object] A1 (NOLOCK) ON A1.ID = A.ID
	                INNER JOIN BusinessUnit B (NOLOCK) ON B.ID = A.BusinessUnitOriginID
                    INNER JOIN [Object] B1 (NOLOCK) ON B1.ID = B.ID
	                INNER JOIN SaleInvoiceItem C (NOLOCK) ON A.ID = C.SaleInvoiceID
	                INNER JOIN ProductVariant E (NOLOCK) ON E.ID = C.ProductVariantID
                    INNER JOIN Product F (NOLOCK) ON F.ID = C.ProductID
	                INNER JOIN [Object] F1 (NOLOCK) ON F1.ID = F.ID
                WHERE B1.Code = '{0}' AND A1.Code = '{1}'

#### 005_jalrirennativedata/src/Saida.cs:349-372 [sql]
SELECT 
	                A1.Code AS ROMANEIO_PRODUTO, 
	                PI1.Code AS ROMANEIO_PRODUTO_ENTRADA,
                    B1.Name AS FILIAL, 
                    F1.Code AS PRODUTO,
                    F1.Name AS DESC_PRODUTO,
                    E.Code AS COR_PRODUTO, 
                    C.Qtty AS QTDE_ENTRADA, 
                    C.UnitPrice AS PRECO1, 
                    C.UnitPrice AS PRECO2, 
                    C.UnitPrice AS PRECO3, 
                    C.UnitPrice AS PRECO4, 
                    C.UnitPrice * C.Qtty AS VALOR
                FROM SaleInvoice A
	                INNER JOIN [Object] A1 ON A1.ID = A.ID
	                INNER JOIN BusinessUnit B ON B.ID = A.BusinessUnitOriginID
                    INNER JOIN [Object] B1 ON B1.ID = B.ID
	                INNER JOIN SaleInvoiceItemOrigin C ON A.ID = C.InvoiceID
	                INNER JOIN PurchaseInvoice [PI] ON [PI].ID = C.PurchaseInvoiceID
	                INNER JOIN [Object] PI1 ON PI1.ID = [PI].ID
	                INNER JOIN ProductVariant E ON E.ID = C.ProductVariantID
                    INNER JOIN Product F ON F.ID = C.ProductID
	                INNER JOIN [Object] F1 ON F1.ID = F.ID
                WHERE B1.Code = '{0}' AND A1.Code = '{1}'

#### 005_jalrirennativedata/src/Saida.cs:395-395 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Saida.cs:420-420 [sql]
select * from ({0}) as sw where ROMANEIO_PRODUTO = '{1}'

#### 005_jalrirennativedata/src/Saida.cs:428-428 [sql]
select * from ({?Query?}) as sw where [NUMERO_NF_TRANSFERENCIA] = '{?Sql(numero)?}' and [SERIE_NF] = '{?Sql(serie)?}'

#### 005_jalrirennativedata/src/Saida.cs:435-435 [sql]
select * from ({0}) as sub order by EMISSAO desc

#### 005_jalrirennativedata/src/Saida.cs:449-449 [sql]
select * from ({0}) as so

#### 005_jalrirennativedata/src/Saida.cs:456-456 [sql]
select count(0) from ({0}) as sc

#### 005_jalrirennativedata/src/Saida.cs:463-463 [sql]
select * from ({0}) as sw where SAIDA_ENCERRADA = 0 and SAIDA_CANCELADA = 0

#### 005_jalrirennativedata/src/Saida.cs:852-852 [sql]
SELECT A.StockIOID FROM SaleInvoice A INNER JOIN [Object] A1 on A1.ID = A.ID WHERE A1.Code = '{?Sql(codigo)?}'

#### 005_jalrirennativedata/src/Saida.cs:888-888 [sql]
select ID from CSaida where Codigo = '{?Sql(romaneio)?}'

#### 005_jalrirennativedata/src/Saida.cs:896-896 [sql]
select [Empresa.ID] from CTransportadora where [Empresa.Codigo] = '{?Sql(transportadora.Codigo)?}'

#### 005_jalrirennativedata/src/Serie.cs:41-44 [sql]
select a.* 
                        from [CSerieNF] a (nolock)

#### 005_jalrirennativedata/src/Serie.cs:55-55 [sql]
select * from ({?sql?}) as sw where {?and.Substring(5)?}

#### 005_jalrirennativedata/src/Serie.cs:62-62 [sql]
select * from ({?Query?}) as sw where Codigo = '{?codigo?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/Serie.cs:69-69 [sql]
select * from ({?Query?}) as sub order by Codigo

#### 005_jalrirennativedata/src/Serie.cs:75-75 [sql]
select * from ({?GetQueryAll(chaves, codigoEspecie)?}) as sub order by Codigo

#### 005_jalrirennativedata/src/Serie.cs:88-88 [sql]
select count(0) from ({?GetQueryAll(chaves, codigoEspecie)?}) as sc

#### 005_jalrirennativedata/src/Shipay.cs:186-197 [sql]
select 
            *,
            cf.CodigoLoja,
			cv.Codigo Pedido,
            cve.[Contato.Codigo] Operador,
			sh.CarteiraDigital Wallet,
            t.Codigo Terminal
            from Pay as sh  
			join CVendaVarejo (nolock) as cv on cv.[PedidoVarejo.ID] =  sh.[PedidoVarejo.ID] and sh.Status = '1'
            join CVendedor as cve on cve.[Contato.ID] =  SH.[Vendador.Contato.ID]
            LEFT join CTerminal as t on sh.[Terminal.ID]  = t.ID     
			join CFilial as  cf  on cf.[Empresa.ID] = sh.[Filial.Empresa.ID] and cv.Codigo  =  '{?Escape(ticket)?}'

#### 005_jalrirennativedata/src/Shipay.cs:225-230 [sql]
SELECT TOP 1  ISNULL(Pay.STATUS,'-1')
                                    FROM Pay  		 
                                     JOIN     CPedidoVarejo  as  cpv on cpv.ID =Pay.[PedidoVarejo.ID]								 
	         					     JOIN     CFilial  as  cf on cf.[Empresa.ID] = Pay.[Filial.Empresa.ID]
	         						Where   cpv.Codigo = '{?Escape(pedido)?}' and cf.CodigoLoja =  '{?Escape(filialOrigem)?}'
                                    AND  Pay.STATUS = '1'

#### 005_jalrirennativedata/src/Shipay.cs:269-280 [sql]
select 
            *,
            cf.CodigoLoja,
			cv.Codigo Pedido,
            sh.CarteiraDigital Wallet,
            cve.[Contato.Codigo] Operador,
            t.Codigo Terminal
            from Pay as sh  
			LEFT join CPedidoVarejo (nolock) as cv on sh.[PedidoVarejo.ID] =cv.[ID] 
            LEFT join CVendedor as cve on   SH.[Vendador.Contato.ID] =cve.[Contato.ID] 
            LEFT join CTerminal as t on sh.[Terminal.ID]  = t.ID 
			LEFT join CFilial as  cf  on sh.[Filial.Empresa.ID] = cf.[Empresa.ID]    WHERE sh.STATUS = '0' and    cv.Codigo  = '{?Escape(pedido)?}'   AND cf.[Empresa.Codigo]= '{?Escape(codigofilial)?}'

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:46-60 [sql]
select 
	                        a1.code as sugestao_transferencia,
	                        a.date as emissao, 
	                        a1.name as desc_sugestao,
	                        a2.name as responsavel,
	                        a.limit as data_limite_efetivacao,
	                        a.notes as obs,
	                        '' as status_sugestao
                        from suggestiontransfer a
                        join object a1 on a1.id = a.id
                        left join object a2 on a1.id = a1.createdbyid
                        join SuggestionTransferItem b on b.SuggestionTransferID = a.ID 
                        join businessunit c on c.id = b.BusinessUnitID 
                        join Object c1 on c1.ID = c.id
                        where c1.Code = '{0}'

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:69-102 [sql]
select 
	                    a1.code as sugestao_transferencia,
	                    a1.name as desc_sugestao,
	                    a.date as emissao, 
	                    a2.name as responsavel,
	                    a.limit as data_limite_efetivacao,
	                    c1.name as filial,
	                    c1.code as codigo_filial,
	                    d1.name as filial_destino,
	                    d1.code as codigo_filial_destino,
	                    g1.code as produto,
						g1.name as desc_produto,
	                    f.Code as cor_produto,
	                    b.Quantity as qtde,
	                    0 as status_sugestao,
	                    b.FromStore as lancado_loja,
	                    h1.code as romaneio_produto,
	                    a.Date as data_emissao_saida
                    from suggestiontransfer a
                    join object a1 on a1.id = a.id
                    left join object a2 on a1.id = a1.createdbyid
                    join suggestiontransferitem b on b.suggestiontransferid = a.id 
                    join businessunit c on c.id = b.businessunitid 
                    join object c1 on c1.id = c.id
                    join businessunit d on d.id = b.DestinationBusinessUnitID
                    join object d1 on d1.id = d.id
                    join sku e on e.id = b.skuid
                    join productvariant f on f.id = e.productvariantid
                    join product g on g.id = e.productid
                    join object g1 on g1.id = g.id
                    left join StockIO h on h.ID = b.StockIOID
                    left join object h1 on h1.id = h.id
                    where c1.code = '{0}'

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:129-129 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:136-136 [sql]
select * from ({0}) as sw where SUGESTAO_TRANSFERENCIA = '{1}'

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:143-143 [sql]
select * from ({0}) as sub order by EMISSAO desc

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:164-164 [sql]
select count(0) from ({0}) as sc

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:171-171 [sql]
select * from ({0}) as sub where LANCADO_LOJA = 0 and QTDE > 0 and coalesce(DATA_LIMITE_EFETIVACAO, '2079-01-01') >= '{1}'

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:216-238 [sql]
select 
	                            i.name AS nome, i.Code as posicao, j.Qtty as quantidade
                            from suggestiontransfer a
	                            join object a1 on a1.id = a.id
	                            left join object a2 on a1.id = a1.createdbyid
	                            join suggestiontransferitem b on b.suggestiontransferid = a.id 
	                            join businessunit c on c.id = b.businessunitid 
	                            join object c1 on c1.id = c.id
	                            join businessunit d on d.id = b.DestinationBusinessUnitID
	                            join object d1 on d1.id = d.id
	                            join SuggestionTransferSKU j on j.suggestiontransferitemID = b.ID
	                            join sku e on e.id = j.skuid
	                            join productvariant f on f.id = e.productvariantid
	                            join product g on g.id = e.productid
	                            join object g1 on g1.id = g.id
	                            left join StockIO h on h.ID = b.StockIOID
	                            left join object h1 on h1.id = h.id
	                            join GridOfProductItem i on i.ID = e.GridOfProductItemID
                            where c1.code = '{?_manager.Config.CodLoja?}'
                            and a1.Code = '{?EscapeSql(aux.SugestaoTransferencia.Codigo)?}'
                            and g1.code = '{?EscapeSql(aux.Produto.Codigo)?}'
                            and f.Code = '{?EscapeSql(aux.CorProduto.Codigo)?}'

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:265-265 [sql]
select * from ({0}) as sw where SUGESTAO_TRANSFERENCIA = '{1}'

#### 005_jalrirennativedata/src/SugestaoTransferencia.cs:306-328 [sql]
select 
	                            i.name AS nome, i.Code as posicao, j.Qtty as quantidade
                            from suggestiontransfer a
	                            join object a1 on a1.id = a.id
	                            left join object a2 on a1.id = a1.createdbyid
	                            join suggestiontransferitem b on b.suggestiontransferid = a.id 
	                            join businessunit c on c.id = b.businessunitid 
	                            join object c1 on c1.id = c.id
	                            join businessunit d on d.id = b.DestinationBusinessUnitID
	                            join object d1 on d1.id = d.id
	                            join SuggestionTransferSKU j on j.suggestiontransferitemID = b.ID
	                            join sku e on e.id = j.skuid
	                            join productvariant f on f.id = e.productvariantid
	                            join product g on g.id = e.productid
	                            join object g1 on g1.id = g.id
	                            left join StockIO h on h.ID = b.StockIOID
	                            left join object h1 on h1.id = h.id
	                            join GridOfProductItem i on i.ID = e.GridOfProductItemID
                            where c1.code = '{?_manager.Config.CodLoja?}'
                            and a1.Code = '{?EscapeSql(aux.SugestaoTransferencia.Codigo)?}'
                            and g1.code = '{?EscapeSql(aux.Produto.Codigo)?}'
                            and f.Code = '{?EscapeSql(aux.CorProduto.Codigo)?}'

#### 005_jalrirennativedata/src/TEF.cs:73-77 [sql]
select *
                    from [CFilaTef] a (nolock)
                    where id = '{?EscapeSql(id)?}'

#### 005_jalrirennativedata/src/TEF.cs:97-103 [sql]
select *
                    from [CFilaTef] a (nolock)
                    where a.Processado = 0 
                        and a.[Filial.CodigoLoja] = '{?codLoja?}'
                        and a.[Terminal.Codigo] in ({?listaTerminais?})

#### 005_jalrirennativedata/src/TEF.cs:149-149 [sql]
select ID from CBandeiraCartao where Codigo = '{?EscapeSql(strAdministradora)?}'

#### 005_jalrirennativedata/src/TEF.cs:218-222 [sql]
select 
                    convert(varchar(128), Processed) + ' - ' + coalesce(Result, '')
                    from TEFQueue (nolock)
                    where id = '{?EscapeSql(id)?}'

#### 005_jalrirennativedata/src/TEF.cs:235-235 [sql]
select * from CFilaTef (nolock) where ID = '{?EscapeSql(idSiTef)?}'

#### 005_jalrirennativedata/src/TEF.cs:259-259 [sql]
select PrazoEmDias from CParcelaPagamento where TipoPagamento = '{?EscapeSql(meioPgTef)?}'

#### 005_jalrirennativedata/src/TEF.cs:323-323 [sql]
select answer from TEFQueue (nolock) where id = '{?EscapeSql(id)?}'

#### 005_jalrirennativedata/src/TEF.cs:371-377 [sql]
select count(0) 
                    from CFilaTef a (nolock) 
                    where a.Processado = 0 
                        and a.[Filial.CodigoLoja] = '{?this._manager.Config.CodLoja?}'
                        and a.[Terminal.Codigo] = '{?EscapeSql(terminal)?}'

#### 005_jalrirennativedata/src/TEF.cs:415-419 [sql]
select count(0) 
                    from CFilaTef a (nolock)
                    where [BandeiraCartao.ID] is not null
                        and a.ID = '{?EscapeSql(tefid)?}'

#### 005_jalrirennativedata/src/TEF.cs:425-431 [sql]
select count( *)
                    from cfilatefcancelamento a join 
                    cfilatef  b on a.[tefrelacionado.id] = b.id
                    where b.[terminal.codigo] = '{?EscapeSql(idTefRelacionado)?}' and a.processado != 1

#### 005_jalrirennativedata/src/TEF.cs:462-462 [sql]
select * from CFilaTef (nolock) where ID = '{?EscapeSql(idSiTef)?}'

#### 005_jalrirennativedata/src/TEF.cs:485-485 [sql]
select PrazoEmDias from CParcelaPagamento where TipoPagamento = '{?EscapeSql(meioPgTef)?}'

#### 005_jalrirennativedata/src/TEFCancel.cs:56-80 [sql]
select
	                        a.id as id,
	                        a.customerslipcancel as cupom_cancel_cliente,
	                        a.storeslipcancel as cupom_cancel_loja,
	                        a.starton as data,
	                        a.finishon as data_hora_transacao,
	                        a.nsucancel as nsu_cancel,
	                        a.processed as processado,
	                        a.result as resultado,
	                        d1.code as codigo_filial_origem,
	                        c1.code as pedido,
	                        b.typecode as tipo_pagamento,
	                        b.amount as valor,
	                        b.starton as data_tef,
                             '' as cod_autorizacao,
                            b.nsusitef as nsu_tef
                        from tefcancel a
                        join tefqueue b on b.id = a.relatedtefid
                        join retailorder c on c.id = b.retailorderid
                        join object c1 on c1.id = c.id
                        join businessunit d on d.id = b.businessunitid
                        join object d1 on d1.id = d.id
                        join cashregister e on e.id = b.cashregisterid
                        left join cardbrand f on f.id = b.cardbrandid
                        where a.processed = 0 and e.code = '{?Escape(Terminal)?}'

#### 005_jalrirennativedata/src/TEFCancel.cs:87-111 [sql]
select
	                        a.id as id,
	                        a.customerslipcancel as cupom_cancel_cliente,
	                        a.storeslipcancel as cupom_cancel_loja,
	                        a.starton as data,
	                        a.finishon as data_hora_transacao,
	                        a.nsucancel as nsu_cancel,
	                        a.processed as processado,
	                        a.result as resultado,
	                        d1.code as codigo_filial_origem,
	                        c1.code as pedido,
	                        b.typecode as tipo_pagamento,
	                        b.amount as valor,
	                        b.starton as data_tef, 
                            b.nsuauthorizer  as nsu_tef,
                            b.AuthorizationCode as cod_autorizacao
                        from tefcancel a
                        join tefqueue b on b.id = a.relatedtefid
                        join retailorder c on c.id = b.retailorderid
                        join object c1 on c1.id = c.id
                        join businessunit d on d.id = b.businessunitid
                        join object d1 on d1.id = d.id
                        join cashregister e on e.id = b.cashregisterid
                        left join cardbrand f on f.id = b.cardbrandid
                        where a.processed = 0 and e.code = '{?Escape(Terminal)?}'

#### 005_jalrirennativedata/src/TEFCancel.cs:119-119 [sql]
select RELATEDTEFID from TEFCANCEL where id = '{?Escape(idCancel)?}'

#### 005_jalrirennativedata/src/TEFCancel.cs:176-176 [sql]
select retorno = convert(varchar(1), processed) + ' - ' + isnull(result, '') from TEFCANCEL where id = '{?Escape(id)?}'

#### 005_jalrirennativedata/src/TabelaPreco.cs:40-47 [sql]
select 
                        a.*
                        from [CTabelaPreco] a (nolock)
                        where a.Ativo = 1
                            and getdate() between coalesce(a.[Periodo.Inicio], '1900-1-1') 
                                and coalesce(a.[Periodo.Termino], '2900-1-1')

#### 005_jalrirennativedata/src/TabelaPreco.cs:54-54 [sql]
select * from ({?Query?}) as sw where [Codigo] = '{?(codigo == null ? null : codigo.Replace("`", "``"))?}'

#### 005_jalrirennativedata/src/Terceiro.cs:58-58 [sql]
select * from ({0}) as sub where cod_clifor = '{1}'

#### 005_jalrirennativedata/src/Terceiro.cs:78-78 [sql]
select * from ({0}) as a where {1}

#### 005_jalrirennativedata/src/Terceiro.cs:93-93 [sql]
select * from ({0}) as a where {1}

#### 005_jalrirennativedata/src/Terceiro.cs:111-111 [sql]
select 
                                                a1.code as COD_CLIFOR,
	                                            a.FederalIdentity as CGC_CPF,
	                                            a.RegionalIdentity as RG_IE,
	                                            a1.Name as NOME_CLIFOR,
	                                            a.FullName as RAZAO_SOCIAL,
		                                        Line1 as Linha1,
		                                        Region as Bairro,
		                                        City as Cidade,
		                                        State as Sigla,
		                                       	PostalCode as CEP, 
		                                        CityFederalCode as CodigoIBGECidade,
		                                        StateFederalCode as CodigoIBGEEstado
                                            from Businesspartner a
                                            join Object a1 on a1.ID = a.ID
                                            left join Address ad on a.ShipToID = ad.ID

#### 005_jalrirennativedata/src/Terminal.cs:42-42 [sql]
select count(0) from ({0}) subcount

#### 005_jalrirennativedata/src/Terminal.cs:47-47 [sql]
select * from ({0}) as sub where [Codigo] = '{1}'

#### 005_jalrirennativedata/src/Terminal.cs:69-69 [sql]
select * from ({0}) as sub order by [Codigo]

#### 005_jalrirennativedata/src/Terminal.cs:102-102 [sql]
select * from ({0}) as a where {1}

#### 005_jalrirennativedata/src/Terminal.cs:109-109 [sql]
select * 
                    from CTerminalAplicativoImpressao a (nolock)
                    where [Terminal.Filial.CodigoLoja] = '{?this._manager.Config.CodLoja?}' 
                        and [Terminal.Codigo] = '{?EscapeSql(terminal)?}' 
                        and Aplicativo = '{?EscapeSql(aplicacao)?}'

#### 005_jalrirennativedata/src/Terminal.cs:131-131 [sql]
select count(0) 
                    from CTerminalAplicativoImpressao a (nolock)
                    where a.[Terminal.Filial.CodigoLoja] = '{?this._manager.Config.CodLoja?}'
                        and a.[Terminal.Codigo] = '{?EscapeSql(terminalImpressora.Terminal.Codigo)?}'
                        and a.[Aplicativo] = '{?EscapeSql(terminalImpressora.Aplicacao)?}'

#### 005_jalrirennativedata/src/Terminal.cs:173-173 [sql]
select *
                        from [CTerminal] a
                        where [Filial.CodigoLoja] = '{0}'

#### 005_jalrirennativedata/src/TipoLancamentoCaixa.cs:47-47 [sql]
select * from ({?this.Query?}) as sub where [Codigo] = '{?codigo?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/TipoLancamentoCaixa.cs:54-54 [sql]
select * from ({0}) as sub order by [Nome]

#### 005_jalrirennativedata/src/TipoLancamentoCaixa.cs:87-87 [sql]
select * from ({0}) as a where {1}

#### 005_jalrirennativedata/src/TipoLancamentoCaixa.cs:93-93 [sql]
select *
	                    from [CTipoLancamentoCaixa] a (nolock)
                        where a.[TipoMovimentacao] in (0, 1)

#### 005_jalrirennativedata/src/TipoMovimentacao.cs:70-81 [sql]
select 
	                                                a1.code as codigo,
	                                                a1.name as nome, 
	                                                a.Indicator as indicador, 
	                                                b1.code as [NATUREZAOPERACAOESTADUAL.Nome], 
	                                                c1.code as [NATUREZAOPERACAOINTERESTADUAL.nome]
                                                from MovementType a
                                                join Object a1 on a1.ID = a.ID
                                                left join TaxOperation b on b.ID = a.StateTaxOperationID
                                                left join object b1 on b.id = b1.id
                                                left join TaxOperation c on c.ID = a.InterstateTaxOperationID
                                                left join object c1 on c.id = c1.id

#### 005_jalrirennativedata/src/TipoMovimentacao.cs:88-88 [sql]
select * from ({?Query?}) as sw where Codigo = '{?codigo?.Replace("`", "``")?}'

#### 005_jalrirennativedata/src/TipoTerminal.cs:56-56 [sql]
select ID = '42b58f7e-51f8-4496-b31e-6d670021d1db', COD = 'CadCliente', NOME = 'Terminal de Cadastro/Consulta de Clientes' union all
                    select ID = '4d19d6f4-e8d1-44e3-8a74-4abc75eb69ee', COD = 'PreVenda', NOME = 'Terminal de Pré-Venda' union all
                    select ID = '9e1a4f4e-4bb1-4793-9e64-eb00b7e3edd8', COD = 'Consulta', NOME = 'Terminal de Consulta'

#### 005_jalrirennativedata/src/TipoTerminal.cs:59-59 [sql]
SELECT * FROM ACESSO_TERMINAL at
                        INNER JOIN LOJA_ACESSO_TERMINAL lat ON
                            lat.ID_ACESSO_TERMINAL = at.ID
                        INNER JOIN LOJA_TERMINAIS lt ON
                            lt.TIPO_ACESSO_TERMINAL = lat.ID_LOJA_ACESSO_TERMINAL

#### 005_jalrirennativedata/src/Transito.cs:92-141 [sql]
select 
                            a.ID ,
	                        a1.code as romaneio_produto,
	                        b1.name as fornecedor,
	                        b.federalidentity as cgc_fornecedor,
	                        c1.code as codigo_tab_preco,
	                        c1.name as tabela,
	                        d1.name as filial,
	                        d1.code as codigo_filial,
	                        e1.name as filial_origem,
	                        e1.code as codigo_filial_origem,
	                        a.movementtypecode as tipo_entrada_saida,
	                        '' as desc_tipo_entrada_saida,
	                        a.date as emissao,
	                        a.notes as obs,
	                        f1.name as responsavel,
	                        g1.code as numero_nf_transferencia,
	                        '' as serie_nf_entrada,
	                        '' as desc_serie_nf,
	                        i1.code as especie_serie,
	                        i1.name as desc_especie_serie,
	                        i.modelnumber as numero_modelo_fiscal,
	                        g.edockey as chave_nfe,
	                        A.SaleInvoiceCode as romaneio_nf_saida,
	                        a.totalqtty as qtde_total,
	                        a.totalamount as valor_total,
	                        a.pricefactor as fator_preco,
	                        case when a.statusmovimentacao = 0 then 0 else 1 end as lancado_loja,
                            k1.code as CodigoEntrada 
                        from TransitStore a
                        join object a1 on a1.id = a.id
                        left join businesspartner b on b.id = a.partnerid
                        left join object b1 on b1.id = b.id
                        left join pricetable c on c.id = a.pricetableid
                        left join object c1 on c1.id = c.id
                        join businessunit d on d.id = a.businessunitid
                        left join object d1 on d1.id = d.id
                        left join businessunit e on e.id = a.originbusinessunitid
                        join object e1 on e1.id = e.id
                        join [user] f on f.id = a1.createdbyid
                        join object f1 on f1.id = f.id
                        left join invoice g on g.id = a.invoiceid
                        left join object g1 on g1.id = g.id
                        left join object h1 on h1.code = g.invoiceseriecode and h1.ClassID = 'F2CC2E88-8100-41BD-8A2B-8153B2BF615D'  
                        left join invoiceserie h on h.id = h1.id
                        left join kindserie i on i.id = h.kindserieid
                        left join object i1 on i1.id = i.id
                        left join purchaseinvoice k on k.invoicecode = g1.code and k.statusmovimentacao = 2
						left join object k1 on k1.id = k.id
                        where d1.code = '{0}'

#### 005_jalrirennativedata/src/Transito.cs:192-192 [sql]
select * from ({0}) as sw where {1}

#### 005_jalrirennativedata/src/Transito.cs:201-201 [sql]
select * from ({0}) as sw where ROMANEIO_PRODUTO = '{1}'

#### 005_jalrirennativedata/src/Transito.cs:221-221 [sql]
select * from ({0}) as sub order by EMISSAO desc

#### 005_jalrirennativedata/src/Transito.cs:231-231 [sql]
select * from ({0}) as sub order by EMISSAO desc

#### 005_jalrirennativedata/src/Transito.cs:250-250 [sql]
select count(0) from ({0}) as sc

#### 005_jalrirennativedata/src/Transito.cs:260-260 [sql]
select * from ({0}) as sub where LANCADO_LOJA = 0 and QTDE_TOTAL > 0 --and ENTRADA_POR != 2

#### 005_jalrirennativedata/src/Transito.cs:270-295 [sql]
select 
	                    a1.code as romaneio_produto,
	                    b1.name as filial,
	                    h1.code as produto, 
	                    g.code as cor_produto, 
	                    c.quantity as qtde_saida, 
	                    c.price as preco1, 
	                    c.price as preco2, 
	                    c.price as preco3, 
	                    c.price as preco4, 
	                    c.amount as valor, 
	                    e1.code as pedido_compra, 
	                    e.date as entrega_pedido
                    from transitstore a
                    join object a1 on a1.id = a.id
                    join businessunit b on b.id = a.businessunitid
                    left join object b1 on b1.id = b.id
                    join transitstoreitem c on c.transitstoreid = a.id
                    left join purchaseinvoiceitem d on d.id = c.purchaseinvoiceitemid
                    left join purchaseinvoice e on e.id = d.purchaseinvoiceid
                    left join object e1 on e1.id = e.id
                    join productvariant g on g.id = c.productvariantid
                    join product h on h.id = c.productid
                    join object h1 on h1.id = h.id
                    where b1.code = '{0}'
                    and a1.code = '{1}'

#### 005_jalrirennativedata/src/Transito.cs:322-338 [sql]
select h.Name as nome, h.Code as posicao, d.qtty as quantidade
                                        from transitstore a
                                        join object a1 on a1.id = a.id
                                        join businessunit b on b.id = a.businessunitid
                                        left join object b1 on b1.id = b.id
                                        join transitstoreitem c on c.transitstoreid = a.id
                                        join transitstoresku d on c.id = d.transitstoreitemid
                                        join sku e on e.id = d.skuid
                                        join productvariant f on f.id = e.productvariantid
                                        join product g on g.id = e.productid
                                        join object g1 on g1.id = g.id
                                        join gridofproductitem h on h.id = e.gridofproductitemid
                                    where b1.code = '{?SqlEscape(_manager.Config.CodLoja)?}'	-- filial
                                    and a1.Code = '{?SqlEscape(orc.Transito.Codigo)?}'		-- codigo
                                    and g1.code = '{?SqlEscape(orc.Produto.Codigo)?}'	-- produto
                                    and f.Code = '{?SqlEscape(orc.CorProduto.Codigo)?}'	-- cor

#### 005_jalrirennativedata/src/Transito.cs:498-505 [sql]
select a.id
                            from TransitStore a
                                left join object a1 on a.id = a1.id
                                left join invoice g on g.id = a.invoiceid
                                left join object g1 on g1.id = g.id
                                left join purchaseinvoice k on k.invoicecode = g1.code 
                                left join object k1 on k1.id = k.id
                            where k1.code = '{?SqlEscape(codigoEntrada)?}'

#### 005_jalrirennativedata/src/Transito.cs:510-510 [sql]
select * from ({0}) as sub where ID = '{1}'

#### 005_jalrirennativedata/src/Venda.cs:271-290 [sql]
select 
                        a.*,
	                    [Cliente.Contato.Email] = b.[Contato.Email],
                        [Cliente.Contato.NomeCompleto] = b.[Contato.NomeCompleto],
	                    [Cliente.Contato.Telefones.Celular.DDD] = b.[Contato.Telefones.Celular.DDD],
	                    [Cliente.Contato.Telefones.Celular.Numero] = b.[Contato.Telefones.Celular.Numero],
	                    [Cliente.Contato.EnderecoCobranca.Linha1] = b.[Contato.EnderecoCobranca.Linha1],
	                    [Cliente.Contato.EnderecoCobranca.Linha2] = b.[Contato.EnderecoCobranca.Linha2],
	                    [Cliente.Contato.EnderecoCobranca.Linha3] = b.[Contato.EnderecoCobranca.Linha3],
	                    [Cliente.Contato.EnderecoCobranca.Bairro] = b.[Contato.EnderecoCobranca.Bairro],
	                    [Cliente.Contato.EnderecoCobranca.Cidade.Nome] = b.[Contato.EnderecoCobranca.Cidade.Nome],
	                    [Cliente.Contato.EnderecoCobranca.Estado.Nome] = b.[Contato.EnderecoCobranca.Estado.Nome],
	                    [Cliente.Contato.EnderecoCobranca.Pais] = b.[Contato.EnderecoCobranca.Pais],
	                    [Cliente.Contato.EnderecoCobranca.CEP] = b.[Contato.EnderecoCobranca.CEP],
	                    [NumeroItens] = (select count(0) from [RetailTicketItem] a0 where a.ID = a0.[RetailTicketID])
	                    from [CVendaVarejo] a (nolock)
	                       left join [CConsumidor] b (nolock) on a.[Cliente.Contato.ID] = b.[Contato.ID]
	                    where a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Venda.cs:298-311 [sql]
select 
                        a.*,
                        [Item.Vendedor.Contato.ID] = b.[Vendedor.Contato.ID],
		                [Item.Vendedor.Contato.Codigo] = b.[Vendedor.Contato.Codigo], 
		                [Item.Vendedor.Contato.Nome] = b.[Vendedor.Contato.Nome], 
		                [Item.SKU.Produto.Codigo] = b.[SKU.Produto.Codigo], 
		                [Item.PrecoLiquido] = b.[PrecoLiquido], 
		                [Item.Quantidade] = b.[Quantidade],
		                [Item.ValorTotal] = b.[ValorTotal] * (Case when b.Quantidade < = 0 then   -1 else 1* a.CoeficienteDesconto end ),
                        [Cancelado] = b.IndicaCancelado
	                    from [CVendaVarejo] a (nolock)
		                    join [CItemVendaVarejo] b (nolock) on a.[ID] = b.[VendaVarejo.ID] 
	                    where a.[Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}' and a.Status = {?(int)StatusVenda.Confirmada?} and b.IndicaCancelado = 0

#### 005_jalrirennativedata/src/Venda.cs:319-389 [sql]
select 
	                    [ID] = a.[ID],
	                    [VendaVarejo.ID] = a.[VendaVarejo.ID],
	                    [VendaVarejo.Codigo] = a.[VendaVarejo.Codigo],
	                    [VendaVarejo.Filial.Empresa.ID] = a.[VendaVarejo.Filial.Empresa.ID],
	                    [VendaVarejo.Filial.CodigoLoja] = a.[VendaVarejo.Filial.CodigoLoja],
	                    [VendaVarejo.Emissao] = a.[VendaVarejo.Emissao],
	                    [VendaVarejo.ValorSubtotal] = b.ValorSubtotal,
	                    [VendaVarejo.ValorTotal] = b.ValorTotal,
	                    [VendaVarejo.ValorDesconto] = b.ValorDesconto,
	                    [VendaVarejo.ValorDescontoCondicaoPagamento] = b.ValorDescontoCondicaoPagamento,
                        [VendaVarejo.CoeficienteDesconto] = b.CoeficienteDesconto,
	                    [SKU.Produto.ID] = a.[SKU.Produto.ID],
	                    [SKU.Produto.Codigo] = a.[SKU.Produto.Codigo],
	                    [SKU.Produto.Nome] = a.[SKU.Produto.Nome],
	                    [SKU.Produto.Imagem.Url] = a.[SKU.Produto.Imagem.Url],
	                    [DescontoUnitario] = a.DescontoUnitario,
	                    [PrecoLiquido] = a.PrecoLiquido,
	                    [Quantidade] = a.Quantidade,
	                    [ValorTotal] = a.ValorTotal,
	                    [IndicaTroca] = a.IndicaTroca,
	                    [Vendedor.Contato.ID] = a.[Vendedor.Contato.ID],
	                    [Vendedor.Contato.Codigo] = a.[Vendedor.Contato.Codigo],
	                    [Vendedor.Contato.Nome] = a.[Vendedor.Contato.Nome],
	                    [VendaVarejo.Terminal.ID] = b.[Terminal.ID],
	                    [VendaVarejo.Terminal.Codigo] = b.[Terminal.Codigo],
	                    [VendaVarejo.Status] = b.Status,
                        [VendaVarejo.IndicaPreVenda] = 0
	                    from CItemVendaVarejo a (nolock)
		                    join CVendaVarejo b (nolock) on a.[VendaVarejo.ID] = b.ID
	                    where b.[Filial.CodigoLoja] = '{0}'
                            and a.IndicaCancelado = 0
		                    and b.Status = '{1}'

	                    union all
		                    select 
			                    [ID] = a.[ID],
			                    [VendaVarejo.ID] = a.[PedidoVarejo.ID],
			                    [VendaVarejo.Codigo] = a.[PedidoVarejo.Codigo],
			                    [VendaVarejo.Filial.Empresa.ID] = a.[PedidoVarejo.Filial.Empresa.ID],
			                    [VendaVarejo.Filial.CodigoLoja] = a.[PedidoVarejo.Filial.CodigoLoja],
			                    [VendaVarejo.Emissao] = a.[PedidoVarejo.Emissao],
			                    [VendaVarejo.ValorSubtotal] = b.ValorSubtotal,
			                    [VendaVarejo.ValorTotal] = b.ValorTotal,
			                    [VendaVarejo.ValorDesconto] = b.ValorDesconto,
			                    [VendaVarejo.ValorDescontoCondicaoPagamento] = b.ValorDescontoCondicaoPagamento,
                                [VendaVarejo.CoeficienteDesconto] = b.CoeficienteDesconto,
			                    [SKU.Produto.ID] = a.[SKU.Produto.ID],
			                    [SKU.Produto.Codigo] = a.[SKU.Produto.Codigo],
			                    [SKU.Produto.Nome] = a.[SKU.Produto.Nome],
			                    [SKU.Produto.Imagem.Url] = a.[SKU.Produto.Imagem.Url],
			                    [DescontoUnitario] = a.DescontoUnitario,
			                    [PrecoLiquido] = a.PrecoLiquido,
			                    [Quantidade] = a.Quantidade,
			                    [ValorTotal] = a.ValorTotal,
			                    [IndicaTroca] = a.IndicaTroca,
			                    [Vendedor.Contato.ID] = a.[Vendedor.Contato.ID],
			                    [Vendedor.Contato.Codigo] = a.[Vendedor.Contato.Codigo],
			                    [Vendedor.Contato.Nome] = a.[Vendedor.Contato.Nome],
			                    [VendaVarejo.Terminal.ID] = b.[Terminal.ID],
			                    [VendaVarejo.Terminal.Codigo] = b.[Terminal.Codigo],
			                    [VendaVarejo.Status] = b.Status,
                                [VendaVarejo.IndicaPreVenda] = 1
			                    from CItemPedidoVarejo a (nolock)
			                    join CPedidoVarejo b (nolock) on a.[PedidoVarejo.ID] = b.ID
			                    where b.[Filial.CodigoLoja] = '{2}'
                                    and a.IndicaCancelado = 0
			                    and b.Status = '{3}'
			                    and b.[VendaVarejo.ID] is null

#### 005_jalrirennativedata/src/Venda.cs:422-422 [sql]
select * from ({?query?}) as sub where 1=1 {?restricoes?}

#### 005_jalrirennativedata/src/Venda.cs:457-457 [sql]
select * from ({?query?}) as sub where {?restricoes.Substring(5)?} and [Cancelado] = 0

#### 005_jalrirennativedata/src/Venda.cs:476-476 [sql]
select * from ({?query?}) as sw where {?restricoes.Substring(5)?}

#### 005_jalrirennativedata/src/Venda.cs:478-498 [sql]
select 
                    [VendaVarejo.Codigo],
                    [VendaVarejo.ValorTotal],
                    [VendaVarejo.ValorDesconto],
                    [VendaVarejo.ValorDescontoCondicaoPagamento],
                    [Vendedor.Contato.Codigo],
                    [Vendedor.Contato.Nome],
                    [QuantidadeVenda] = sum(case when Quantidade > 0 then Quantidade else 0 end),
                    [QuantidadeTroca] = sum(case when Quantidade < 0 then abs(Quantidade) else 0 end),
                    [ValorTotal] = round(sum(abs(ValorTotal) * case when quantidade < 0 then -1 else 1 * [VendaVarejo.CoeficienteDesconto] end), 2)
                    from ({?query?}) as sg
                    group by
                        [VendaVarejo.Codigo],
                        [VendaVarejo.ValorTotal],
                        [VendaVarejo.ValorDesconto],
                        [VendaVarejo.ValorDescontoCondicaoPagamento],
                        [Vendedor.Contato.Codigo],
                        [Vendedor.Contato.Nome],
                        [VendaVarejo.IndicaPreVenda]

#### 005_jalrirennativedata/src/Venda.cs:507-507 [sql]
select * from ({?this.Query?}) as sub where [Codigo] = '{?EscapeSql(ticket)?}' and [Emissao] = '{?data_venda.ToSqlString()?}'

#### 005_jalrirennativedata/src/Venda.cs:514-520 [sql]
select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '{?EscapeSql(result.NotaFiscalReferencia.Numero)?}' and B.[Serie.Codigo] = '{?EscapeSql(result.NotaFiscalReferencia.Serie.Codigo)?}'

#### 005_jalrirennativedata/src/Venda.cs:541-547 [sql]
select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '{?EscapeSql(result.NotaFiscal.Numero)?}' and B.[Serie.Codigo] = '{?EscapeSql(result.NotaFiscal.Serie.Codigo)?}'

#### 005_jalrirennativedata/src/Venda.cs:631-631 [sql]
select count(0) from ({0}) as subcount

#### 005_jalrirennativedata/src/Venda.cs:639-645 [sql]
select *
                    from [CItemVendaVarejo] a (nolock)
                        join [RetailTicket] b (nolock) on a.[VendaVarejo.ID] = b.[ID] 
                    where a.[VendaVarejo.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'
                        and a.[VendaVarejo.Codigo] = '{?EscapeSql(ticket)?}'
                        and b.[DateOfIssue] = '{?data_venda.ToSqlString()?}'

#### 005_jalrirennativedata/src/Venda.cs:691-697 [sql]
select ValorLiquido =  a0.ValorTotal * [CoeficienteDesconto],
	                a0.*
                    from [CItemVendaVarejo] a0
					    join [CVendaVarejo] vv on a0.[VendaVarejo.ID] = vv.[ID]
                    where exists(select null from ({?query?}) s0 where s0.[ID] = a0.[VendaVarejo.ID])

#### 005_jalrirennativedata/src/Venda.cs:735-743 [sql]
select 
					[Codigo], [Emissao] 
					from [CVendaVarejo]
					where [Filial.CodigoLoja] = '{?EscapeSql(codigoFilial)?}' 
					    and [NotaFiscal.Codigo] = '{?EscapeSql(nfnumero)?}'
					    and [NotaFiscal.Serie.Codigo] = '{?EscapeSql(nfserie)?}'
                        {?(string.IsNullOrWhiteSpace(idEquipamento) ? "" : " and [NotaFiscal.SAT.NumeroEqu?}

#### 005_jalrirennativedata/src/Venda.cs:745-750 [sql]
select 
					    [Codigo], [Emissao] 
					    from [CVendaVarejo]
					    where [NotaFiscal.ID] = '{?EscapeSql(nfnumero)?}'

#### 005_jalrirennativedata/src/Venda.cs:770-777 [sql]
select 
					[Codigo], [Emissao] 
					from [CVendaVarejo]
					where [Filial.CodigoLoja] = '{?EscapeSql(codigoFilial)?}' 
					    and [NotaFiscal.Codigo] = '{?EscapeSql(nfnumero)?}'
					    and [NotaFiscal.Serie.Codigo] = '{?EscapeSql(nfserie)?}'

#### 005_jalrirennativedata/src/Venda.cs:779-784 [sql]
select 
					    [Codigo], [Emissao] 
					    from [CVendaVarejo]
					    where [NotaFiscal.ID] = '{?EscapeSql(nfnumero)?}'

#### 005_jalrirennativedata/src/Venda.cs:804-804 [sql]
select * from ({?Query?}) sw where [NotaFiscal.Sefaz.Chave] = '{?EscapeSql(chavenf)?}'

#### 005_jalrirennativedata/src/Venda.cs:812-819 [sql]
select a.sequence, do.code as nfnumero, invoiceseriecode as serie, abs(a.Qtty) as qtty  from retailticketitem a 
	                        join retailticket b on a.retailticketid = b.id
	                        join object bo on bo.id = b.id
	                        join object co on  co.id = b.businessunitid
	                        left join invoice d on d.id = a.changedinvoiceid
	                        left join object do on d.id = do.id 
  	                 where bo.code = '{?EscapeSql(ticket)?}' and   a.IsChanged = 1 and
    	             co.code = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Venda.cs:843-843 [sql]
select * from ({?Query?}) sw where [PedidoVarejo.Codigo] = '{?EscapeSql(pedido)?}'

#### 005_jalrirennativedata/src/Vendedor.cs:60-64 [sql]
select *
                        from [CContato] a (nolock)
                        where a.[IndicaVendedor] = 1  and a.[Vendedor.Ativo] = 1
                            and a.[Vendedor.Filial.CodigoLoja] = '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Vendedor.cs:73-77 [sql]
select *
                        from [CContato] a (nolock)
                        where a.[IndicaVendedor] = 1 
                            and a.[Vendedor.Filial.CodigoLoja] != '{?_manager.Config.CodLoja?}'

#### 005_jalrirennativedata/src/Vendedor.cs:93-93 [sql]
select * from ({0}) as a where {1}

#### 005_jalrirennativedata/src/Vendedor.cs:107-107 [sql]
select * from ({0}) as sub where (([Codigo] = '{1}' or [Nome] = '{1}' or [NomeCompleto] = '{1}' or [Email] = '{1}'))

#### 005_jalrirennativedata/src/Vendedor.cs:118-118 [sql]
select * from ({0}) as sub order by [Nome], [NomeCompleto]

#### 005_jalrirennativedata/src/Vendedor.cs:135-135 [sql]
select count(0) from ({0}) subcount

#### 005_jalrirennativedata/src/Vendedor.cs:144-152 [sql]
SELECT 
                        Password
                    from Seller a
                        join Object a1 on a1.ID = a.ID
                        join BusinessUnit b on b.ID = a.BusinessUnitID
                        join Object b1 on b1.ID = b.ID
                    where b1.Code = '{0}'
                        and a1.code = '{1}'
                        and a.Active = 1

#### 005_jalrirennativedata/src/Vendedor.cs:166-174 [sql]
SELECT 
                            pwdcompare('{0}', Password) 
                        from Seller a
                            join Object a1 on a1.ID = a.ID
                            join BusinessUnit b on b.ID = a.BusinessUnitID
                            join Object b1 on b1.ID = b.ID
                        where b1.Code = '{1}'
                            and a1.code = '{2}'
                            and a.Active = 1

#### 005_jalrirennativedata/src/Vendedor.cs:235-235 [sql]
select COUNT(*) from [user] where EMAIL ='{0}'

#### 005_jalrirennativedata/src/Vendedor.cs:242-242 [sql]
select * from ({0}) as sub where ([Codigo] = '{1}' or [Nome] = '{1}' or [NomeCompleto] = '{1}' or [Email] = '{1}')

