/*
 * Reads and debits product vouchers in ProductVoucher, limited to the store whose code is in the
 * manager's config. ConsultarCartaoLocal finds one voucher by card code or by ID and maps it to
 * the entity. AtualizarCartaoLocal subtracts an amount from the voucher with the given ID and then
 * calls ConsultarCartaoLocal, so it returns the balance as stored after the change.
 */
using System;
using System.Globalization;
using System.Linq;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    /// <summary>Vale produto (cartão) guardado na base da loja (ProductVoucher).</summary>
    public partial class ValeProduto
    {
        /// <summary>
        /// Matches on either the card code or the ID, so either argument alone can find the
        /// voucher; the join on the business unit keeps other stores' vouchers out. Returns null
        /// when no row matches, and only the first row when the code and the ID match different
        /// vouchers.
        /// </summary>
        public entities.ValeProduto ConsultarCartaoLocal(string identificador, string codigoCartao)
        {
            var query = @"select
                        a.[ID], a.[Code], a.[CreatedOn], a.[DueDate], a.[OriginalAmount], a.[RemainingAmount],
                        [Filial.Codigo] = b1.[Code], [Cliente.Codigo] = c1.[Code]
                    from [ProductVoucher] a (nolock)
                        join [Object] b1 (nolock) on b1.[ID] = a.[BusinessUnitID]
                        left join [Object] c1 (nolock) on c1.[ID] = a.[CustomerID]
                    where (a.[Code] = @codigoCartao or convert(varchar(36), a.[ID]) = @identificador)
                        and b1.[Code] = @codigoFilial";

            var tabela = _manager.SqlQuery(query,
                new PairColumnValue("@codigoCartao", codigoCartao),
                new PairColumnValue("@identificador", identificador),
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja));

            // The customer comes from a left join, so a voucher without a customer still maps,
            // with an empty Cliente.Codigo from DBNull.ToString rather than a null Cliente.
            return tabela.DataTable.Select().ToList().Select(item => new entities.ValeProduto
            {
                Identificador = item["ID"].ToString(),
                NumeroCartao = item["Code"].ToString(),
                Emissao = item["CreatedOn"].ToDateTime(),
                Vencimento = item["DueDate"].ToDateTime(),
                ValorOriginal = item["OriginalAmount"].ToDouble(0),
                ValorEmAberto = item["RemainingAmount"].ToDouble(0),
                Filial = new entities.Filial { Codigo = item["Filial.Codigo"].ToString() },
                Cliente = new entities.Cliente { Codigo = item["Cliente.Codigo"].ToString() }
            }).FirstOrDefault();
        }

        /// <summary>
        /// The update filters by ID and store only; codigoCartao is used just in the re-read.
        /// Example: a remaining amount of 50 with Valor 20 leaves 30, which the returned entity
        /// shows.
        /// </summary>
        public entities.ValeProduto AtualizarCartaoLocal(string identificadorCartao, string codigoCartao, decimal Valor)
        {
            _manager.SqlExecute(@"update a set [RemainingAmount] = a.[RemainingAmount] - @valor
                    from [ProductVoucher] a
                        join [Object] b1 on b1.[ID] = a.[BusinessUnitID]
                    where convert(varchar(36), a.[ID]) = @identificador and b1.[Code] = @codigoFilial",
                new PairColumnValue("@valor", Valor),
                new PairColumnValue("@identificador", identificadorCartao),
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja));

            // Re-reading returns the balance stored after the update, or null when no voucher of
            // this store matches the ID or the code.
            return ConsultarCartaoLocal(identificadorCartao, codigoCartao);
        }
    }
}
