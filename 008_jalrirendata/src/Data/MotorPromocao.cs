/*
 * Computes promotion discounts for an order and keeps the local promotion tables in step with
 * snapshots received from outside. GetMotorPromocao loads the active promotions for branch, client
 * and payment form, then splits order lines into one-unit copies. Quantity rules (TipoRegra 0)
 * claim those units slot by slot, and the claimed units plus each rule's benefits become
 * per-barcode commands, gifts and cent adjustments. Order-value rules (TipoRegra 1) pick a tier
 * from the order total. Promotions without rules are checked as birthday offers against a remote
 * HTTP endpoint. SyncMotorPromocao deletes stale rule, benefit, consumer, payment-form, store and
 * cluster rows, then upserts everything in the snapshot. All SQL runs through _manager, and the
 * last cluster loaded is cached in the cluster property.
 */
using jalriren.data;
using jalriren.entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace jalriren.data.Data
{
    /// <summary>
    /// Motor de promoções comum às camadas libvloja e nativedata: cálculo, sincronização e leitura das
    /// tabelas MotorPromocao*. As consultas que olham loja, forma de pagamento, pedido e nota ficam em cada camada.
    /// </summary>
    public abstract class MotorPromocao : IMotorPromocao
    {
        /// <summary>
        /// Every query and command in this class goes through this manager and its session
        /// connection. Nothing in this class assigns it, so a derived class must set it before any
        /// method runs.
        /// </summary>
        protected Manager _manager;

        /// <summary>
        /// Asks the promotion service whether a birthday benefit was already used. It posts CPF,
        /// promotion id and the loyalty client key as JSON and reads back a JSON list of dates.
        /// GetMotorPromocao treats any date in the current year as a use. Network failures and HTTP
        /// error responses raise WebException, which reaches the caller.
        /// </summary>
        public List<DateTime> VerificarPromocaoAniversario(string mpID, string cpf)
        {
            // The base address comes from the session config, so this call needs a session with a
            // terminal config; Config returns null otherwise.
            WebRequest request = WebRequest.Create(_manager.Config.MotorPromocao.EndPointApi + "/MotorPromocao/VerificarPromocaoAniversario");
            request.Method = "POST";

            DadosConsultaAniversario dados = new DadosConsultaAniversario();
            dados.CPF = cpf;
            dados.mpID = mpID;
            dados.Marca = _manager.Config.Fidelidade.ChaveCliente;

            string json = JsonConvert.SerializeObject(dados);

            // ContentLength is set from the UTF-8 byte count, not the string length, so accented
            // characters still give the right size. It has to be set before GetRequestStream is
            // called.
            Byte[] byteArray = Encoding.UTF8.GetBytes(json);

            request.ContentLength = byteArray.Length;
            request.ContentType = "application/json; charset=utf-8";
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse response = request.GetResponse();
            Console.WriteLine(((HttpWebResponse)response).StatusDescription);
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();

            reader.Close();
            dataStream.Close();
            response.Close();
            // The body must be a JSON array of dates; anything else throws from DeserializeObject.
            return JsonConvert.DeserializeObject<List<DateTime>>(responseFromServer);
        }


        /// <summary>
        /// Reads one promotion header by id. ISNULL makes the three birthday columns default to 0,
        /// so they never arrive as DBNull. When no row has the id, the result is null.
        /// </summary>
        public SyncMotorPromocao GetMotorPromocaoById(string motorpromocaoid)
        {
            string sql = $@"select 
                            ID, CampanhaID, Codigo, Titulo, Descricao, 
                            ValidadeDe, ValidadeAte, Ativo, TextoPromocional, 
                            LojasPermitidasTipo, FormasPgtoPermitidasTipo,
                            Aniversario = ISNULL(Aniversario, 0),
                            BeneficioAniversario= ISNULL(BeneficioAniversario, 0),
                            TipoDescontoAniversario=ISNULL(TipoDescontoAniversario, 0)
                    from MotorPromocao where ID = '{EscapeSql(motorpromocaoid)}'";

            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return (from DataRow reader in dt.Select()
                    select new SyncMotorPromocao
                    {
                        ID = reader["ID"].ToGuid()
                        ,
                        CampanhaID = reader["CampanhaID"].ToGuidNullable()
                        ,
                        Ativo = reader["Ativo"].ToBoolean()
                        ,
                        Codigo = reader["Codigo"].ToString()
                        ,
                        Descricao = reader["Descricao"].ToString()
                        ,
                        FormasPgtoPermitidasTipo = reader["FormasPgtoPermitidasTipo"].ToInt32(0)
                        ,
                        LojasPermitidasTipo = reader["LojasPermitidasTipo"].ToInt32(0)
                        ,
                        TextoPromocional = reader["TextoPromocional"].ToString()
                        ,
                        Titulo = reader["Titulo"].ToString()
                        ,
                        ValidadeAte = reader["ValidadeAte"].ToDateTime()
                        ,
                        ValidadeDe = reader["ValidadeDe"].ToDateTime()
                        ,
                        Aniversario = reader["Aniversario"].ToBoolean()
                        ,
                        TipoDescontoAniversario = reader["TipoDescontoAniversario"].ToInt32(0)
                        ,
                        BeneficioAniversario = reader["BeneficioAniversario"].ToDecimal(0)
                    }).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Computes promotion results for an order without writing anything. Promotions are
        /// processed in the order GetPromocoesAtivas returns them. They share one pool of one-unit
        /// copies, the order-discount value and the gift and adjustment totals, so a unit claimed
        /// by one rule is unavailable to every later rule or promotion. Results come back as
        /// descriptions, per-barcode commands in DescontoProdutos, an order discount string in
        /// DescontoPedido, gifts in Brinde and a cent adjustment in Acrescimo.
        /// </summary>
        public RetornoMotorPromocao GetMotorPromocao(DataApiMotor pedido)
        {
            try
            {
                // A missing parameter row reads as false. True means order discounts from
                // BeneficioTipo 0 keep the largest value; false starts valorpromocao at
                // decimal.MaxValue.
                bool _maiorvalor = this.GetParametro()?.Valor ?? false;
                string codigoFilial = pedido.Filial.CodigoFilial;
                string codigoCliente = pedido.Cliente.CodigoCliente;
                string formaPagamento = pedido.CodFormaPgto;
                Decimal descontoacrescimo = new Decimal();
                string mpIdDescPedido = string.Empty;
                int tipodescontopedido = 0;
                Decimal valorpromocao = new Decimal();
                // decimal.MaxValue marks "no order discount yet". The BeneficioTipo 0 branch
                // replaces it on first use, and it is reset to 0 before the order-discount output.
                if (!_maiorvalor) valorpromocao = decimal.MaxValue;
                List<string> mensagensPromocao = new List<string>();
                MotorPromocaoBeneficios itemBeneficio = new MotorPromocaoBeneficios();
                List<MotorPromocaoBeneficios> lstItemBeneficios = new List<MotorPromocaoBeneficios>();
                // Ids, as strings, of the promotions the derived layer finds active for this
                // branch, client and payment form.
                List<string> regrasAtivas = this.GetPromocoesAtivas(codigoFilial, codigoCliente, formaPagamento);
                RetornoMotorPromocao retorno = new RetornoMotorPromocao()
                {
                    Descricoes = new List<string>(),
                    DescontoPedido = "",
                    DescontoProdutos = new List<RetornoMotorPromocaoProdutos>()
                };
                // With no active promotion, the result is empty, and its lists are empty rather
                // than null.
                if (!regrasAtivas.Any())
                    return retorno;
                // The one-unit pool is built on the first promotion that has rules and is then
                // kept across all promotions. Building it again would hand units already used by
                // an earlier promotion to the next one.
                bool flag1 = true;
                List<MvLojaPedidoProduto> lstregranormalizada = new List<MvLojaPedidoProduto>();
                foreach (string item in regrasAtivas)
                {
                    List<MotorPromocaoRegras> lstPromocaoRegras = this.GetRegrasPromocao(item);
                    // Needs pedido.Cliente with a birth date. It is read for every promotion, even
                    // though only the rule-less ones use it.
                    int mesAniversario = pedido.Cliente.Aniversario.ToDateTime().Month;
                    int mesAtual = DateTime.Now.Month;
                    // A promotion with no rules is handled as a birthday promotion; promotions
                    // with rules never take this path.
                    if (lstPromocaoRegras.Count == 0)
                    {
                        // The birthday month must be the current month and the client needs a CPF.
                        // A birth date more than 150 years back, such as DateTime.MinValue, is
                        // rejected.
                        if (mesAniversario == mesAtual && !string.IsNullOrEmpty(pedido.Cliente?.CPF) && pedido.Cliente.Aniversario > DateTime.Now.AddYears(-150))
                        {
                            List<DateTime> listaconsultaaniversario = VerificarPromocaoAniversario(item, pedido.Cliente.CPF);
                            // One remote call per rule-less promotion. Any returned date in this
                            // year means the benefit was already taken this year, so nothing is
                            // granted.
                            if (!listaconsultaaniversario.Any(a => a.Year == DateTime.Now.Year))
                            {
                                // Loaded only after the remote check passes, so the database read
                                // is skipped for clients who already used the benefit this year.
                                SyncMotorPromocao motorPromocao = this.GetMotorPromocaoById(item);
                                // The header's Aniversario flag must be set; otherwise the
                                // promotion grants nothing even when the client qualifies.
                                if (motorPromocao.Aniversario)
                                {
                                    retorno.Descricoes.Add(motorPromocao.Titulo);
                                    retorno.idPromocao = motorPromocao.ID.ToString();
                                    // TipoDescontoAniversario 0 gives a percentage of the order.
                                    // The sum of PrecoLiquido × Qtde, minus the order's Desconto,
                                    // is multiplied by the benefit and divided by 100. Example:
                                    // lines worth 200, Desconto 20 and benefit 10 give 180 × 10 /
                                    // 100 = 18, stored as "18".
                                    if (motorPromocao.TipoDescontoAniversario == 0)
                                    {
                                        decimal desconto = pedido.Itens.LojaPedidoProduto.Sum(a => (a.PrecoLiquido * a.Qtde));
                                        desconto = desconto - pedido.Desconto;
                                        var r = desconto * motorPromocao.BeneficioAniversario.ToDecimal(0) / 100;
                                        // Written with the current culture's "0.##" format and
                                        // without a % sign. valorpromocao is untouched, so this
                                        // value gets no order-discount description at the end, and
                                        // a later promotion with rules can overwrite
                                        // DescontoPedido.
                                        retorno.DescontoPedido = r.ToString("0.##");
                                    }
                                    else
                                    {
                                        // Any other type stores the order net of the benefit, not
                                        // the benefit itself. Example: 200 − 20 − 30 = 150 becomes
                                        // "150" for a benefit of 30.
                                        decimal desconto = pedido.Itens.LojaPedidoProduto.Sum(a => (a.PrecoLiquido * a.Qtde));
                                        desconto = desconto - pedido.Desconto;
                                        var r = desconto - motorPromocao.BeneficioAniversario.ToDecimal(0);
                                        retorno.DescontoPedido = r.ToString("0.##");
                                    }
                                }
                            }
                        }
                        else if (regrasAtivas.Count == 1)
                        {
                            // Reached when the birthday test fails and this is the only active
                            // promotion: a fresh empty result is returned at once. With several
                            // active promotions, the loop just moves on.
                            return new RetornoMotorPromocao()
                            {
                                Descricoes = new List<string>(),
                                DescontoPedido = "",
                                DescontoProdutos = new List<RetornoMotorPromocaoProdutos>()
                            };
                        }
                    }
                    else
                    {
                        if (!lstPromocaoRegras.Any())
                        {
                            continue;
                        }
                        MvItens mvItens = pedido.Itens;
                        List<string> lstComandos = new List<string>();
                        var itensregras = new List<ResultadoPromocao>();
                        if (flag1)
                        {
                            flag1 = false;
                            lstregranormalizada = NormalizaItens(pedido);
                        }
                        // Quantity rules (TipoRegra 0) come first, ordered so that rules needing
                        // more slot-1 units claim before rules needing fewer.
                        foreach (MotorPromocaoRegras motorPromocaoRegras in lstPromocaoRegras.Where(a => a.TipoRegra == 0).OrderByDescending(a => a.QuantidadeAtributo1))
                        {
                            var itensUtilizados = new List<ResultadoPromocao>();
                            string nomeParametro = "";
                            string valorParametro = "";
                            int n_qtde = 0;
                            // Each pass of the loop below claims at most one complete set for this
                            // rule. count caps the loop at 100 passes, so a rule grants at most
                            // 100 sets in one call.
                            int count = 0;
                            while (true)
                            {
                                ++count;
                                // Stops once the pool is empty or the cap is reached. The inner
                                // breaks stop it when any slot lacks units.
                                if (lstregranormalizada.Any() && count <= 100)
                                {
                                    List<ResultadoPromocao> listAtributo1 = new List<ResultadoPromocao>();
                                    List<ResultadoPromocao> listAtributo2 = new List<ResultadoPromocao>();
                                    List<ResultadoPromocao> listAtributo3 = new List<ResultadoPromocao>();
                                    List<ResultadoPromocao> listAtributo4 = new List<ResultadoPromocao>();
                                    List<ResultadoPromocao> listAtributo5 = new List<ResultadoPromocao>();
                                    // Slot 1 of the rule is read by property name through
                                    // reflection. The name is upper-cased so stored names such as
                                    // "Grupo" match the upper-case names tested in GetItemRegra
                                    // and GetCountItensRegra.
                                    nomeParametro = motorPromocaoRegras.GetType().GetProperty("NomeAtributo" + 1).GetValue(motorPromocaoRegras, null).ToString().ToUpper();
                                    valorParametro = motorPromocaoRegras.GetType().GetProperty("ValorAtributo" + 1).GetValue(motorPromocaoRegras, null).ToString();
                                    n_qtde = motorPromocaoRegras.GetType().GetProperty("QuantidadeAtributo" + 1).GetValue(motorPromocaoRegras, null).ToInt32(0);
                                    int _verificaritemregracount = 0;
                                    List<MvLojaPedidoProduto> _verificaritemregra = new List<MvLojaPedidoProduto>();
                                    // An empty name means the slot is unused and claims nothing.
                                    if (!string.IsNullOrWhiteSpace(nomeParametro))
                                    {
                                        // Counts free units matching the slot. With fewer than the
                                        // slot needs, every unit claimed earlier in this pass goes
                                        // back to the pool and the rule stops, so a rule never
                                        // keeps a partial set.
                                        _verificaritemregracount = this.GetCountItensRegra(lstregranormalizada, valorParametro, nomeParametro);
                                        if (_verificaritemregracount < n_qtde)
                                        {
                                            foreach (var item2 in _verificaritemregra)
                                            {
                                                lstregranormalizada.Add(item2);
                                            }
                                            _verificaritemregra = new List<MvLojaPedidoProduto>();
                                            break;
                                        }

                                        // Claims the slot's units one by one. GetItemRegra lists
                                        // matching free units, dearest first, or cheapest first
                                        // for BeneficioTipo 2. VerificaItemComMultiAtributo then
                                        // picks one that matches no other slot of the rule,
                                        // falling back to the first listed. Removing it from the
                                        // pool stops the next iteration from claiming the same
                                        // copy.
                                        for (int index = 0; index < n_qtde; ++index)
                                        {
                                            var itemregranormalizada = this.GetItemRegra(lstregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras.ID);
                                            var verificaritemregra = this.VerificaItemComMultiAtributo(itemregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras, motorPromocaoRegras.ID);
                                            if (verificaritemregra == null) verificaritemregra = itemregranormalizada.FirstOrDefault();
                                            _verificaritemregra.Add(verificaritemregra);
                                            lstregranormalizada.Remove(verificaritemregra);
                                            // valorAtributo records the slot number as text. The
                                            // benefit step later uses it to choose BeneficioValorN
                                            // and TipoDescontoN.
                                            listAtributo1.Add(new ResultadoPromocao { pedprod = verificaritemregra, descricao = motorPromocaoRegras.Descricao, valorAtributo = "1", IDRegra = motorPromocaoRegras.ID.ToString() });
                                        }
                                    }
                                    // Slots 2 to 5 repeat the slot-1 steps with their own list and
                                    // number. _verificaritemregra keeps collecting every unit
                                    // claimed in this pass, so a shortfall in a later slot returns
                                    // the earlier slots' units too.
                                    nomeParametro = motorPromocaoRegras.GetType().GetProperty("NomeAtributo" + 2).GetValue(motorPromocaoRegras, null).ToString().ToUpper();
                                    valorParametro = motorPromocaoRegras.GetType().GetProperty("ValorAtributo" + 2).GetValue(motorPromocaoRegras, null).ToString();
                                    n_qtde = motorPromocaoRegras.GetType().GetProperty("QuantidadeAtributo" + 2).GetValue(motorPromocaoRegras, null).ToInt32(0);
                                    _verificaritemregracount = 0;
                                    if (!string.IsNullOrWhiteSpace(nomeParametro))
                                    {
                                        _verificaritemregracount = GetCountItensRegra(lstregranormalizada, valorParametro, nomeParametro);
                                        if (_verificaritemregracount < n_qtde)
                                        {
                                            foreach (var item2 in _verificaritemregra)
                                            {
                                                lstregranormalizada.Add(item2);
                                            }
                                            _verificaritemregra = new List<MvLojaPedidoProduto>();
                                            break;
                                        }

                                        for (int index = 0; index < n_qtde; ++index)
                                        {
                                            var itemregranormalizada = this.GetItemRegra(lstregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras.ID);
                                            var verificaritemregra = this.VerificaItemComMultiAtributo(itemregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras, motorPromocaoRegras.ID);
                                            if (verificaritemregra == null) verificaritemregra = itemregranormalizada.FirstOrDefault();
                                            _verificaritemregra.Add(verificaritemregra);
                                            lstregranormalizada.Remove(verificaritemregra);
                                            listAtributo2.Add(new ResultadoPromocao { pedprod = verificaritemregra, descricao = motorPromocaoRegras.Descricao, valorAtributo = "2", IDRegra = motorPromocaoRegras.ID.ToString() });
                                        }
                                    }

                                    nomeParametro = motorPromocaoRegras.GetType().GetProperty("NomeAtributo" + 3).GetValue(motorPromocaoRegras, null).ToString().ToUpper();
                                    valorParametro = motorPromocaoRegras.GetType().GetProperty("ValorAtributo" + 3).GetValue(motorPromocaoRegras, null).ToString();
                                    n_qtde = motorPromocaoRegras.GetType().GetProperty("QuantidadeAtributo" + 3).GetValue(motorPromocaoRegras, null).ToInt32(0);
                                    _verificaritemregracount = 0;
                                    if (!string.IsNullOrWhiteSpace(nomeParametro))
                                    {
                                        _verificaritemregracount = GetCountItensRegra(lstregranormalizada, valorParametro, nomeParametro);
                                        if (_verificaritemregracount < n_qtde)
                                        {
                                            foreach (var item2 in _verificaritemregra)
                                            {
                                                lstregranormalizada.Add(item2);
                                            }
                                            _verificaritemregra = new List<MvLojaPedidoProduto>();
                                            break;
                                        }

                                        for (int index = 0; index < n_qtde; ++index)
                                        {
                                            var itemregranormalizada = this.GetItemRegra(lstregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras.ID);
                                            var verificaritemregra = this.VerificaItemComMultiAtributo(itemregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras, motorPromocaoRegras.ID);
                                            if (verificaritemregra == null) verificaritemregra = itemregranormalizada.FirstOrDefault();
                                            _verificaritemregra.Add(verificaritemregra);
                                            lstregranormalizada.Remove(verificaritemregra);
                                            listAtributo3.Add(new ResultadoPromocao { pedprod = verificaritemregra, descricao = motorPromocaoRegras.Descricao, valorAtributo = "3", IDRegra = motorPromocaoRegras.ID.ToString() });
                                        }
                                    }

                                    nomeParametro = motorPromocaoRegras.GetType().GetProperty("NomeAtributo" + 4).GetValue(motorPromocaoRegras, null).ToString().ToUpper();
                                    valorParametro = motorPromocaoRegras.GetType().GetProperty("ValorAtributo" + 4).GetValue(motorPromocaoRegras, null).ToString();
                                    n_qtde = motorPromocaoRegras.GetType().GetProperty("QuantidadeAtributo" + 4).GetValue(motorPromocaoRegras, null).ToInt32(0);
                                    _verificaritemregracount = 0;
                                    if (!string.IsNullOrWhiteSpace(nomeParametro))
                                    {
                                        _verificaritemregracount = GetCountItensRegra(lstregranormalizada, valorParametro, nomeParametro);
                                        if (_verificaritemregracount < n_qtde)
                                        {
                                            foreach (var item2 in _verificaritemregra)
                                            {
                                                lstregranormalizada.Add(item2);
                                            }
                                            _verificaritemregra = new List<MvLojaPedidoProduto>();
                                            break;
                                        }

                                        for (int index = 0; index < n_qtde; ++index)
                                        {
                                            var itemregranormalizada = this.GetItemRegra(lstregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras.ID);
                                            var verificaritemregra = this.VerificaItemComMultiAtributo(itemregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras, motorPromocaoRegras.ID);
                                            if (verificaritemregra == null) verificaritemregra = itemregranormalizada.FirstOrDefault();
                                            _verificaritemregra.Add(verificaritemregra);
                                            lstregranormalizada.Remove(verificaritemregra);
                                            listAtributo4.Add(new ResultadoPromocao { pedprod = verificaritemregra, descricao = motorPromocaoRegras.Descricao, valorAtributo = "4", IDRegra = motorPromocaoRegras.ID.ToString() });
                                        }
                                    }

                                    nomeParametro = motorPromocaoRegras.GetType().GetProperty("NomeAtributo" + 5).GetValue(motorPromocaoRegras, null).ToString().ToUpper();
                                    valorParametro = motorPromocaoRegras.GetType().GetProperty("ValorAtributo" + 5).GetValue(motorPromocaoRegras, null).ToString();
                                    n_qtde = motorPromocaoRegras.GetType().GetProperty("QuantidadeAtributo" + 5).GetValue(motorPromocaoRegras, null).ToInt32(0);
                                    _verificaritemregracount = 0;
                                    if (!string.IsNullOrWhiteSpace(nomeParametro))
                                    {
                                        _verificaritemregracount = GetCountItensRegra(lstregranormalizada, valorParametro, nomeParametro);
                                        if (_verificaritemregracount < n_qtde)
                                        {
                                            foreach (var item2 in _verificaritemregra)
                                            {
                                                lstregranormalizada.Add(item2);
                                            }
                                            _verificaritemregra = new List<MvLojaPedidoProduto>();
                                            break;
                                        }

                                        for (int index = 0; index < n_qtde; ++index)
                                        {
                                            var itemregranormalizada = this.GetItemRegra(lstregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras.ID);
                                            var verificaritemregra = this.VerificaItemComMultiAtributo(itemregranormalizada, valorParametro, nomeParametro, motorPromocaoRegras, motorPromocaoRegras.ID);
                                            if (verificaritemregra == null) verificaritemregra = itemregranormalizada.FirstOrDefault();
                                            _verificaritemregra.Add(verificaritemregra);
                                            lstregranormalizada.Remove(verificaritemregra);
                                            listAtributo5.Add(new ResultadoPromocao { pedprod = verificaritemregra, descricao = motorPromocaoRegras.Descricao, valorAtributo = "5", IDRegra = motorPromocaoRegras.ID.ToString() });
                                        }
                                    }
                                    // A complete set has been claimed. All units of the pass go
                                    // back to the pool, then MoveItensUtilizados takes those with
                                    // Qtde above 0 out again into itensUtilizados. Normalised
                                    // units have Qtde 1, so the whole set ends up used. A rule
                                    // whose slots all have empty names claims nothing and runs all
                                    // 100 passes.
                                    foreach (var item2 in _verificaritemregra)
                                    {
                                        lstregranormalizada.Add(item2);
                                    }
                                    _verificaritemregra = new List<MvLojaPedidoProduto>();
                                    MoveItensUtilizados(lstregranormalizada, itensUtilizados, listAtributo1, listAtributo2, listAtributo3, listAtributo4, listAtributo5);
                                }
                                else
                                    break;
                            }
                            // Only the rule's first benefit row counts. A quantity rule needs at
                            // least one benefit row here; with none, the property read throws and
                            // the outer catch wraps it.
                            itemBeneficio = GetMotorPromocaoBeneficios(motorPromocaoRegras.ID).FirstOrDefault();
                            // BeneficioTipo 2 gives the percentage to the cheapest units, one unit
                            // per complete set. Example: slot 1 needs 2 and slot 2 needs 1, so a
                            // set has 3 units; 6 claimed units make 6 / 3 = 2 sets, and the two
                            // cheapest claimed units each get BeneficioValor1 percent of their
                            // price.
                            if (itemBeneficio.BeneficioTipo == 2 && itensUtilizados.Count() > 0) //quantidade por valor
                            {
                                int? cnt_pes1 = motorPromocaoRegras.QuantidadeAtributo1 == null ? 0 : motorPromocaoRegras.QuantidadeAtributo1;
                                int? cnt_pes2 = motorPromocaoRegras.QuantidadeAtributo2 == null ? 0 : motorPromocaoRegras.QuantidadeAtributo2;
                                int? cnt_pes3 = motorPromocaoRegras.QuantidadeAtributo3 == null ? 0 : motorPromocaoRegras.QuantidadeAtributo3;
                                int? cnt_pes4 = motorPromocaoRegras.QuantidadeAtributo4 == null ? 0 : motorPromocaoRegras.QuantidadeAtributo4;
                                int? cnt_pes5 = motorPromocaoRegras.QuantidadeAtributo5 == null ? 0 : motorPromocaoRegras.QuantidadeAtributo5;
                                var auxcnt_pes = cnt_pes1 + cnt_pes2;
                                var auxcnt_pes2 = auxcnt_pes + cnt_pes3;
                                var auxcnt_pes3 = auxcnt_pes2 + cnt_pes4;
                                var auxcnt_pes4 = auxcnt_pes3 + cnt_pes5;
                                int a_qtde_produtos = itensUtilizados.Count();
                                int? a_qtde_peso = auxcnt_pes4;

                                // Integer division, so only whole sets count.
                                int? qtde_x_peso = a_qtde_produtos / a_qtde_peso;
                                // Same list object, not a copy, so the Remove below also shrinks
                                // itensUtilizados.
                                var _itensUtilizados = itensUtilizados;
                                var retornopromocaoslogica = new RetornoMotorPromocao();
                                retornopromocaoslogica.DescontoProdutos = new List<RetornoMotorPromocaoProdutos>();
                                for (int cont = 0; cont < qtde_x_peso; cont++)
                                {
                                    // Picks the cheapest remaining claimed unit. Two chosen units
                                    // with the same barcode add their amounts into one entry.
                                    var menorValorProduto = _itensUtilizados.OrderBy(obj => obj.pedprod.PrecoLiquido).FirstOrDefault();
                                    var _produtoscalculados = itensUtilizados.Where(a => a.pedprod.CodigoBarra == menorValorProduto.pedprod.CodigoBarra);
                                    decimal percentual = itemBeneficio.BeneficioValor1;
                                    _itensUtilizados.Remove(menorValorProduto);
                                    var vl_desconto = retornopromocaoslogica.DescontoProdutos.FirstOrDefault(a => a.Produto == menorValorProduto.pedprod.CodigoBarra);
                                    if (vl_desconto != null)
                                    {
                                        retornopromocaoslogica.DescontoProdutos.Remove(vl_desconto);
                                        // Example: BeneficioValor1 50 and two chosen units of
                                        // price 40 with the same barcode give 20 + 20 = 40 on that
                                        // barcode.
                                        vl_desconto.ValorProduto += (percentual * (menorValorProduto.pedprod.PrecoLiquido / 100));
                                        retornopromocaoslogica.DescontoProdutos.Add(vl_desconto);

                                    }
                                    else
                                    {
                                        vl_desconto = new RetornoMotorPromocaoProdutos();
                                        vl_desconto.Produto = menorValorProduto.pedprod.CodigoBarra;
                                        vl_desconto.ValorProduto = (percentual * menorValorProduto.pedprod.PrecoLiquido / 100);
                                        retornopromocaoslogica.DescontoProdutos.Add(vl_desconto);
                                    }
                                }

                                // Each barcode's total amount becomes a percentage of its whole
                                // line, taken from the first order line with that barcode.
                                // Example: 40 / (40 × 2) × 100 = 50.00 for a line of 2 units at
                                // 40. The command is "barcode,50.00", with % added when
                                // TipoDesconto1 is 0, followed by ",promotionId".
                                foreach (var produtoCalculado in retornopromocaoslogica.DescontoProdutos.Select(a => a.Produto).Distinct())
                                {
                                    var produtos = retornopromocaoslogica.DescontoProdutos.Where(a => a.Produto == produtoCalculado);
                                    var vlr_desconto = produtos.Sum(a => a.ValorProduto);
                                    var produtocomdesconto = mvItens.LojaPedidoProduto.FirstOrDefault(a => a.CodigoBarra == produtoCalculado);
                                    var a_v_desconto = (vlr_desconto / (produtocomdesconto.PrecoLiquido * produtocomdesconto.Qtde) * 100);
                                    // Invariant culture keeps the decimal point a dot, since
                                    // commas separate the command's fields.
                                    string command_user = produtos.FirstOrDefault().Produto.Trim() + "," + a_v_desconto.ToString("f2", CultureInfo.InvariantCulture);
                                    tipodescontopedido = itemBeneficio.TipoDesconto1;
                                    if (tipodescontopedido == 0)
                                        command_user += "%";
                                    command_user += "," + item;
                                    lstComandos.Add(command_user);
                                    retorno.Descricoes.Add(motorPromocaoRegras.Descricao);
                                }

                            }
                            else
                            {
                                // Other benefit types work through per-barcode values.
                                // totalpercentual and totalpercentualacimade100 track fixed
                                // amounts spread over lines and the cents added when flooring;
                                // after the loop they are compared with the amount the rule should
                                // give.
                                bool _atualizarpercentualacimade100 = false, _atualizarpercentualacimadeDesconto = false;
                                decimal totalpercentual = 0, totalpercentualacimade100 = 0;
                                var itembeneficio = new MotorPromocaoBeneficios();

                                // All claimed units of this rule carry its id, so the first one's
                                // benefit is the rule's own. With nothing claimed, the loop below
                                // does not run.
                                if (itensUtilizados.Count > 0)
                                    itembeneficio = GetMotorPromocaoBeneficios(itensUtilizados.FirstOrDefault().IDRegra.ToGuid()).FirstOrDefault();
                                // One pass per barcode. qtde2 is the quantity on the first order
                                // line with that barcode, and qtde is how many of its units this
                                // rule claimed.
                                foreach (var itemuutilizado in itensUtilizados.Select(a => a.pedprod.CodigoBarra).Distinct())
                                {
                                    var itemfiliallogica = mvItens.LojaPedidoProduto.FirstOrDefault(a => a.CodigoBarra == itemuutilizado);
                                    decimal qtde2 = Convert.ToDecimal(itemfiliallogica.Qtde);
                                    decimal qtde = Convert.ToDecimal(itensUtilizados.Where(a => a.pedprod.CodigoBarra == itemuutilizado).Count());
                                    var var_itensutiliziados = itensUtilizados.Where(a => a.pedprod.CodigoBarra == itemuutilizado);
                                    string command_user = "";
                                    decimal valor = 0;
                                    int _tipodesconto = 0;
                                    int n_beneficio = itembeneficio.BeneficioTipo;
                                    tipodescontopedido = itembeneficio.TipoDesconto1;
                                    // The slot of the first claimed unit of the barcode picks the
                                    // value and discount type. If the barcode filled more than one
                                    // slot, only that first slot counts.
                                    if (var_itensutiliziados.FirstOrDefault().valorAtributo == "1")
                                    {
                                        valor = itembeneficio.BeneficioValor1;
                                        _tipodesconto = itembeneficio.TipoDesconto1;
                                    }

                                    if (var_itensutiliziados.FirstOrDefault().valorAtributo == "2")
                                    {
                                        valor = itembeneficio.BeneficioValor2;
                                        _tipodesconto = itembeneficio.TipoDesconto2;
                                    }

                                    if (var_itensutiliziados.FirstOrDefault().valorAtributo == "3")
                                    {
                                        valor = itembeneficio.BeneficioValor3;
                                        _tipodesconto = itembeneficio.TipoDesconto3;
                                    }

                                    if (var_itensutiliziados.FirstOrDefault().valorAtributo == "4")
                                    {
                                        valor = itembeneficio.BeneficioValor4;
                                        _tipodesconto = itembeneficio.TipoDesconto4;
                                    }

                                    if (var_itensutiliziados.FirstOrDefault().valorAtributo == "5")
                                    {
                                        valor = itembeneficio.BeneficioValor5;
                                        _tipodesconto = itembeneficio.TipoDesconto5;
                                    }

                                    // The rule description is added once. It is not added for
                                    // BeneficioTipo 0, whose order discount gets its own line at
                                    // the end.
                                    if (!retorno.Descricoes.Any(a => a == itensUtilizados.Where(x => x.pedprod.CodigoBarra == itemuutilizado).FirstOrDefault().descricao) && n_beneficio != 0)
                                        retorno.Descricoes.Add(itensUtilizados.Where(a => a.pedprod.CodigoBarra == itemuutilizado).FirstOrDefault().descricao);
                                    decimal resultado = 0;
                                    ResultadoPromocao _itemselecionado;
                                    decimal a_valorcalculado;

                                    // BeneficioTipo 0 feeds the order discount instead of an item
                                    // command. The first value replaces 0 or the MaxValue mark. A
                                    // later value replaces it only when _maiorvalor is on and the
                                    // value is positive and larger, or when _maiorvalor is off and
                                    // the value is negative and smaller. Example with _maiorvalor
                                    // on: 10 then 15 gives 15, and 15 then 10 keeps 15.
                                    if (n_beneficio == 0)
                                    {
                                        if (valorpromocao == 0 || valorpromocao == decimal.MaxValue)
                                        {
                                            valorpromocao = valor;
                                        }
                                        else
                                        {
                                            if (_maiorvalor && valor > 0 && valor > valorpromocao)
                                            {
                                                valorpromocao = valor;
                                            }

                                            if (!_maiorvalor && valor < 0 && valor < valorpromocao)
                                            {
                                                valorpromocao = valor;
                                            }
                                        }

                                        // The order discount is credited to the last promotion
                                        // that reached this branch.
                                        mpIdDescPedido = item;
                                    }
                                    else if (n_beneficio == 1)
                                    {
                                        // A percentage on a multi-unit line is spread over the
                                        // whole line: (qtde × valor + earlier claims'
                                        // qtdeUtilizada × PercentualAplicado) / qtde2, since the
                                        // ×100 and /100 steps cancel. Example: 2 of 3 units at 30%
                                        // gives 60 / 3 = 20% for the line.
                                        if (_tipodesconto == 0)
                                        {
                                            if (qtde2 > 1)
                                            {
                                                a_valorcalculado = ((qtde * 100) / 100) * valor;

                                                // Earlier claims come from rules of this same
                                                // promotion on this barcode, recorded in itensregras
                                                // below. itensregras starts empty for each
                                                // promotion.
                                                var itemutilizacao = itensregras.FirstOrDefault(a => a.pedprod.CodigoBarra == itemuutilizado);
                                                if (itemutilizacao != null && itemutilizacao.Regras != null)
                                                {
                                                    foreach (var itemregras in itemutilizacao.Regras)
                                                    {
                                                        a_valorcalculado += ((itemregras.qtdeUtilizada * 100) / 100) * itemregras.PercentualAplicado;
                                                    }
                                                }
                                                resultado = (((a_valorcalculado) / (qtde2 * 100)) * 100);
                                            }
                                            else
                                            {
                                                // A single-unit line takes the value as it is.
                                                resultado = valor;
                                            }

                                        }
                                        else
                                        {
                                            // A fixed amount is scaled by the share of the line
                                            // claimed. Example: valor 10 with 2 of 4 units claimed
                                            // gives 10 × 2 / 4 = 5, while a fully claimed line
                                            // keeps 10.
                                            if (qtde2 > 1)
                                            {
                                                if (qtde != qtde2)
                                                {
                                                    resultado = (valor * qtde / qtde2);
                                                }
                                                else
                                                {
                                                    resultado = valor;
                                                }

                                            }
                                            else
                                            {
                                                resultado = valor;
                                            }
                                        }
                                    }
                                    else if (n_beneficio == 3)
                                    {
                                        // BeneficioTipo 3 grants one gift per complete set.
                                        // Example: a set of 2 with 4 claimed units gives 2 gifts,
                                        // Brinde "|gift|gift", and adds 0.01 per gift to
                                        // descontoacrescimo. QuantidadeAtributo1 has no ?? 0, so a
                                        // null value makes the lifted sum null and the loop grants
                                        // nothing.
                                        int? n_total = motorPromocaoRegras.QuantidadeAtributo1 + (motorPromocaoRegras.QuantidadeAtributo2 ?? 0) + (motorPromocaoRegras.QuantidadeAtributo3 ?? 0) + (motorPromocaoRegras.QuantidadeAtributo4 ?? 0) + (motorPromocaoRegras.QuantidadeAtributo5 ?? 0);

                                        int? qtde_resultante = (itensUtilizados.Count / n_total);
                                        for (int i = 0; i < qtde_resultante; i++)
                                        {
                                            if (retorno.Brinde == null) retorno.Brinde = string.Empty;
                                            retorno.Brinde += "|" + itembeneficio.Brinde;
                                            descontoacrescimo += Convert.ToDecimal(0.01);

                                        }
                                    }

                                    // Records this claim (units and value) under the barcode, so a
                                    // later rule of the same promotion blends it into its
                                    // percentage.
                                    _itemselecionado = new ResultadoPromocao();
                                    if (itensregras.Where(a => a.pedprod.CodigoBarra == itemuutilizado).Any())
                                        _itemselecionado = itensregras.Where(a => a.pedprod.CodigoBarra == itemuutilizado).FirstOrDefault();
                                    else
                                        _itemselecionado.pedprod = itemfiliallogica;
                                    if (_itemselecionado.Regras == null)
                                        _itemselecionado.Regras = new List<RegrasUtilizadas>();
                                    _itemselecionado.Regras.Add(new RegrasUtilizadas { qtdeUtilizada = qtde, PercentualAplicado = valor });
                                    itensregras.Add(_itemselecionado);
                                    // Only benefit types 1 and 2 produce an item command here.
                                    if (n_beneficio == 1 || n_beneficio == 2)
                                    {
                                        // Percentages go out in the form "barcode,20.00%".
                                        if (_tipodesconto == 0)
                                            command_user = itemuutilizado + "," + resultado.ToString("f2", CultureInfo.InvariantCulture) + "%";
                                        else
                                        {
                                            // A fixed amount with more than two decimals is
                                            // floored to cents. Once per rule, 0.01 per complete
                                            // set is added to descontoacrescimo, and the same
                                            // cents are counted in totalpercentualacimade100 for
                                            // the check after the loop.
                                            var teste = Math.Round(resultado, 2, MidpointRounding.AwayFromZero);
                                            if (teste != resultado)
                                            {
                                                if (!_atualizarpercentualacimade100)
                                                {
                                                    int? n_total = motorPromocaoRegras.QuantidadeAtributo1 + (motorPromocaoRegras.QuantidadeAtributo2 ?? 0) + (motorPromocaoRegras.QuantidadeAtributo3 ?? 0) + (motorPromocaoRegras.QuantidadeAtributo4 ?? 0) + (motorPromocaoRegras.QuantidadeAtributo5 ?? 0);

                                                    int? qtde_resultante = (itensUtilizados.Count / n_total);
                                                    for (int i = 0; i < qtde_resultante; i++)
                                                    {
                                                        descontoacrescimo += Convert.ToDecimal(0.01);
                                                        totalpercentualacimade100 += Convert.ToDecimal(0.01);

                                                    }

                                                    _atualizarpercentualacimade100 = true;
                                                }

                                                // Example: 10 × 2 / 3 = 6.666… becomes 6.66.
                                                resultado = Math.Floor(resultado * 100) / 100;
                                            }

                                            // The amount spread over the whole line, e.g. 6.66 × 3
                                            // = 19.98.
                                            totalpercentual += (resultado * qtde2);
                                            command_user = itemuutilizado + "," + resultado.ToString("f2", CultureInfo.InvariantCulture);
                                        }

                                        // One command per barcode per promotion. A later rule's
                                        // command for the same barcode replaces the earlier one;
                                        // for percentages, the blending above already includes the
                                        // earlier claim.
                                        var strtoken = lstComandos.FirstOrDefault(a => a.StartsWith(itemuutilizado + ","));

                                        // Commands take the form "barcode,value[%],promotionId"
                                        // and are split on commas at the end.
                                        command_user = command_user + "," + item;
                                        if (string.IsNullOrWhiteSpace(strtoken))
                                        {
                                            lstComandos.Add(command_user);
                                        }
                                        else
                                        {
                                            lstComandos.RemoveAll(a => a.StartsWith(itemuutilizado + ","));
                                            lstComandos.Add(command_user);
                                        }
                                    }
                                }

                                // When the benefit has no second value, the rule's full amount is
                                // compared with what was spread plus the added cents. The full
                                // amount is BeneficioValor1 × claimed units, floored to cents, and
                                // any gap goes into descontoacrescimo. Example: valor 10, 2 units
                                // of a 3-unit line, sets of 1: expected 20.00, spread 19.98 + 0.02
                                // added = 20.00, so nothing more is added. totalpercentual stays 0
                                // for percentages, which skips this check.
                                if (itembeneficio.BeneficioValor2 == 0)
                                {
                                    decimal a_descontopormultiplo = Math.Floor(itembeneficio.BeneficioValor1 * itensUtilizados.Count() * 100) / 100;
                                    if (totalpercentual != 0 && totalpercentual + totalpercentualacimade100 < a_descontopormultiplo)
                                    {
                                        descontoacrescimo += (a_descontopormultiplo - (totalpercentual + totalpercentualacimade100));
                                    }
                                }

                            }
                        }
                        retorno.Descricoes = retorno.Descricoes;
                        // Order-value rules (TipoRegra 1) choose a tier from the order total net
                        // of item discounts. ValorAtributo1 to 5 are ascending thresholds. The
                        // tier the total falls in sets valorpromocao, the promotion and the
                        // discount type directly, without the largest/smallest comparison. Example
                        // with thresholds 100 and 200 only: a total of 150 takes BeneficioValor1,
                        // 250 takes BeneficioValor2, and 90 takes none.
                        foreach (MotorPromocaoRegras motorPromocaoRegras in lstPromocaoRegras.Where(a => a.TipoRegra == 1).ToList())
                        {
                            decimal a_valortotalpedido = pedido.Itens.LojaPedidoProduto.Sum(a => (a.PrecoLiquido - a.DescontoItem) * a.Qtde);
                            // itemBeneficio is reassigned here, so the checks after this loop see
                            // the last order-value rule's benefit.
                            itemBeneficio = GetMotorPromocaoBeneficios(motorPromocaoRegras.ID).FirstOrDefault();
                            decimal n_tipocredito1 = motorPromocaoRegras.ValorAtributo1.ToDecimal(0);
                            decimal n_tipocredito2 = motorPromocaoRegras.ValorAtributo2.ToDecimal(0);
                            decimal n_tipocredito3 = motorPromocaoRegras.ValorAtributo3.ToDecimal(0);
                            decimal n_tipocredito4 = motorPromocaoRegras.ValorAtributo4.ToDecimal(0);
                            decimal n_tipocredito5 = motorPromocaoRegras.ValorAtributo5.ToDecimal(0);

                            if (n_tipocredito2 > 0)
                            {
                                if (a_valortotalpedido >= n_tipocredito1 && a_valortotalpedido < n_tipocredito2)
                                {
                                    valorpromocao = itemBeneficio.BeneficioValor1;
                                    mpIdDescPedido = item;
                                    tipodescontopedido = itemBeneficio.TipoDesconto1;
                                }
                            }
                            else if (a_valortotalpedido >= n_tipocredito1 && n_tipocredito1 > 0)
                            {
                                valorpromocao = itemBeneficio.BeneficioValor1;
                                mpIdDescPedido = item;
                                tipodescontopedido = itemBeneficio.TipoDesconto1;
                            }

                            if (n_tipocredito3 > 0)
                            {
                                if (a_valortotalpedido >= n_tipocredito2 && a_valortotalpedido < n_tipocredito3)
                                {
                                    valorpromocao = itemBeneficio.BeneficioValor2;
                                    mpIdDescPedido = item;
                                    tipodescontopedido = itemBeneficio.TipoDesconto2;
                                }
                            }
                            else if (a_valortotalpedido >= n_tipocredito2 && n_tipocredito2 > 0)
                            {
                                valorpromocao = itemBeneficio.BeneficioValor2;
                                mpIdDescPedido = item;
                                tipodescontopedido = itemBeneficio.TipoDesconto2;
                            }

                            if (n_tipocredito4 > 0)
                            {
                                if (a_valortotalpedido >= n_tipocredito3 && a_valortotalpedido < n_tipocredito4)
                                {
                                    valorpromocao = itemBeneficio.BeneficioValor3;
                                    mpIdDescPedido = item;

                                    tipodescontopedido = itemBeneficio.TipoDesconto3;
                                }
                            }
                            else if (a_valortotalpedido >= n_tipocredito3 && n_tipocredito3 > 0)
                            {
                                valorpromocao = itemBeneficio.BeneficioValor3;
                                mpIdDescPedido = item;
                                tipodescontopedido = itemBeneficio.TipoDesconto3;
                            }

                            if (n_tipocredito5 > 0)
                            {
                                if (a_valortotalpedido >= n_tipocredito4 && a_valortotalpedido < n_tipocredito5)
                                {
                                    valorpromocao = itemBeneficio.BeneficioValor4;
                                    mpIdDescPedido = item;
                                    tipodescontopedido = itemBeneficio.TipoDesconto4;
                                }
                                else if (a_valortotalpedido >= n_tipocredito5)
                                {
                                    valorpromocao = itemBeneficio.BeneficioValor5;
                                    mpIdDescPedido = item;
                                    tipodescontopedido = itemBeneficio.TipoDesconto5;
                                }
                            }
                            else if (a_valortotalpedido >= n_tipocredito4 && n_tipocredito4 > 0)
                            {
                                valorpromocao = itemBeneficio.BeneficioValor4;
                                mpIdDescPedido = item;
                                tipodescontopedido = itemBeneficio.TipoDesconto4;
                            }
                        }

                        // Clears the "not set" mark so no promotion ends with MaxValue as a
                        // discount.
                        if (valorpromocao == decimal.MaxValue) valorpromocao = 0;
                        // DescontoPedido is written for a positive value when the benefit last
                        // read is type 0 or the promotion has an order-value rule. It is formatted
                        // with a dot and two decimals, e.g. "15.00", and overwrites any earlier
                        // promotion's value.
                        if ((itemBeneficio.BeneficioTipo == 0 || lstPromocaoRegras.Where(a => a.TipoRegra == 1).Any()) && valorpromocao > 0)
                        {
                            retorno.DescontoPedido = valorpromocao.ToString("f2", CultureInfo.InvariantCulture);
                            retorno.idPromocao = mpIdDescPedido;
                        }

                        // A percentage discount type adds a % sign, giving e.g. "15.00%".
                        if (tipodescontopedido == 0 && (itemBeneficio.BeneficioTipo == 0 || lstPromocaoRegras.Where(a => a.TipoRegra == 1).Any()) && valorpromocao > 0)
                        {
                            retorno.DescontoPedido += "%";
                            retorno.idPromocao = mpIdDescPedido;
                        }

                        // Every command of this promotion becomes a product entry. The split
                        // requires that barcodes and promotion ids contain no commas.
                        foreach (string lstComando in lstComandos)
                        {
                            List<RetornoMotorPromocaoProdutos> descontoProdutos = retorno.DescontoProdutos;
                            RetornoMotorPromocaoProdutos promocaoProdutos = new RetornoMotorPromocaoProdutos();
                            promocaoProdutos.Produto = lstComando.Split(',')[0].Trim();
                            promocaoProdutos.Valor = lstComando.Split(',')[1].Trim();
                            promocaoProdutos.idPromocao = lstComando.Split(',')[2].Trim();
                            descontoProdutos.Add(promocaoProdutos);
                        }
                    }
                }
                // valorpromocao is shared across promotions, so this line reports the final order
                // discount; the birthday path does not set it.
                if (valorpromocao > 0)
                    retorno.Descricoes.Add("Desconto no pedido no valor de: " + retorno.DescontoPedido);
                // Gifts from every promotion, each preceded by a | separator.
                if (!string.IsNullOrWhiteSpace(retorno.Brinde))
                {
                    retorno.Descricoes.Add("Brinde adicionado ao pedido: " + retorno.Brinde);
                }
                // The cent adjustments are reported both as a description and as Acrescimo, with
                // two invariant decimals, e.g. "0.02".
                if (descontoacrescimo > 0)
                {
                    retorno.Descricoes.Add("Desconto Pedido: " + descontoacrescimo.ToString("f2", CultureInfo.InvariantCulture));
                    retorno.Acrescimo = descontoacrescimo.ToString("f2", CultureInfo.InvariantCulture);
                }
                return retorno;
            }
            catch (Exception ex)
            {
                // Every failure, including a failed birthday check call, reaches the caller as a
                // plain Exception with this message prefix and the original as inner exception.
                throw new Exception($"Ocorreu um erro ao consultar o Motor de Promoções. {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Reads the single parameter row with a fixed id, the same row SyncParametro writes.
        /// Returns null when the row is missing, which GetMotorPromocao treats as false.
        /// </summary>
        public SyncMotorParametro GetParametro()
        {
            SyncMotorParametro parametro = new SyncMotorParametro();
            string sql = $@"select top(1) valor,id,nome,criadoem from ParametrosMotorDesconto where  id = 'FB95CE4E-BEDE-42A6-8C92-835D5E8C519A'";
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return (from DataRow reader in dt.Select()
                    select new SyncMotorParametro
                    {
                        CriadoEm = reader["criadoem"].ToDateTime()
                        ,
                        Id = reader["Id"].ToGuid()
                        ,
                        Valor = reader["valor"].ToBoolean()
                        ,
                        Nome = reader["Nome"].ToString()
                    }).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Picks a unit for one slot without taking units that other slots need. Starting from the
        /// candidates, it drops every unit that also matches another slot of the rule, meaning a
        /// slot whose name or value differs from the one being filled. It returns the first unit
        /// left, keeping the caller's price order, or null. Example: slot 1 GRUPO A, slot 2 COR B;
        /// candidates u1 (A, B) and u2 (A, C) → u1 is dropped and u2 returned. Each GetItemRegra
        /// call here also queries the rule's benefits.
        /// </summary>
        public MvLojaPedidoProduto VerificaItemComMultiAtributo(List<MvLojaPedidoProduto> itensRegra, string valor, string nome, MotorPromocaoRegras regras, Guid itemid)
        {
            List<MvLojaPedidoProduto> lstItensDisponiveis = new List<MvLojaPedidoProduto>();
            lstItensDisponiveis.AddRange(itensRegra);
            // A slot equal to the one being filled is skipped; otherwise every candidate would be
            // dropped.
            if (regras.NomeAtributo1 != nome || regras.ValorAtributo1 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo1 = this.GetItemRegra(lstItensDisponiveis, regras.ValorAtributo1, regras.NomeAtributo1, itemid);
                // GetItemRegra returns null for unused or unknown slot names, and those slots
                // remove nothing.
                if (itemAtributo1 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo1)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }
            if (regras.NomeAtributo2 != nome || regras.ValorAtributo2 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo2 = this.GetItemRegra(lstItensDisponiveis, regras.ValorAtributo2, regras.NomeAtributo2, itemid);
                if (itemAtributo2 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo2)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }
            if (regras.NomeAtributo3 != nome || regras.ValorAtributo3 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo3 = this.GetItemRegra(lstItensDisponiveis, regras.ValorAtributo3, regras.NomeAtributo3, itemid);
                if (itemAtributo3 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo3)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }

            if (regras.NomeAtributo4 != nome || regras.ValorAtributo4 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo4 = this.GetItemRegra(lstItensDisponiveis, regras.ValorAtributo4, regras.NomeAtributo4, itemid);
                if (itemAtributo4 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo4)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }
            if (regras.NomeAtributo5 != nome || regras.ValorAtributo5 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo5 = this.GetItemRegra(lstItensDisponiveis, regras.ValorAtributo5, regras.NomeAtributo5, itemid);
                if (itemAtributo5 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo5)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }

            if (lstItensDisponiveis.Any())
                return lstItensDisponiveis.FirstOrDefault();

            return null;
        }


        /// <summary>
        /// Turns the derived layer's table into promotion ids through HelpMotorDesconto.
        /// </summary>
        public List<string> GetPromocoesAtivas(string codigoFilial, string codigoCliente, string formaPagamento)
        {
            DataTable dt = ConsultarPromocoesAtivas(codigoFilial, codigoCliente, formaPagamento);
            return HelpMotorDesconto.ConvertDataPromocoesAtivas(dt);
        }

        protected abstract DataTable ConsultarPromocoesAtivas(string codigoFilial, string codigoCliente, string formaPagamento);

        /// <summary>
        /// Returns all rules of one promotion, quantity and order-value alike. Names come back as
        /// stored; GetMotorPromocao upper-cases them when it reads them.
        /// </summary>
        public List<MotorPromocaoRegras> GetRegrasPromocao(string mpID)
        {
            string sql = @"select ID, Descricao,
										NomeAtributo1, ValorAtributo1, QuantidadeAtributo1,
										NomeAtributo2, ValorAtributo2, QuantidadeAtributo2,
										NomeAtributo3, ValorAtributo3, QuantidadeAtributo3,
										NomeAtributo4, ValorAtributo4, QuantidadeAtributo4,
										NomeAtributo5, ValorAtributo5, QuantidadeAtributo5 , 
                                        TipoRegra
										from MotorPromocaoRegras mpr
										where mpr.MotorPromocaoID = '" + EscapeSql(mpID) + "'";
            DataTable dt = this._manager.SqlQuery(sql).DataTable;
            return HelpMotorDesconto.ConvertRegrasPromocao(dt);
        }

        /// <summary>
        /// Stores the promotion result of one order in a single batch. The order's existing
        /// PromocaoPedido and PromocaoProduto rows are deleted, then one order row and one row per
        /// product are inserted. Running it twice for the same order therefore replaces rather than
        /// duplicates. Any exception is caught and dropped, so the caller cannot tell whether
        /// anything was written.
        /// </summary>
        public void GerarDados(MotorPromocaoDados dados)
        {
            try
            {
                string sql = $@"delete PromocaoPedido where PEDIDO = '{EscapeSql(dados.Pedido)}' and CODIGO_FILIAL_ORIGEM ='{EscapeSql(dados.CodigoFilial)}'
                        delete PromocaoProduto where PEDIDO = '{EscapeSql(dados.Pedido)}' and CODIGO_FILIAL_ORIGEM = '{EscapeSql(dados.CodigoFilial)}'";
                // Decimals go through ToString with commas turned to dots, so the literal stays
                // valid under a comma-decimal culture. A null IDPromocao becomes SQL null, while
                // product rows always quote theirs.
                sql += $@"insert into PromocaoPedido(id, PEDIDO, CODIGO_FILIAL_ORIGEM, Desconto, idPromocao) values
                            ('{Guid.NewGuid()}', '{EscapeSql(dados.Pedido)}', '{EscapeSql(dados.CodigoFilial)}', '{dados.Desconto.ToString().Replace(',', '.')}', {(dados.IDPromocao == null ? "null" : $"'{EscapeSql(dados.IDPromocao)}'")})";

                foreach (var item in dados.Produtos)
                {
                    sql += $@"insert into PromocaoProduto(id, PEDIDO, CODIGO_FILIAL_ORIGEM, Desconto, codigo_barra, idPromocao) values
                        ('{Guid.NewGuid()}', '{EscapeSql(dados.Pedido)}', '{EscapeSql(dados.CodigoFilial)}', '{item.Desconto.ToString().Replace(',', '.')}', '{EscapeSql(item.CodigoBarra)}', '{EscapeSql(item.IDPromocao)}')";
                }

                int roworks = this._manager.SqlExecute(sql);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same filtering as the instance overload, but through the static GetItemRegra, which
        /// knows no CLUSTER and orders by price descending only. The unit returned is the dearest
        /// one left.
        /// </summary>
        public static MvLojaPedidoProduto VerificaItemComMultiAtributo(List<MvLojaPedidoProduto> itensRegra, string valor, string nome, MotorPromocaoRegras regras)
        {
            List<MvLojaPedidoProduto> lstItensDisponiveis = new List<MvLojaPedidoProduto>();
            lstItensDisponiveis.AddRange(itensRegra);
            if (regras.NomeAtributo1 != nome || regras.ValorAtributo1 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo1 = GetItemRegra(lstItensDisponiveis, regras.ValorAtributo1, regras.NomeAtributo1);
                if (itemAtributo1 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo1)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }
            if (regras.NomeAtributo2 != nome || regras.ValorAtributo2 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo2 = GetItemRegra(lstItensDisponiveis, regras.ValorAtributo2, regras.NomeAtributo2);
                if (itemAtributo2 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo2)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }
            if (regras.NomeAtributo3 != nome || regras.ValorAtributo3 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo3 = GetItemRegra(lstItensDisponiveis, regras.ValorAtributo3, regras.NomeAtributo3);
                if (itemAtributo3 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo3)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }

            if (regras.NomeAtributo4 != nome || regras.ValorAtributo4 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo4 = GetItemRegra(lstItensDisponiveis, regras.ValorAtributo4, regras.NomeAtributo4);
                if (itemAtributo4 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo4)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }
            if (regras.NomeAtributo5 != nome || regras.ValorAtributo5 != valor)
            {
                List<MvLojaPedidoProduto> itemAtributo5 = GetItemRegra(lstItensDisponiveis, regras.ValorAtributo5, regras.NomeAtributo5);
                if (itemAtributo5 != null)
                {
                    foreach (MvLojaPedidoProduto lprod in itemAtributo5)
                    {
                        lstItensDisponiveis.Remove(lprod);
                    }
                }
            }

            if (lstItensDisponiveis.Any())
                return lstItensDisponiveis.OrderByDescending(a => a.PrecoLiquido).FirstOrDefault();

            return null;
        }
        /// <summary>
        /// Returns units matching one of eight attribute names, dearest first. Any other name,
        /// CLUSTER included, gives null. Names are compared exactly, so they must arrive
        /// upper-cased.
        /// </summary>
        private static List<MvLojaPedidoProduto> GetItemRegra(List<MvLojaPedidoProduto> lstRegraNormalizada, string valor, string nome)
        {
            if (nome == "COLECAO")
                return lstRegraNormalizada.Where(a => a.Produto.Colecao.Colecao == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            if (nome == "GRUPO")
                return lstRegraNormalizada.Where(a => a.Produto.Grupo == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            if (nome == "COR")
                return lstRegraNormalizada.Where(a => a.CorProduto == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            if (nome == "CODIGOBARRA")
                return lstRegraNormalizada.Where(a => a.CodigoBarra == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            if (nome == "GRIFE")
                return lstRegraNormalizada.Where(a => a.Produto.Grife == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            if (nome == "LINHA")
                return lstRegraNormalizada.Where(a => a.Produto.Linha == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            if (nome == "SUBGRUPO")
                return lstRegraNormalizada.Where(a => a.Produto.SubGrupo == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            if (nome == "TIPOPRODUTO")
                return lstRegraNormalizada.Where(a => a.Produto.TipoProduto == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
            return null;
        }

        /// <summary>
        /// Cache of the last cluster loaded, reused while rules keep naming the same cluster id. It
        /// lasts for the life of this object and SyncMotorPromocao does not clear it, so cluster
        /// items synced later are seen only after another id has been loaded.
        /// </summary>
        public Cluster cluster { get; set; }

        /// <summary>
        /// Loads the cluster row and then its items. With no row for the id, cluster is null and
        /// the ItensCluster assignment throws, so the id must exist.
        /// </summary>
        public Cluster GetCluster(Guid id)
        {
            string sql = $@"select * from cluster (nolock) where id = '{id}'";
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            var cluster = (from DataRow reader in dt.Select()
                           select new Cluster
                           {
                               ID = reader["id"].ToGuid()
                               ,
                               Nome = reader["Nome"]?.ToString()
                               ,
                               CriadoEm = reader["CriadoEm"].ToDateTime()
                           }).ToList().FirstOrDefault();

            cluster.ItensCluster = GetItensCluster(cluster.ID);

            return cluster;
        }

        /// <summary>
        /// Maps only id and product code; the product code is what cluster matching compares.
        /// </summary>
        public List<ItemCluster> GetItensCluster(Guid clusterID)
        {
            string sql = $@"select * from ItemCluster where ClusterID = '{clusterID}'";
            List<ItemCluster> itensCluster = new List<ItemCluster>();
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return (from DataRow reader in dt.Select()
                    select new ItemCluster
                    {
                        ID = reader["id"].ToGuid(),
                        Produto = reader["CodigoProduto"]?.ToString()
                    }).ToList();
        }

        /// <summary>
        /// Returns free units matching one slot, in the order claims will take them. They come
        /// cheapest first when the rule's first benefit has BeneficioTipo 2, and dearest first
        /// otherwise, including when the rule has no benefit row (type taken as 1). It queries the
        /// rule's benefits on every call. CLUSTER is matched case-insensitively on the product
        /// code, with both sides trimmed. Other names need exact upper case, and an unknown name
        /// gives null.
        /// </summary>
        private List<MvLojaPedidoProduto> GetItemRegra(List<MvLojaPedidoProduto> lstRegraNormalizada, string valor, string nome, Guid itemID)
        {
            var itembeneficio = GetMotorPromocaoBeneficios(itemID).FirstOrDefault();
            int tipopromocao = 1;
            if (itembeneficio != null)
            {
                tipopromocao = itembeneficio.BeneficioTipo;
            }

            if (tipopromocao != 2)
            {
                if (nome == "COLECAO")
                    return lstRegraNormalizada.Where(a => a.Produto.Colecao.Colecao == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
                if (nome == "GRUPO")
                    return lstRegraNormalizada.Where(a => a.Produto.Grupo == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
                if (nome == "COR")
                    return lstRegraNormalizada.Where(a => a.CorProduto == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
                if (nome == "CODIGOBARRA")
                    return lstRegraNormalizada.Where(a => a.CodigoBarra == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
                if (nome == "GRIFE")
                    return lstRegraNormalizada.Where(a => a.Produto.Grife == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
                if (nome == "LINHA")
                    return lstRegraNormalizada.Where(a => a.Produto.Linha == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
                if (nome == "SUBGRUPO")
                    return lstRegraNormalizada.Where(a => a.Produto.SubGrupo == valor).OrderByDescending(a => a.PrecoLiquido).ToList();
                if (nome == "TIPOPRODUTO")
                    return lstRegraNormalizada.Where(a => a.Produto.TipoProduto == valor).OrderByDescending(a => a.PrecoLiquido).ToList();

                if (nome.ToUpper() == "CLUSTER")
                {
                    // Reloads only when no cluster is cached or the cached one has another id.
                    if (cluster == null || cluster.ID != valor.ToGuid())
                        cluster = GetCluster(valor.ToGuid());

                    return lstRegraNormalizada.Where(a => cluster.ItensCluster.Select(b => b.Produto.Trim()).Contains(a.Produto.Produto.Trim())).OrderByDescending(a => a.PrecoLiquido).ToList();
                }
                else
                    return null;
            }
            else
            {
                if (nome == "COLECAO")
                    return lstRegraNormalizada.Where(a => a.Produto.Colecao.Colecao == valor).OrderBy(a => a.PrecoLiquido).ToList();
                if (nome == "GRUPO")
                    return lstRegraNormalizada.Where(a => a.Produto.Grupo == valor).OrderBy(a => a.PrecoLiquido).ToList();
                if (nome == "COR")
                    return lstRegraNormalizada.Where(a => a.CorProduto == valor).OrderBy(a => a.PrecoLiquido).ToList();
                if (nome == "CODIGOBARRA")
                    return lstRegraNormalizada.Where(a => a.CodigoBarra == valor).OrderBy(a => a.PrecoLiquido).ToList();
                if (nome == "GRIFE")
                    return lstRegraNormalizada.Where(a => a.Produto.Grife == valor).OrderBy(a => a.PrecoLiquido).ToList();
                if (nome == "LINHA")
                    return lstRegraNormalizada.Where(a => a.Produto.Linha == valor).OrderBy(a => a.PrecoLiquido).ToList();
                if (nome == "SUBGRUPO")
                    return lstRegraNormalizada.Where(a => a.Produto.SubGrupo == valor).OrderBy(a => a.PrecoLiquido).ToList();
                if (nome == "TIPOPRODUTO")
                    return lstRegraNormalizada.Where(a => a.Produto.TipoProduto == valor).OrderBy(a => a.PrecoLiquido).ToList();

                if (nome.ToUpper() == "CLUSTER")
                {
                    if (cluster == null || cluster.ID != valor.ToGuid())
                        cluster = GetCluster(valor.ToGuid());

                    return lstRegraNormalizada.Where(a => cluster.ItensCluster.Select(b => b.Produto.Trim()).Contains(a.Produto.Produto.Trim())).OrderBy(a => a.PrecoLiquido).ToList();
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Counts the same matches as GetItemRegra, without ordering, and uses and may replace the
        /// same cluster cache. An unknown name counts 0, so a slot that needs units stops its rule
        /// at once.
        /// </summary>
        private int GetCountItensRegra(List<MvLojaPedidoProduto> lstRegraNormalizada, string valor, string nome)
        {
            if (nome == "COLECAO")
                return lstRegraNormalizada.Where(a => a.Produto.Colecao.Colecao == valor).Count();
            if (nome == "GRUPO")
                return lstRegraNormalizada.Where(a => a.Produto.Grupo == valor).Count();
            if (nome == "COR")
                return lstRegraNormalizada.Where(a => a.CorProduto == valor).Count();
            if (nome == "CODIGOBARRA")
                return lstRegraNormalizada.Where(a => a.CodigoBarra == valor).Count();
            if (nome == "GRIFE")
                return lstRegraNormalizada.Where(a => a.Produto.Grife == valor).Count();
            if (nome == "LINHA")
                return lstRegraNormalizada.Where(a => a.Produto.Linha == valor).Count();
            if (nome == "SUBGRUPO")
                return lstRegraNormalizada.Where(a => a.Produto.SubGrupo == valor).Count();
            if (nome == "TIPOPRODUTO")
                return lstRegraNormalizada.Where(a => a.Produto.TipoProduto == valor).Count();

            if (nome.ToUpper() == "CLUSTER")
            {
                if (cluster == null || cluster.ID != valor.ToGuid())
                    cluster = GetCluster(valor.ToGuid());

                return lstRegraNormalizada.Where(a => cluster.ItensCluster.Select(b => b.Produto.Trim()).Contains(a.Produto.Produto.Trim())).Count();
            }
            else
                return 0;
        }

        /// <summary>
        /// Moves each recorded unit with Qtde above 0 from the pool into itensUtilizados, slot 1
        /// first through slot 5. The lists come from one complete pass of GetMotorPromocao.
        /// </summary>
        private static void MoveItensUtilizados(List<MvLojaPedidoProduto> lstRegraNormalizada, List<ResultadoPromocao> itensUtilizados, List<ResultadoPromocao> item1, List<ResultadoPromocao> item2, List<ResultadoPromocao> item3, List<ResultadoPromocao> item4, List<ResultadoPromocao> item5)
        {
            foreach (var itensregra1 in item1)
            {
                if (itensregra1.pedprod.Qtde > 0)
                {
                    itensUtilizados.Add(itensregra1);
                    lstRegraNormalizada.Remove(itensregra1.pedprod);
                }
            }
            foreach (var itensregra2 in item2)
            {
                if (itensregra2.pedprod.Qtde > 0)
                {
                    itensUtilizados.Add(itensregra2);
                    lstRegraNormalizada.Remove(itensregra2.pedprod);
                }
            }
            foreach (var itensregra3 in item3)
            {
                if (itensregra3.pedprod.Qtde > 0)
                {
                    itensUtilizados.Add(itensregra3);
                    lstRegraNormalizada.Remove(itensregra3.pedprod);
                }
            }
            foreach (var itensregra4 in item4)
            {
                if (itensregra4.pedprod.Qtde > 0)
                {
                    itensUtilizados.Add(itensregra4);
                    lstRegraNormalizada.Remove(itensregra4.pedprod);
                }
            }
            foreach (var itensregra5 in item5)
            {
                if (itensregra5.pedprod.Qtde > 0)
                {
                    itensUtilizados.Add(itensregra5);
                    lstRegraNormalizada.Remove(itensregra5.pedprod);
                }
            }
        }
        /// <summary>
        /// Expands the order into one-unit copies so units of one line can go to different slots or
        /// rules. Example: a line with Qtde 3 gives three copies with Qtde 1 and the same price and
        /// attributes. Lines below 1 are left out, and Cancelado is copied, not filtered.
        /// </summary>
        private static List<MvLojaPedidoProduto> NormalizaItens(DataApiMotor pedido)
        {
            List<MvLojaPedidoProduto> lstregranormalizada = new List<MvLojaPedidoProduto>();
            if (!lstregranormalizada.Any())
            {
                foreach (var item in pedido.Itens.LojaPedidoProduto)
                {
                    if (item.Qtde >= 1)
                    {
                        for (int i = 0; i < item.Qtde; i++)
                        {
                            MvLojaPedidoProduto pedidosUnico = new MvLojaPedidoProduto();
                            pedidosUnico.Cancelado = item.Cancelado;
                            pedidosUnico.CodigoBarra = item.CodigoBarra;
                            pedidosUnico.CorProduto = item.CorProduto;
                            pedidosUnico.DescontoItem = item.DescontoItem;
                            pedidosUnico.IDVendedor = item.IDVendedor;
                            pedidosUnico.LojaPedido = item.LojaPedido;
                            pedidosUnico.NomeTamanho = item.NomeTamanho;
                            pedidosUnico.PrecoLiquido = item.PrecoLiquido;
                            pedidosUnico.Produto = item.Produto;
                            pedidosUnico.Qtde = 1;
                            pedidosUnico.Tamanho = item.Tamanho;
                            lstregranormalizada.Add(pedidosUnico);
                        }
                    }
                }
            }

            return lstregranormalizada;
        }


        /// <summary>
        /// Applies a full promotion snapshot in this order. First come the parameter row and
        /// campaigns. Next, benefits, rules, consumers, payment forms, stores and clusters whose
        /// ids the snapshot lacks are deleted. Finally come upserts of promotions, rules, benefits,
        /// consumers, payment forms, stores, clusters with their items, and order records. Every
        /// statement runs as its own SqlExecute call, so an exception stops the sync with earlier
        /// writes kept.
        /// </summary>
        public void SyncMotorPromocao(SyncMotorDesconto syncMotorDesconto)
        {
            SyncParametro(syncMotorDesconto.SyncMotorParametro);
            foreach (Campanha campanha in syncMotorDesconto.ListCampanhas)
            {
                try
                {
                    // Each upsert updates the row by id and inserts it when @@ROWCOUNT shows no
                    // row changed. Bool values interpolate as "True"/"False" text, and text values
                    // go through EscapeSql.
                    string sql = $@"
                            UPDATE Campanha SET  
                            Codigo = '{EscapeSql(campanha.Codigo)}',
                            Nome ='{EscapeSql(campanha.Nome)}',
                            DataInicio = '{campanha.DataInicio.ToSqlString()}',
                            DataTermino = '{campanha.DataTermino.ToSqlString()}',
                            Ativa = '{campanha.Ativa}',
                            TipoCredito =  '{campanha.TipoCredito}',
                            ValorNivel1 =  '{campanha.ValorNivel1}',
                            ValorNivel2 ='{campanha.ValorNivel2}',
                            ValorNivel3 = '{campanha.ValorNivel3}',
                             ValorNivel4 = '{campanha.ValorNivel4}',
                            ValorNivel5 ='{campanha.ValorNivel5}',
                            CriadoEm = '{campanha.CriadoEm.ToSqlString()}',
                            CriadoPorId = '{campanha.CriadoPorID}',
                            ModificadoEm ='{campanha.ModificadoEm.ToSqlString()}',
                            Restrita = '{campanha.Restrita}',
                            Regras =   '{EscapeSql(campanha.Regras)}', 
                            Texto =  '{EscapeSql(campanha.Texto)}', 
                            SubTitulo =  '{EscapeSql(campanha.SubTitulo)}', 
                            Foto =  '{EscapeSql(campanha.Foto)}',
                            NotificarEm =  '{campanha.NotificarEm?.ToSqlString()}',
                            Url =  '{EscapeSql(campanha?.url)}',
                            ConsumidoresNotificados =  '{campanha.ConsumidoresNotificados}'
                         
                                    WHERE ID = '{campanha.ID}'
                                If @@ROWCOUNT = 0   
                                    INSERT INTO
                            Campanha
                            (ID, Codigo, Nome, DataInicio, DataTermino, Ativa, TipoCredito, ValorNivel1, ValorNivel2, 
                            ValorNivel3, ValorNivel4, ValorNivel5, CriadoEm, CriadoPorID, ModificadoEm, ModificadoPorID, Restrita, Regras, SubTitulo, 
                            Texto, Foto, NotificarEm, ConsumidoresNotificados, url, TextoNotificacao, EnvioEmail, EnvioSMS)
                            VALUES
                            ('{campanha.ID}', '{EscapeSql(campanha.Codigo)}', '{EscapeSql(campanha.Nome)}', '{campanha.DataInicio.ToSqlString()}', '{campanha.DataTermino.ToSqlString()}', '{campanha.Ativa}', 
                            '{campanha.TipoCredito}', '{campanha.ValorNivel1}', '{campanha.ValorNivel2}', 
                            '{campanha.ValorNivel3}', '{campanha.ValorNivel4}', '{campanha.ValorNivel5}', 
                            '{campanha.CriadoEm.ToSqlString()}', '{campanha.CriadoPorID}', 
                            '{campanha.ModificadoEm.ToSqlString()}', '{campanha.ModificadoPorID}', '{campanha.Restrita}', '{EscapeSql(campanha.Regras)}', '{EscapeSql(campanha.SubTitulo)}', 
                            '{EscapeSql(campanha.Texto)}', '{EscapeSql(campanha.Foto)}', '{campanha.NotificarEm.ToSqlString()}', '{campanha.ConsumidoresNotificados}','{EscapeSql(campanha.url)}', '{EscapeSql(campanha.TextoNotificacao)}', '{campanha.EnvioEmail}', '{campanha.EnvioSMS}')
                            ";
                    int roworks = _manager.SqlExecute(sql);

                }
                catch (Exception)
                {
                    // throw; keeps the original stack trace.
                    throw;
                }
            }

            // Each DELETE keeps only the ids present in the snapshot. An empty list becomes
            // Guid.Empty so the IN list is never empty, which SQL Server would reject.
            var DelMotorPromocaoBeneficios = $@"DELETE FROM MotorPromocaoBeneficios where ID not in ({(!syncMotorDesconto.ListMotorPromocaoBeneficios.Any() ? $"'{Guid.Empty}'" : (syncMotorDesconto.ListMotorPromocaoBeneficios.Select(a => a.ID).ToList()).GetStringAsInClause())})";
            var DelMotorPromocaoRegras = $@"DELETE FROM MotorPromocaoRegras where ID not in ({(!syncMotorDesconto.ListMotorPromocaoRegras.Any() ? $"'{Guid.Empty}'" : (syncMotorDesconto.ListMotorPromocaoRegras.Select(a => a.ID).ToList()).GetStringAsInClause())})";
            var DelMotorPromocaoConsumidor = $@"DELETE FROM MotorPromocaoConsumidor where ID not in ({(!syncMotorDesconto.ListMotorPromocaoConsumidor.Any() ? $"'{Guid.Empty}'" : (syncMotorDesconto.ListMotorPromocaoConsumidor.Select(a => a.ID).ToList()).GetStringAsInClause())})";
            var DelMotorPromocaoFormaPgto = $@"DELETE FROM MotorPromocaoFormaPgto where ID not in ({(!syncMotorDesconto.ListMotorPromocaoFormaPgto.Any() ? $"'{Guid.Empty}'" : (syncMotorDesconto.ListMotorPromocaoFormaPgto.Select(a => a.ID).ToList()).GetStringAsInClause())})";
            var DelMotorPromocaoLojas = $@"DELETE FROM MotorPromocaoLojas where ID not in ({(!syncMotorDesconto.ListMotorPromocaoLojas.Any() ? $"'{Guid.Empty}'" : (syncMotorDesconto.ListMotorPromocaoLojas.Select(a => a.ID).ToList()).GetStringAsInClause())})";
            var DelMotorPromocaoCluster = $@"DELETE FROM Cluster where ID not in ({(!syncMotorDesconto.ListMotorPromocaoCluster.Any() ? $"'{Guid.Empty}'" : (syncMotorDesconto.ListMotorPromocaoCluster.Select(a => a.ID).ToList()).GetStringAsInClause())})";
            // All six deletes go in one batch before the upserts, so the upserts afterwards only
            // touch rows the snapshot still lists.
            string SQLDELETE = DelMotorPromocaoBeneficios + DelMotorPromocaoRegras + DelMotorPromocaoConsumidor + DelMotorPromocaoFormaPgto + DelMotorPromocaoLojas + DelMotorPromocaoCluster;
            this._manager.SqlExecute(SQLDELETE);

            foreach (SyncMotorPromocao motorpromocao in syncMotorDesconto.ListMotorPromocao)
            {
                try
                {
                    // A CampanhaID that is null or Guid.Empty is stored as SQL null. Update and
                    // insert format ValidadeAte differently: the update through ToSqlString, the
                    // insert as that day at 23:59:59. The update sets ModificadoEm to GETDATE().
                    // The insert sets CriadoEm to GETDATE() and CriadoPor to a fixed id, and
                    // leaves ModificadoEm and ModificadoPor null.
                    string sql = $@"
                                UPDATE MotorPromocao SET 
                                        CampanhaID = {(!(motorpromocao.CampanhaID == null || motorpromocao.CampanhaID == Guid.Empty) ? $"'{motorpromocao.CampanhaID}'" : "null")}, Codigo = '{EscapeSql(motorpromocao.Codigo)}', 
                                        Titulo = '{EscapeSql(motorpromocao.Titulo)}',
                                        Aniversario = '{motorpromocao.Aniversario}',
                                        BeneficioAniversario = '{motorpromocao.BeneficioAniversario.ToString().Replace(',', '.')}',
                                        TipoDescontoAniversario = '{motorpromocao.TipoDescontoAniversario}', 
                                        Descricao ='{EscapeSql(motorpromocao.Descricao)}', ValidadeDe = '{motorpromocao.ValidadeDe.ToSqlString()}',
                                        ValidadeAte = '{motorpromocao.ValidadeAte.ToSqlString()}', 
                                        Ativo = '{motorpromocao.Ativo}', TextoPromocional = '{EscapeSql(motorpromocao.TextoPromocional ?? string.Empty)}', 
                                        LojasPermitidasTipo = '{motorpromocao.LojasPermitidasTipo}', FormasPgtoPermitidasTipo = '{motorpromocao.FormasPgtoPermitidasTipo}', 
                                        ModificadoEm = GETDATE() 
                                    WHERE ID = '{motorpromocao.ID}'
                                If @@ROWCOUNT = 0   
                                    insert into MotorPromocao (ID, CampanhaID, Codigo, Titulo, Descricao,Aniversario,BeneficioAniversario,TipoDescontoAniversario, ValidadeDe, ValidadeAte, Ativo, TextoPromocional, LojasPermitidasTipo, FormasPgtoPermitidasTipo, CriadoEm, CriadoPor, ModificadoEm, ModificadoPor) 
                                        values ('{motorpromocao.ID}', {(!(motorpromocao.CampanhaID == null || motorpromocao.CampanhaID == Guid.Empty) ? $"'{motorpromocao.CampanhaID}'" : "null")}, '{EscapeSql(motorpromocao.Codigo)}', '{EscapeSql(motorpromocao.Titulo)}', '{EscapeSql(motorpromocao.Descricao)}','{motorpromocao.Aniversario}','{motorpromocao.BeneficioAniversario.ToString().Replace(',', '.')}','{motorpromocao.TipoDescontoAniversario}',
                                    '{motorpromocao.ValidadeDe.ToSqlString()}',  '{motorpromocao.ValidadeAte.ToString("yyyyMMdd 23:59:59")}', '{motorpromocao.Ativo}',  '{EscapeSql(motorpromocao.TextoPromocional ?? string.Empty)}',
                                '{motorpromocao.LojasPermitidasTipo}', '{motorpromocao.FormasPgtoPermitidasTipo}', GETDATE(), '8FC7535A-159E-422F-8454-D4E299C89CFA', null, null)
                            ";

                    int roworks = _manager.SqlExecute(sql);
                }
                catch (Exception)
                {
                    throw;
                }

            }
            foreach (SyncMotorPromocaoRegras syncMotorPromocaoRegras in syncMotorDesconto.ListMotorPromocaoRegras)
            {
                try
                {
                    // Placeholders 0–18 fill the SET list (ID is set to itself), 19 the WHERE id
                    // and 20–38 the insert values, so the arguments must stay in exactly this
                    // order. string.Format turns a null quantity into empty text.
                    string squilizarSyncMotorPromocaoRegras = string.Format(@"
                          UPDATE  MotorPromocaoRegras
                          SET [ID] ='{0}' ,[MotorPromocaoID] = '{1}' 
                           ,[Descricao] = '{2}',[NomeAtributo1] = '{3}'
                           ,[ValorAtributo1] = '{4}',[QuantidadeAtributo1] = '{5}'
                           ,[NomeAtributo2] = '{6}',[ValorAtributo2] = '{7}'
                          ,[QuantidadeAtributo2] ='{8}',[NomeAtributo3] = '{9}'
                          ,[ValorAtributo3] = '{10}' ,[QuantidadeAtributo3] = '{11}'
                          ,[NomeAtributo4] = '{12}',[ValorAtributo4] = '{13}'
                          ,[QuantidadeAtributo4] ='{14}' , [NomeAtributo5] = '{15}'
                          ,[ValorAtributo5] = '{16}',[QuantidadeAtributo5] = '{17}',[TipoRegra] = '{18}'
                            WHERE id = '{19}'     
                        If @@ROWCOUNT = 0   
                      insert into MotorPromocaoRegras(ID, MotorPromocaoID, Descricao, NomeAtributo1, ValorAtributo1, QuantidadeAtributo1, NomeAtributo2, ValorAtributo2, QuantidadeAtributo2, NomeAtributo3, ValorAtributo3, QuantidadeAtributo3, NomeAtributo4, ValorAtributo4, QuantidadeAtributo4, NomeAtributo5, ValorAtributo5, QuantidadeAtributo5, TipoRegra)
                                values ('{20}', '{21}',  '{22}',  '{23}',  '{24}',  '{25}',
                                 '{26}',  '{27}',  '{28}',  '{29}',  '{30}',
                             '{31}',  '{32}',  '{33}',  '{34}' ,  '{35}', 
                         '{36}',  '{37}', '{38}')",
                        syncMotorPromocaoRegras.ID,
                        syncMotorPromocaoRegras.MotorPromocaoID,
                        EscapeSql(syncMotorPromocaoRegras.Descricao),
                        EscapeSql(syncMotorPromocaoRegras.NomeAtributo1),
                        EscapeSql(syncMotorPromocaoRegras.ValorAtributo1),
                        syncMotorPromocaoRegras.QuantidadeAtributo1,
                        EscapeSql(syncMotorPromocaoRegras.NomeAtributo2),
                        EscapeSql(syncMotorPromocaoRegras.ValorAtributo2),
                        syncMotorPromocaoRegras.QuantidadeAtributo2,
                        EscapeSql(syncMotorPromocaoRegras.NomeAtributo3),
                        EscapeSql(syncMotorPromocaoRegras.ValorAtributo3),
                        syncMotorPromocaoRegras.QuantidadeAtributo3,
                        EscapeSql(syncMotorPromocaoRegras.NomeAtributo4),
                        EscapeSql(syncMotorPromocaoRegras.ValorAtributo4),
                        syncMotorPromocaoRegras.QuantidadeAtributo4,
                        EscapeSql(syncMotorPromocaoRegras.NomeAtributo5),
                        EscapeSql(syncMotorPromocaoRegras.ValorAtributo5),
                        syncMotorPromocaoRegras.QuantidadeAtributo5,
                        syncMotorPromocaoRegras.TipoRegra,
                        syncMotorPromocaoRegras.ID,
                        syncMotorPromocaoRegras.ID, syncMotorPromocaoRegras.MotorPromocaoID, EscapeSql(syncMotorPromocaoRegras.Descricao), EscapeSql(syncMotorPromocaoRegras.NomeAtributo1), EscapeSql(syncMotorPromocaoRegras.ValorAtributo1), syncMotorPromocaoRegras.QuantidadeAtributo1, EscapeSql(syncMotorPromocaoRegras.NomeAtributo2), EscapeSql(syncMotorPromocaoRegras.ValorAtributo2), syncMotorPromocaoRegras.QuantidadeAtributo2, EscapeSql(syncMotorPromocaoRegras.NomeAtributo3), EscapeSql(syncMotorPromocaoRegras.ValorAtributo3), syncMotorPromocaoRegras.QuantidadeAtributo3, EscapeSql(syncMotorPromocaoRegras.NomeAtributo4), EscapeSql(syncMotorPromocaoRegras.ValorAtributo4), syncMotorPromocaoRegras.QuantidadeAtributo4, EscapeSql(syncMotorPromocaoRegras.NomeAtributo5), EscapeSql(syncMotorPromocaoRegras.ValorAtributo5), syncMotorPromocaoRegras.QuantidadeAtributo5, syncMotorPromocaoRegras.TipoRegra);
                    int roworks = _manager.SqlExecute(squilizarSyncMotorPromocaoRegras);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            foreach (SyncMotorPromocaoBeneficios syncMotorPromocaoBeneficios in syncMotorDesconto.ListMotorPromocaoBeneficios)
            {
                try
                {
                    // Same layout: 0–12 for SET values, 13 for the id and 14–27 for the insert.
                    // Benefit values have commas turned to dots so they parse as SQL decimals.
                    string SQLSyncMotorPromocaoBeneficios = string.Format(@"
                            UPDATE MotorPromocaoBeneficios SET MotorPromocaoRegraID = '{0}', BeneficioTipo = '{1}',TipoDesconto1 = '{2}',
                            BeneficioValor1 = '{3}',TipoDesconto2 = '{4}',BeneficioValor2 = '{5}',TipoDesconto3 = '{6}',
                            BeneficioValor3 = '{7}',TipoDesconto4 = '{8}',BeneficioValor4 = '{9}',TipoDesconto5 = '{10}',
                            BeneficioValor5 = '{11}' , brinde = '{12}'
                            WHERE ID = '{13}'
                                If @@ROWCOUNT = 0   
                            INSERT INTO [dbo].[MotorPromocaoBeneficios]
           ([ID] ,[MotorPromocaoRegraID],[BeneficioTipo],[TipoDesconto1],[BeneficioValor1],
            [TipoDesconto2],[BeneficioValor2],[TipoDesconto3],[BeneficioValor3],[TipoDesconto4] ,[BeneficioValor4],[TipoDesconto5] ,[BeneficioValor5], brinde)
            VALUES
           ('{14}','{15}','{16}','{17}',
           '{18}', '{19}', '{20}', '{21}',
           '{22}','{23}','{24}', '{25}','{26}', '{27}')",
                      syncMotorPromocaoBeneficios.MotorPromocaoRegraID,
                        syncMotorPromocaoBeneficios.BeneficioTipo,
                        syncMotorPromocaoBeneficios.TipoDesconto1,
                        syncMotorPromocaoBeneficios.BeneficioValor1.ToString().Replace(",", "."),
                        syncMotorPromocaoBeneficios.TipoDesconto2,
                        syncMotorPromocaoBeneficios.BeneficioValor2.ToString().Replace(",", "."),
                        syncMotorPromocaoBeneficios.TipoDesconto3,
                        syncMotorPromocaoBeneficios.BeneficioValor3.ToString().Replace(",", "."),
                        syncMotorPromocaoBeneficios.TipoDesconto4,
                        syncMotorPromocaoBeneficios.BeneficioValor4.ToString().Replace(",", "."),
                        syncMotorPromocaoBeneficios.TipoDesconto5,
                        syncMotorPromocaoBeneficios.BeneficioValor5.ToString().Replace(",", "."),
                        EscapeSql(syncMotorPromocaoBeneficios.Brinde),
                        syncMotorPromocaoBeneficios.ID,
                        syncMotorPromocaoBeneficios.ID, syncMotorPromocaoBeneficios.MotorPromocaoRegraID, syncMotorPromocaoBeneficios.BeneficioTipo, syncMotorPromocaoBeneficios.TipoDesconto1, syncMotorPromocaoBeneficios.BeneficioValor1.ToString().Replace(",", "."), syncMotorPromocaoBeneficios.TipoDesconto2, syncMotorPromocaoBeneficios.BeneficioValor2.ToString().Replace(",", "."), syncMotorPromocaoBeneficios.TipoDesconto3, syncMotorPromocaoBeneficios.BeneficioValor3.ToString().Replace(",", "."), syncMotorPromocaoBeneficios.TipoDesconto4, syncMotorPromocaoBeneficios.BeneficioValor4.ToString().Replace(",", "."), syncMotorPromocaoBeneficios.TipoDesconto5, syncMotorPromocaoBeneficios.BeneficioValor5.ToString().Replace(",", "."), EscapeSql(syncMotorPromocaoBeneficios.Brinde));
                    int roworks = _manager.SqlExecute(SQLSyncMotorPromocaoBeneficios);
                }
                catch (Exception)
                {
                    throw;
                }

            }
            foreach (SyncMotorPromocaoConsumidor ListMotorPromocaoConsumidor in syncMotorDesconto.ListMotorPromocaoConsumidor)
            {
                try
                {
                    // ClienteID gets a fresh newid() on both update and insert, so only the client
                    // code comes from the snapshot.
                    string squilizarMotorPromocaoConsumidor = string.Format(@"
                            UPDATE MotorPromocaoConsumidor SET MotorPromocaoID = '{0}', ClienteID = newid(), CodigoCliente = '{1}' 
                            WHERE ID = '{2}'
                                If @@ROWCOUNT = 0   
                    insert into MotorPromocaoConsumidor(ID, MotorPromocaoID, ClienteID, CodigoCliente)
                                values ('{3}', '{4}',newid() ,'{5}')",
                        ListMotorPromocaoConsumidor.MotorPromocaoID,
                        EscapeSql(ListMotorPromocaoConsumidor.CodigoCliente),
                        ListMotorPromocaoConsumidor.ID,
                        ListMotorPromocaoConsumidor.ID, ListMotorPromocaoConsumidor.MotorPromocaoID, EscapeSql(ListMotorPromocaoConsumidor.CodigoCliente));
                    int roworks = _manager.SqlExecute(squilizarMotorPromocaoConsumidor);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // Payment-form and store upserts have no try block; their exceptions reach the caller
            // in the same way.
            foreach (SyncMotorPromocaoFormaPgto syncMotorPromocaoFormaPgto in syncMotorDesconto.ListMotorPromocaoFormaPgto)
            {
                string squilizarMotorPromocaoFormaPgto = string.Format(@"
                            UPDATE MotorPromocaoFormaPgto SET MotorPromocaoID = '{0}', CodFormaPgto = '{1}' 
                            WHERE ID = '{2}'
                                If @@ROWCOUNT = 0   
                    insert into MotorPromocaoFormaPgto(ID, MotorPromocaoID, CodFormaPgto)
                                values ('{3}', '{4}', '{5}')",
                    syncMotorPromocaoFormaPgto.MotorPromocaoID,
                    EscapeSql(syncMotorPromocaoFormaPgto.CodFormaPgto),
                    syncMotorPromocaoFormaPgto.ID,
                    syncMotorPromocaoFormaPgto.ID, syncMotorPromocaoFormaPgto.MotorPromocaoID, EscapeSql(syncMotorPromocaoFormaPgto.CodFormaPgto));
                int roworks = _manager.SqlExecute(squilizarMotorPromocaoFormaPgto);
            }
            foreach (SyncMotorPromocaoLojas syncMotorPromocaoLojas in syncMotorDesconto.ListMotorPromocaoLojas)
            {
                string squilizarMotorPromocaoLojas = string.Format(@"
                            UPDATE MotorPromocaoLojas SET MotorPromocaoID = '{0}', Filial = '{1}' 
                            WHERE ID = '{2}'
                                If @@ROWCOUNT = 0   
                    insert into MotorPromocaoLojas(ID, MotorPromocaoID, Filial)
                                values ('{3}', '{4}', '{5}')",
                    syncMotorPromocaoLojas.MotorPromocaoID,
                    EscapeSql(syncMotorPromocaoLojas.Filial),
                    syncMotorPromocaoLojas.ID,
                    syncMotorPromocaoLojas.ID, syncMotorPromocaoLojas.MotorPromocaoID,
                    EscapeSql(syncMotorPromocaoLojas.Filial));
                int roworks = _manager.SqlExecute(squilizarMotorPromocaoLojas);
            }


            // Items of clusters the snapshot no longer has are deleted. Each listed cluster then
            // has its items deleted and reinserted, so its item list is replaced, not merged.
            var teste = $@"DELETE FROM ItemCluster where ClusterID not in ({(!syncMotorDesconto.ListMotorPromocaoCluster.Any() ? $"'{Guid.Empty}'" : (syncMotorDesconto.ListMotorPromocaoCluster.Select(a => a.ID).ToList()).GetStringAsInClause())})";
            this._manager.SqlExecute(teste);
            foreach (SyncMotorCluster syncMotorCluster in syncMotorDesconto.ListMotorPromocaoCluster)
            {
                StringBuilder sb = new StringBuilder();
                string SQLdel = $@"DELETE FROM ItemCluster where ClusterID  = '{syncMotorCluster.ID}'";
                this._manager.SqlExecute(SQLdel);

                // One BEGIN…END batch per cluster: the cluster upsert followed by one insert per
                // item.
                sb.AppendLine($@"

                           begin
                            UPDATE CLUSTER SET  CriadoEm = '{syncMotorCluster.CriadoEm.ToSqlString()}', Nome = '{EscapeSql(syncMotorCluster.Nome)}'
                            WHERE ID = '{syncMotorCluster.ID}'
                                If @@ROWCOUNT = 0   
                       insert into CLUSTER(ID, CriadoEm, Nome)
                                values ('{syncMotorCluster.ID}', '{syncMotorCluster.CriadoEm.ToSqlString()}', '{EscapeSql(syncMotorCluster.Nome)}')  ");
                foreach (SyncMotorClusterItem syncMotorItemCluster in syncMotorCluster.ItensClusters)
                {
                    sb.AppendLine($@"insert into ItemCluster(ID, ClusterID, CodigoProduto)
                                values('{syncMotorItemCluster.ID}', '{syncMotorCluster.ID}', '{EscapeSql(syncMotorItemCluster.CodigoProduto)}')");
                }
                sb.AppendLine("end");
                this._manager.SqlExecute(sb.ToString());
            }
            foreach (var syncMotorPromocaoPedido in syncMotorDesconto.ListMotorPromocaoPedido)
            {
                // Order records are upserted the same way, one statement per record.
                string SQLSyncMotorPromocaoPedido = $@"
                            UPDATE PromocaoPedido SET   Id = '{syncMotorPromocaoPedido.Id}', Codigo_Filial_Origem = '{EscapeSql(syncMotorPromocaoPedido.Codigo_Filial_Origem)}', 
                                                        Pedido = '{EscapeSql(syncMotorPromocaoPedido.Pedido)}', Desconto = '{syncMotorPromocaoPedido.Desconto}', 
                                                        IdPromocao = '{syncMotorPromocaoPedido.IdPromocao}', DataPedido = '{syncMotorPromocaoPedido.DataPedido.ToDateTime()}', 
                                                        ClienteCPF = '{EscapeSql(syncMotorPromocaoPedido.ClienteCPF)}' 
                            WHERE ID = '{syncMotorPromocaoPedido.Id}'
                                If @@ROWCOUNT = 0   
                    insert into PromocaoPedido(ID, Codigo_Filial_Origem, Pedido,Desconto,IdPromocao,DataPedido,ClienteCPF)
                                values ('{syncMotorPromocaoPedido.Id}', '{EscapeSql(syncMotorPromocaoPedido.Codigo_Filial_Origem)}', '{EscapeSql(syncMotorPromocaoPedido.Pedido)}', '{syncMotorPromocaoPedido.Desconto}', '{syncMotorPromocaoPedido.IdPromocao}', '{syncMotorPromocaoPedido.DataPedido.ToDateTime()}','{EscapeSql(syncMotorPromocaoPedido.ClienteCPF)}')";
                int roworks = _manager.SqlExecute(SQLSyncMotorPromocaoPedido);
            }
        }

        /// <summary>
        /// Upserts the single parameter row read by GetParametro. SyncMotorPromocao runs it before
        /// anything else.
        /// </summary>
        public void SyncParametro(SyncMotorParametro parametro)
        {
            try
            {
                string sql = $@"
                                UPDATE ParametrosMotorDesconto SET 
                                        Id = '{parametro.Id}', 
                                        Valor = '{parametro.Valor}',
                                        CriadoEm = '{parametro.CriadoEm.ToSqlString()}',
                                        Nome = '{EscapeSql(parametro.Nome)}'
                                    WHERE ID = '{parametro.Id}'
                                If @@ROWCOUNT = 0   
                                    insert into ParametrosMotorDesconto (Id, Valor, CriadoEm, Nome) 
                                        values ('{parametro.Id}', '{parametro.Valor}','{parametro.CriadoEm.ToSqlString()}','{EscapeSql(parametro.Nome)}')
                            ";
                int roworks = _manager.SqlExecute(sql);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inner join, so only payment forms also present in LojaFormaPgto are returned, together
        /// with their name.
        /// </summary>
        public List<MotorPromocaoFormaPgto> GetMotorPromocaoFormasPagamento(string motorpromocaoid)
        {
            List<MotorPromocaoFormaPgto> retorno = new List<MotorPromocaoFormaPgto>();
            string sql = $@"
                        select a.ID, a.CodFormaPgto as Codigo, FormaPgto as Nome from MotorPromocaoFormaPgto a join LojaFormaPgto b on b.CodFormaPgto = a.CodFormaPgto
                        where a.MotorPromocaoID = '{EscapeSql(motorpromocaoid)}'
                        ";
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return HelpMotorDesconto.ConvertListaMotorPromocaoFormaPgto(dt);
        }
        /// <summary>
        /// Inner join on ClienteID, so a consumer row whose ClienteID matches no Cliente row is not
        /// returned.
        /// </summary>
        public List<MotorPromocaoConsumidor> GetMotorPromocaoConsumidores(string motorpromocaoid)
        {
            List<MotorPromocaoConsumidor> retorno = new List<MotorPromocaoConsumidor>();
            string sql = $@"
                        select a.ID, a.ClienteID, b.CodigoCliente as Codigo, b.ClienteVarejo as Nome, b.CPF, b.Email
                        from MotorPromocaoConsumidor a join Cliente b on b.ID = a.ClienteID
                        where a.MotorPromocaoID = '{EscapeSql(motorpromocaoid)}'
                        ";
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return HelpMotorDesconto.ConvertMotorPromocaoConsumidor(dt);
        }
        /// <summary>
        /// Rule names come back upper-cased, unlike GetRegrasPromocao. A null from the converter
        /// yields an empty list. Each rule then gets its benefits, with one query per rule.
        /// </summary>
        public List<MotorPromocaoRegras> GetMotorPromocaoRegras(string motorpromocaoid)
        {
            List<MotorPromocaoRegras> retorno = new List<MotorPromocaoRegras>();
            string sql = $@"
                        select ID, MotorPromocaoID, Descricao, 
                            UPPER(NomeAtributo1) as NomeAtributo1, ValorAtributo1, QuantidadeAtributo1, 
                            UPPER(NomeAtributo2) as NomeAtributo2, ValorAtributo2, QuantidadeAtributo2, 
                            UPPER(NomeAtributo3) as NomeAtributo3, ValorAtributo3, QuantidadeAtributo3, 
                            UPPER(NomeAtributo4) as NomeAtributo4, ValorAtributo4, QuantidadeAtributo4, 
                            UPPER(NomeAtributo5) as NomeAtributo5, ValorAtributo5, QuantidadeAtributo5, a.tiporegra
                        from MotorPromocaoRegras a 
                        where a.MotorPromocaoID = '{EscapeSql(motorpromocaoid)}'
                        ";
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            List<MotorPromocaoRegras> lstRegras = HelpMotorDesconto.ConvertMotorPromocaoRegras(dt, motorpromocaoid);
            if (lstRegras != null)
                retorno = lstRegras;
            foreach (MotorPromocaoRegras mpr in retorno)
            {
                mpr.MotorPromocaoBeneficios = this.GetMotorPromocaoBeneficios(mpr.ID);
            }
            return retorno;
        }
        /// <summary>
        /// Returns all benefit rows of one rule. GetMotorPromocao uses only the first, and
        /// GetItemRegra calls this on every lookup.
        /// </summary>
        public List<MotorPromocaoBeneficios> GetMotorPromocaoBeneficios(Guid motorpromocaoregraid)
        {
            List<MotorPromocaoBeneficios> lstmpb = new List<MotorPromocaoBeneficios>();
            string sql = $@"
                        select ID, MotorPromocaoRegraID, BeneficioTipo, TipoDesconto1, BeneficioValor1, 
                            TipoDesconto2, BeneficioValor2, TipoDesconto3, BeneficioValor3, 
                            TipoDesconto4, BeneficioValor4, TipoDesconto5, BeneficioValor5,brinde
                        from MotorPromocaoBeneficios a 
                        where MotorPromocaoRegraID = '{motorpromocaoregraid.ToString()}'
                        ";
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            List<MotorPromocaoBeneficios> lstRegras = HelpMotorDesconto.ConvertMotorPromocaoBeneficios(dt, motorpromocaoregraid);
            return lstRegras;
        }

        /// <summary>
        /// Maps the derived layer's rows. The table must have idPromocao, CODIGO_FILIAL_ORIGEM,
        /// PEDIDO, Desconto and Cancelado columns, since the DataRow indexer throws for a missing
        /// column.
        /// </summary>
        public List<MotorPromocaoPedido> GetMotorPromocaoPedido(string codigoFilial, string pedido)
        {
            DataTable dt = ConsultarMotorPromocaoPedido(codigoFilial, pedido);
            List<MotorPromocaoPedido> returnMotorPedido = (from DataRow reader in dt.Select().ToList()
                                                           select new MotorPromocaoPedido
                                                           {
                                                               IdPromocao = reader["idPromocao"].ToGuid()
                                                                ,
                                                               Filial = reader["CODIGO_FILIAL_ORIGEM"].ToString()
                                                                ,
                                                               Pedido = reader["PEDIDO"].ToInt32(0)
                                                                ,
                                                               Desconto = reader["Desconto"].ToDecimal(0)
                                                               ,
                                                               Cancelado = reader["Cancelado"].ToBoolean()
                                                           }).ToList();

            return returnMotorPedido;
        }

        protected abstract DataTable ConsultarMotorPromocaoPedido(string codigoFilial, string pedido);

        /// <summary>
        /// Same mapping for a fiscal note, plus the Data and CPF columns.
        /// </summary>
        public List<MotorPromocaoPedido> GetMotorPromocaoNotaFiscal(string codigoFilial, string nfnumero, string serie)
        {
            DataTable dt = ConsultarMotorPromocaoNotaFiscal(codigoFilial, nfnumero, serie);
            List<MotorPromocaoPedido> returnMotorPedido = (from DataRow reader in dt.Select().ToList()
                                                           select new MotorPromocaoPedido
                                                           {
                                                               IdPromocao = reader["idPromocao"].ToGuid()
                                                                ,
                                                               Filial = reader["CODIGO_FILIAL_ORIGEM"].ToString()
                                                                ,
                                                               Pedido = reader["PEDIDO"].ToInt32(0)
                                                                ,
                                                               Desconto = reader["Desconto"].ToDecimal(0)
                                                               ,
                                                               Cancelado = reader["Cancelado"].ToBoolean()
                                                               ,
                                                               Data = reader["Data"].ToDateTime(),
                                                               CPF = reader["CPF"].ToString()
                                                           }).ToList();

            return returnMotorPedido;
        }

        protected abstract DataTable ConsultarMotorPromocaoNotaFiscal(string codigoFilial, string nfnumero, string serie);

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal: D'agua becomes
        /// D''agua. A null value returns null, which interpolation writes as nothing, so the
        /// literal becomes ''.
        /// </summary>
        protected static string EscapeSql(object valor)
        {
            return valor?.ToString().Replace("'", "''");
        }
    }
}
