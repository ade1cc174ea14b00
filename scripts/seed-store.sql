-- Store setup of the web app's stand-in database (run by scripts/seed-store.sh): the store 000001 with its
-- single terminal 001; the seller 001001 (web app sign-in: login 001, access key 1234); a client and an
-- open sale order for a wallet charge; the loyalty, voucher and Shipay integrations switched on with their
-- keys, their endpoints (database extended properties) at the stand-ins of stubs/WebApis on 127.0.0.1.
delete from PARAMETROS where PARAMETRO in ('PKT_LOJA_VENDA', 'TerminalUnico', 'TerminalCorrente', 'PKT_LOJA_VENDEDOR', 'PKT_LOJA_OPERACAO',
    'Fidelidade.Ativo', 'Fidelidade.ChaveCliente', 'ValeProduto.Ativo', 'ValeProduto.ChaveCliente', 'Shipay.Ativo', 'Shipay.ChaveCliente', 'Shipay.IndicaProducao');
insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '000001'), ('TerminalUnico', '.T.'), ('TerminalCorrente', '001'),
    ('PKT_LOJA_VENDEDOR', '001001'), ('PKT_LOJA_OPERACAO', '01'),
    ('Fidelidade.Ativo', '.T.'), ('Fidelidade.ChaveCliente', 'CHAVE-LOJA-000001'), ('ValeProduto.Ativo', '.T.'), ('ValeProduto.ChaveCliente', 'CHAVE-LOJA-000001'),
    ('Shipay.Ativo', '.T.'), ('Shipay.ChaveCliente', 'CHAVE-LOJA-000001'), ('Shipay.IndicaProducao', '.F.');
EXEC sp_addextendedproperty @name = 'Fidelidade.EndPointAPI', @value = 'http://127.0.0.1:8094';
EXEC sp_addextendedproperty @name = 'ValeProduto.EndPointAPI', @value = 'http://127.0.0.1:8095';
EXEC sp_addextendedproperty @name = 'Shipay.EndPointAPI', @value = 'http://127.0.0.1:8096';

delete from LOJAS_VAREJO where CODIGO_FILIAL = '000001';
insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000001', 'LOJA CENTRO');
delete from FILIAIS where COD_FILIAL = '000001';
insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA CENTRO', '000001', 'LOJA CENTRO', '12.345.678/0001-99');
delete from CADASTRO_CLI_FOR where NOME_CLIFOR = 'LOJA CENTRO';
insert into CADASTRO_CLI_FOR (NOME_CLIFOR, RAZAO_SOCIAL, CIDADE, UF, INATIVO) values ('LOJA CENTRO', 'LOJA CENTRO LTDA', 'SAO PAULO', 'SP', 0);
delete from LOJA_TERMINAIS where CODIGO_FILIAL = '000001' and TERMINAL = '001';
insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, CODIGO_IMPRESSORA, IMPRESSORA) values ('000001', '001', 'IMP1', 'Balcao');

delete from LOJA_VENDEDORES where VENDEDOR = '001001';
insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL, SENHA, DATA_ATIVACAO) values ('001001', 'ANA', 'ANA LIMA', '000001', PWDENCRYPT('1234'), '2020-01-01');
delete from CLIENTES_VAREJO where CODIGO_CLIENTE = 'C0001';
insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC, FILIAL, PF_PJ, EMAIL) values ('C0001', 'MARIA SILVA', '52998224725', 'LOJA CENTRO', '1', 'maria@cliente.example');

delete from LOJA_PEDIDO where CODIGO_FILIAL_ORIGEM = '000001' and PEDIDO = -1;
insert into LOJA_PEDIDO (CODIGO_FILIAL_ORIGEM, CODIGO_FILIAL_RETIRADA, PEDIDO, TERMINAL, OPERACAO_VENDA, VENDEDOR, OPERADOR, CODIGO_CLIENTE, DATA, DATA_DIGITACAO,
    QTDE_TOTAL, VALOR_TOTAL, DESCONTO, ACRESCIMO, CANCELADO, SUSPENSO, DIGITACAO_ENCERRADA, TIPO_PEDIDO)
    values ('000001', '000001', -1, '001', '01', '001001', '001001', 'C0001', CONVERT(date, GETDATE()), GETDATE(), 0, 0, 0, 0, 0, 0, 0, 1);
delete from LOJA_PEDIDO_VENDEDOR where CODIGO_FILIAL_ORIGEM = '000001' and PEDIDO = -1;
insert into LOJA_PEDIDO_VENDEDOR (CODIGO_FILIAL_ORIGEM, PEDIDO, ID_VENDEDOR, VENDEDOR) values ('000001', -1, 1, '001001');
