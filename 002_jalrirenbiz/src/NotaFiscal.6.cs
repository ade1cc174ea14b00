/*
 * Monta o XML de envio de NF-e e NFC-e no formato de entrada da InvoiCy (elemento Envio, com ide,
 * emit, dest, det, pag, total, transp e infAdic) a partir da nota gravada: GerarXMLEnvio para as
 * notas emitidas no modo nativo (com as notas referenciadas quando pedido) e
 * GerarXMLEnvioNFCeLayout4 para a NFC-e no leiaute 4.00. Os dados do emitente são validados antes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using jalriren.entities;

namespace jalriren.biz
{
    public partial class NotaFiscal
    {
        /// <summary>XML de envio da nota (leiaute 4.00); com referencia, inclui as notas referenciadas (NFRef).</summary>
        public static string GerarXMLEnvio(entities.NotaFiscal nota, bool referencia)
        {
            // Uses the configuration returned by Config.Get() at call time; the NFC-e overloads
            // below always pass false for referencia, so only this entry point can add the
            // referenced notes.
            return MontarXMLEnvio(nota, Config.Get(), referencia);
        }

        /// <summary>XML de envio da NFC-e no leiaute 4.00, com a configuração atual.</summary>
        public static string GerarXMLEnvioNFCeLayout4(entities.NotaFiscal nota)
        {
            return GerarXMLEnvioNFCeLayout4(nota, Config.Get());
        }

        /// <summary>XML de envio da NFC-e no leiaute 4.00, com a configuração da loja informada.</summary>
        public static string GerarXMLEnvioNFCeLayout4(entities.NotaFiscal nota, entities.Config config)
        {
            // Both NFC-e overloads and GerarXMLEnvio share MontarXMLEnvio; the model (NF-e or
            // NFC-e) comes from nota.NumeroModeloFiscal, not from which method was called.
            return MontarXMLEnvio(nota, config, false);
        }

        private static string MontarXMLEnvio(entities.NotaFiscal nota, entities.Config config, bool referencia)
        {
            // Any model code other than "55" is labelled NFC-e; modelo is used only in the error
            // messages below, while nfe drives the branches.
            string modelo = nota.NumeroModeloFiscal == "55" ? "NF-e" : "NFC-e";
            bool nfe = nota.NumeroModeloFiscal == "55";
            #region 'Validação dos dados do Emitente '
            // Each check throws ApplicationException naming the missing item, before any XML is
            // built. Passing them also guarantees nota.Filial, its Endereco and Estado are
            // non-null, which later lines such as the IE and card code rely on when they access
            // these without null checks.
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha1))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha2))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem número do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Bairro))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem bairro do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.CodigoIBGE))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem código IBGE do município do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.Nome))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem cidade do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Estado?.Sigla))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem sigla UF do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Estado?.CodigoIBGE))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem código IBGE da UF do endereço.");
            // Only hyphens are removed before the length test: "01310-100" becomes "01310100" and
            // passes, while a null CEP gives a null length, which is not 8, so it throws as well.
            if (nota.Filial?.Endereco?.CEP?.Replace("-", "")?.Length != 8)
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial com CEP invalido.");

            #endregion

            #region 'Dados do Destinatario'


            // Holds the branch CNPJ, not the customer's: punctuation is stripped and it is
            // left-padded with zeros to 14 digits, then written as CNPJ_emit. nota.Filial.CNPJ
            // must be non-null here, since Regex.Replace throws on null input.
            string cpfCnpjDestinatario = Regex.Replace(nota.Filial?.CNPJ, @"[-,./ ]", string.Empty).PadLeft(14, '0');
            // nota.Cliente.CPF must be non-null here for the same reason; an all-zero result after
            // padding is treated as no document.
            string cpfDestinatario = Regex.Replace(nota.Cliente?.CPF, @"[-,./ ]", string.Empty).PadLeft(11, '0');
            if (cpfDestinatario == "00000000000") cpfDestinatario = "";
            // Every branch reassigns cpfDestinatario: native mode with a typed nota.Cpf uses it as
            // is; otherwise NF-e takes only the digits of the customer document; otherwise it is
            // empty. An empty value means no dest block is written further down.
            if (Config.IsNativo && !string.IsNullOrEmpty(nota.Cpf))
            {
                cpfDestinatario = nota.Cpf;
            }
            else if (nfe)
                // NF-e (modelo 55) sempre identifica o destinatário pelo documento do cliente.
                cpfDestinatario = Regex.Replace(nota.Cliente?.CPF ?? "", @"[^\d]", string.Empty);
            else
                cpfDestinatario = "";
            // For NFC-e with an identified buyer whose state differs from the branch state
            // (compared case-insensitively), the customer address is dropped. Example: branch
            // "SP", customer "rj" gives "sp" != "rj", so Endereco becomes null and no enderDest is
            // sent.
            if (nota.NumeroModeloFiscal == "65" && !string.IsNullOrWhiteSpace(cpfDestinatario) && (nota.Cliente?.Endereco?.Estado?.Sigla != string.Empty && nota.Filial?.Endereco?.Estado?.Sigla?.ToLower() != nota.Cliente?.Endereco?.Estado?.Sigla?.ToLower()))
            {
                nota.Cliente.Endereco = null;
            }
            // A customer document that passes neither the CPF nor the CNPJ check is blanked on the
            // entity; cpfDestinatario has already been computed above.
            if (!Cliente.CheckCPF(nota.Cliente?.CPF?.ToDefault(String.Empty)) && !Cliente.CheckCNPJ(nota.Cliente?.CPF?.ToDefault(String.Empty)) && (nota.Cliente != null))
                nota.Cliente.CPF = String.Empty;


            // Normalises the customer CEP to digits only: "12345-678" becomes "12345678"; anything
            // not 8 characters long, such as "12345-67", becomes empty, which then makes the block
            // at the next checks discard the address.
            if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.CEP))
            {
                nota.Cliente.Endereco.CEP = nota.Cliente.Endereco.CEP.Replace("-", "");
                if (!(nota.Cliente.Endereco.CEP.Length == 8))
                    nota.Cliente.Endereco.CEP = string.Empty;
            }

            // Drops the customer address when Linha1 and every one of Linha2, Bairro, city code,
            // city name and UF are filled, and either the customer UF equals the branch UF or the
            // note is model 55. nota.Cliente is non-null inside because Linha1 was found through
            // it.
            if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1) &&
                !(string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla))
                    && (nota.Cliente.Endereco.Estado?.Sigla == nota.Filial.Endereco.Estado?.Sigla
                        || nota.NumeroModeloFiscal == "55"))
            {
                nota.Cliente.Endereco = null;
            }

            // Runs when an address with Linha1 lacks any required field or has a CEP that is not 8
            // characters; the lines below then set Endereco to null. Once it is null, the later ?.
            // chains evaluate to null, so their conditions stay true and they just assign null
            // again.
            if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1) &&
                    (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.CodigoIBGE) ||
                    (nota.Cliente?.Endereco?.CEP.Trim().Replace("-", "").Length != 8)))
            {
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.CodigoIBGE)) nota.Cliente.Endereco = null;
                // Catches the CEP blanked at the normalisation step: an empty CEP has length 0, so
                // the address is removed and the dest block is written without enderDest.
                if (nota.Cliente?.Endereco?.CEP.Trim().Replace("-", "").Length != 8) nota.Cliente.Endereco = null;
            }
            #endregion

            //inicio dados emitente
            string chavePublica = "1";

            // The series prefers CodigoSerieSintegra and falls back to Codigo when that is null or
            // empty.
            string numSerie = nota.Serie?.CodigoSerieSintegra?.Trim()?.RemoveDiacritical();
            if (string.IsNullOrEmpty(numSerie))
            {
                numSerie = nota.Serie?.Codigo?.Trim()?.RemoveDiacritical();
            }

            // Leading zeros are stripped, so "001" becomes "1"; a series of only zeros ends up as
            // an empty serie element.
            numSerie = numSerie.TrimStart("0".ToCharArray());

            // dhEmi is the current local clock, not a date stored on the note. fusoHorario keeps
            // the first six characters of the offset TimeSpan, e.g. "-03:00:00" becomes "-03:00".
            // tpNf is empty when NaturezaOperacao is null, because the nullable int prints as "".
            // tpImp is 1 for NF-e and 4 for NFC-e, tpAmb is the integer value of the configured
            // environment, and NFRef elements from GetRefs are inserted inside ide only when
            // referencia is true. xNome falls back to Nome only when NomeCompleto is null, not
            // when it is empty.
            string xmlEnvio = @"
				<Envio>
					<ModeloDocumento>"
                + (nota.NumeroModeloFiscal == "55" ? "NFe" : "NFCe")
                + @"</ModeloDocumento>
					<Versao>4.00</Versao>
					<ide>
						<cUF>"
                + nota.Filial?.Endereco?.Estado?.CodigoIBGE?.Trim()?.RemoveDiacritical() +
                    @"</cUF>
						<natOp>"
                + nota.NaturezaOperacao?.Nome?.Trim()?.RemoveDiacritical() +
                    @"</natOp>
						<mod>"
                + nota.NumeroModeloFiscal?.RemoveDiacritical() +
                    @"</mod>
						<serie>"
                + numSerie +
                    @"</serie>
						<nNF>"
                + nota.Numero?.Trim()?.RemoveDiacritical() +
                    @"</nNF>
						<dhEmi>"
                + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                    @"</dhEmi>
						<fusoHorario>"
                + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString().Substring(0, 6) +
                    @"</fusoHorario>
						<tpNf>"
                + ((int?)nota.NaturezaOperacao?.TipoMovimentacao).ToString() +
                    @"</tpNf>
						<idDest>"
                +
                    chavePublica +
                    @"</idDest>
						<indFinal>"
                + (nota.IndicaConsumidor ? "1" : "0") +
                    @"</indFinal>
						<indPres>1</indPres>
						<cMunFg>"
                + nota.Filial?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical() +
                    @"</cMunFg>
						<tpImp>" + (nfe ? "1" : "4") + @"</tpImp>
						<tpEmis>1</tpEmis>
						<tpAmb>" + (int)config.Migrate.TipoAmbiente +
                    @"</tpAmb>
						<finNFe>1</finNFe>
					" + (referencia ? GetRefs(nota) : "") + @"
					</ide>
					<emit>
						<CNPJ_emit>"
                + cpfCnpjDestinatario +
                    @"</CNPJ_emit>
						<xNome>"
                + (nota.Filial?.NomeCompleto?.Trim()?.RemoveDiacritical() ?? nota.Filial?.Nome?.Trim()?.RemoveDiacritical()) +
                    @"</xNome>
						<xFant>"
                + nota.Filial?.Nome?.Trim()?.RemoveDiacritical() +
                    @"</xFant>
						<IE>"
                + nota.Filial.InscricaoEstadual?.Trim()?.RemoveDiacritical().Replace(".", "") +
                    @"</IE>
						<CRT>"
                + ((int)config.Migrate.CRT) +
                    @"</CRT>";
            // Linha1 was already required by the validation above, so enderEmit is written
            // whenever this point is reached.
            if (!string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha1))
            {
                xmlEnvio += "<enderEmit>";
                // Each element is emitted only when its trimmed value is non-blank, so optional
                // parts such as xCpl are simply left out; country is fixed at 1058/BRASIL and fone
                // joins DDD and number with no separator.
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha1?.Trim()?.RemoveDiacritical()) ? "" : "<xLgr>" + nota.Filial?.Endereco?.Linha1?.Trim()?.RemoveDiacritical() + "</xLgr>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha2?.Trim()?.RemoveDiacritical()) ? "" : "<nro>" + nota.Filial?.Endereco?.Linha2?.Trim()?.RemoveDiacritical() + "</nro>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha3?.Trim()?.RemoveDiacritical()) ? "" : "<xCpl>" + nota.Filial?.Endereco?.Linha3?.Trim()?.RemoveDiacritical() + "</xCpl>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Bairro?.Trim()?.RemoveDiacritical()) ? "" : "<xBairro>" + nota.Filial?.Endereco?.Bairro?.Trim()?.RemoveDiacritical() + "</xBairro>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical()) ? "" : "<cMun>" + nota.Filial?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical() + "</cMun>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.Nome?.Trim()?.RemoveDiacritical()) ? "" : "<xMun>" + nota.Filial.Endereco.Cidade.Nome?.Trim()?.RemoveDiacritical() + "</xMun>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical()) ? "" : "<UF>" + nota.Filial?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical() + "</UF>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "")) ? "" : "<CEP>" + nota.Filial?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "") + "</CEP>");
                xmlEnvio += "<cPais>1058</cPais>";
                xmlEnvio += "<xPais>BRASIL</xPais>";
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Telefone?.Numero?.Trim()?.RemoveDiacritical()) ? "" : "<fone>" + nota.Filial?.Telefone?.DDD?.Trim()?.RemoveDiacritical() + nota.Filial?.Telefone?.Numero?.Trim()?.RemoveDiacritical() + "</fone>");
                xmlEnvio += "</enderEmit>";
            }
            xmlEnvio += "</emit>";

            //destinatario: CPF para PF, CNPJ para PJ
            string nomeDestinarario;
            // The dest block exists only when a buyer document was resolved above; an anonymous
            // NFC-e has no dest at all.
            if (!string.IsNullOrWhiteSpace(cpfDestinatario))
            {
                ClienteConsumidor(nota);
                // Names of three characters or fewer after trimming are replaced by NomeCompleto,
                // e.g. "Zé" uses the full name. If Nome is null, the lifted comparison is false
                // and Nome itself is used.
                nomeDestinarario = nota.Cliente?.Nome?.Trim()?.RemoveDiacritical().Length <= 3 ? (nota.Cliente.NomeCompleto?.Trim()?.RemoveDiacritical()) : (nota.Cliente.Nome?.Trim()?.RemoveDiacritical());

                // A null PessoaFisica is treated as a person, so the document goes in CPF_dest;
                // only an explicit false writes CNPJ_dest. Outside production the buyer name is
                // replaced by the fixed homologation text, and indIEDest is always 9.
                xmlEnvio += @"<dest>
						" + (nota.Cliente?.PessoaFisica ?? true ? "<CPF_dest>" + cpfDestinatario + "</CPF_dest>" : "<CNPJ_dest>" + cpfDestinatario + "</CNPJ_dest>") +
                        @"
						<xNome_dest>
							" + (config.Migrate.TipoAmbiente == MigrateTipoAmbiente.Producao ? nomeDestinarario : "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL") +
                        @"
						</xNome_dest>
						<indIEDest>9</indIEDest>";
                // enderDest is written only if the customer address survived the checks in the
                // Destinatario region. Email is written inside it, so a buyer without an address
                // sends no email. The fone strips parentheses, so DDD "(11)" and "9999-0000" give
                // "119999-0000".
                if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1))
                {
                    xmlEnvio += "<enderDest>";
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2?.Trim()?.RemoveDiacritical()) ? "" : "<nro_dest>" + nota.Cliente?.Endereco?.Linha2?.Trim()?.RemoveDiacritical() + "</nro_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha3?.Trim()?.RemoveDiacritical()) ? "" : "<xCpl_dest>" + nota.Cliente?.Endereco?.Linha3?.Trim()?.RemoveDiacritical() + "</xCpl_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro?.Trim()?.RemoveDiacritical()) ? "" : "<xBairro_dest>" + nota.Cliente?.Endereco?.Bairro?.Trim()?.RemoveDiacritical() + "</xBairro_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Email?.Trim()?.RemoveDiacritical()) ? "" : "<xEmail_dest>" + nota.Cliente?.Email?.Trim()?.RemoveDiacritical() + "</xEmail_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1?.Trim()?.RemoveDiacritical()) ? "" : "<xLgr_dest>" + nota.Cliente?.Endereco?.Linha1?.Trim()?.RemoveDiacritical() + "</xLgr_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical()) ? "" : "<cMun_dest>" + nota.Cliente?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical() + "</cMun_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome?.Trim()?.RemoveDiacritical()) ? "" : "<xMun_dest>" + nota.Cliente?.Endereco?.Cidade?.Nome?.Trim()?.RemoveDiacritical() + "</xMun_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "")) ? "" : "<CEP_dest>" + nota.Cliente?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "") + "</CEP_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical()) ? "" : "<UF_dest>" + nota.Cliente?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical() + "</UF_dest>");
                    xmlEnvio += "<cPais_dest>1058</cPais_dest>";
                    xmlEnvio += "<xPais_dest>BRASIL</xPais_dest>";
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Telefone?.Numero?.Trim()?.RemoveDiacritical().Replace("(", "").Replace(")", "")) ? "" : "<fone_dest>" + nota.Cliente?.Telefone?.DDD?.Trim()?.RemoveDiacritical().Replace("(", "").Replace(")", "") + nota.Cliente?.Telefone?.Numero?.Trim()?.RemoveDiacritical().Replace("(", "").Replace(")", "") + "</fone_dest>");
                    xmlEnvio += "</enderDest>";
                }
                xmlEnvio += "</dest>";
            }

            #region 'Detalhamento dos Impostos'

            // Running totals filled per item and written into ICMStot after the loop;
            // isHomologacao also replaces every product description.
            string dets = "";
            decimal VBCF = 0;
            decimal VICMS = 0;
            decimal VIPI = 0;
            decimal VPIS = 0;
            decimal VCOF = 0;
            decimal VFCP = 0;
            decimal VTotTrib = 0;
            bool isHomologacao = !(config.Migrate.TipoAmbiente == MigrateTipoAmbiente.Producao);

            decimal valorDesconto = 0;
            // Discount as a percentage of the gross value, taking nota.Valor as the amount after
            // discount: Valor 90 and Desconto 10 give 10 / 100 * 100 = 10. If Valor + Desconto is
            // zero, the decimal division throws DivideByZeroException.
            decimal porcDesc = nota.Desconto / (nota.Valor + nota.Desconto) * 100;

            int item = 0;
            var cntItem = nota.Itens.Count;
            var qtdTotal = nota.Itens.Sum(a => a.Quantidade);
            foreach (entities.ItemNotaFiscal it in nota.Itens)
            {
                item++;

                // Each item's share is price × quantity × percent / 100, rounded to cents away
                // from zero: 33.33 × 1 at 10% gives 3.333, which becomes 3.33.
                var valorDescUnitario = it.PrecoUnitario * (decimal)it.Quantidade / 100 * porcDesc;
                valorDescUnitario = Math.Round(valorDescUnitario, 2, MidpointRounding.AwayFromZero);

                // The last item absorbs the rounding gap so that the vDesc values add up exactly
                // to nota.Desconto. Example: three items of 33.33 with Desconto 10 and Valor 89.99
                // give 3.33 each; after two items the sum is 6.66, so the third is raised from
                // 3.33 to 3.34, for a total of 10.00.
                if (item == cntItem)
                {//ultimo item: ajusta a diferença de arredondamento do desconto
                    if (valorDesconto + valorDescUnitario > nota.Desconto)
                    {
                        valorDescUnitario -= (valorDesconto + valorDescUnitario) - nota.Desconto;
                    }

                    if (valorDesconto + valorDescUnitario < nota.Desconto)
                    {
                        valorDescUnitario += nota.Desconto - (valorDesconto + valorDescUnitario);
                    }
                }

                // cProd falls back to "0" when the code is blank and CEST is emitted only when
                // present. Quantities use four decimals and money two, always with invariant
                // culture so the decimal separator is a dot. vOutro_item splits nota.Encargo by
                // quantity share: Encargo 5 with 2 of 4 total units gives 2.50. A total quantity
                // of zero makes this division throw.
                dets += @"
					<detItem>
						<prod>
							<cProd>"
                    + (string.IsNullOrWhiteSpace(it.Codigo?.Trim()?.RemoveDiacritical()) ? "0" : it.Codigo.Trim()?.RemoveDiacritical()) +
                    @"</cProd>
							<xProd>"
                        + (isHomologacao ? "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : it.Nome?.Trim()?.RemoveDiacritical()) +
                    @"</xProd>
							<NCM>"
                        + it.ClassificacaoFiscal +
                    @"</NCM>
                            "
                        + (string.IsNullOrWhiteSpace(it.CodigoCest) ? "" : "<CEST>" + it.CodigoCest + "</CEST>") +
                    @"
							<CFOP>"
                        + it.CFOP?.Trim()?.RemoveDiacritical() +
                    @"</CFOP>
							<uCOM>"
                        + it.Unidade?.Trim()?.RemoveDiacritical() +
                    @"</uCOM>
							<qCOM>"
                        + it.Quantidade.ToString("F4", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</qCOM>
							<vUnCom>"
                        + it.PrecoUnitario.ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</vUnCom>
							<vProd>"
                        + ((decimal)it.Quantidade * it.PrecoUnitario).ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</vProd>
							<uTrib>"
                        + it.Unidade?.Trim()?.RemoveDiacritical() +
                    @"</uTrib>
							<qTrib>"
                        + it.Quantidade.ToString("F4", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</qTrib>
							<vUnTrib>"
                        + it.PrecoUnitario.ToString("F2", CultureInfo.InvariantCulture).Trim() +
                    @"</vUnTrib>
							<vSeg>0.00</vSeg>
							<vDesc>" + valorDescUnitario.ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() + "</vDesc>" +
                    @"<vOutro_item>" + (nota.Encargo / (decimal)qtdTotal * (decimal)it.Quantidade).ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</vOutro_item>
							<indTot>1</indTot>
							<nTipoItem>0</nTipoItem>
                            
						</prod>";

                // Accumulated after the element is written, so the last-item adjustment above
                // compares against the discount of the earlier items only.
                valorDesconto += valorDescUnitario;

                // Each tax is the first entry whose name, trimmed and upper-cased, matches; the
                // entry assigned to fcp is instead found by Imposto.Codigo 42. Any of the four may
                // be null, and the null cases are handled in every use below.
                ImpostoItemNotaFiscal icms = it.Impostos
                    .FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("ICMS"));
                ImpostoItemNotaFiscal pis = it.Impostos.FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("PIS"));
                ImpostoItemNotaFiscal cofins = it.Impostos.FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("COFINS"));
                ImpostoItemNotaFiscal fcp = it.Impostos.FirstOrDefault(a => a.Imposto.Codigo == 42);

                // A blank CST defaults to "101" under the CRT NormalComEmissorDeNotaEletronica and
                // to "00" otherwise; the same expression is repeated in the CST element below.
                string CST = string.IsNullOrWhiteSpace(it.CST) ? config.Migrate.CRT == MigrateCRT.NormalComEmissorDeNotaEletronica ? "101" : "00" : it.CST.Trim();
                // For any CST outside 00, 10, 20, 30, 70 and 90, including the "101" default, the
                // ICMS entry is zeroed on the item itself, so both the item element and the totals
                // report 0.00 for it. The fcp entry is not zeroed here.
                if (CST != "00"
                    && CST != "10"
                    && CST != "20"
                    && CST != "30"
                    && CST != "70"
                    && CST != "90")
                {
                    //situação tributária sem destaque de ICMS: zera base, alíquota e valor
                    if (icms != null)
                    {
                        icms.BaseCalculo = 0.00M;
                        icms.Aliquota = 0.00F;
                        icms.Valor = 0.00M;
                    }
                }

                // Sums run after the zeroing step, so items whose CST is outside the list add no
                // ICMS base or value, while VFCP still adds the fcp value.
                VBCF += icms?.BaseCalculo ?? 0;
                VICMS += icms?.Valor ?? 0;
                VPIS += pis?.Valor ?? 0;
                VCOF += cofins?.Valor ?? 0;
                VFCP += fcp?.Valor ?? 0;

                // Approximate tax load is price × quantity × (municipal + state + federal rate) /
                // 100, rounded to cents with Math.Round's default to-even rule. Example: price 10,
                // quantity 2 and rates 0 + 18 + 13.45 give 6.29.
                var valorTributoItem = (it.PrecoUnitario * it.ImpostoMunicipal / 100 * (decimal)it.Quantidade) + (it.PrecoUnitario * it.ImpostoEstadual / 100 * (decimal)it.Quantidade) + (it.PrecoUnitario * it.ImpostoFederal / 100 * (decimal)it.Quantidade);
                valorTributoItem = Math.Round(valorTributoItem, 2);
                VTotTrib += valorTributoItem;
                dets += @"
						<imposto>
							<vTotTrib>"
                        + valorTributoItem.ToString("F2", CultureInfo.InvariantCulture) +
                    @"</vTotTrib>";

                // The ICMS element is written only when an ICMS entry exists; pICMS and vICMS_icms
                // add the fcp rate and value to ICMS, matching the vICMS total below, which is
                // VICMS + VFCP.
                if (icms != null)
                {
                    dets += @"
							<ICMS>
								<orig>0</orig>
								<CST>"
                            + (string.IsNullOrWhiteSpace(it.CST) ? config.Migrate.CRT == MigrateCRT.NormalComEmissorDeNotaEletronica ? "101" : "00" : it.CST.Trim()) +
                            @"</CST>
								<modBC>3</modBC>
								<vBC>"
                            + (icms == null ? "0.00" : icms.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vBC>
								<pICMS>"
                            + (icms == null ? "0.0000" : (icms.Aliquota + (fcp?.Aliquota ?? 0)).ToString("F4", CultureInfo.InvariantCulture)) +
                            @"</pICMS>
								<vICMS_icms>"
                            + (icms == null ? "0.00" : (icms.Valor + (fcp?.Valor ?? 0)).ToString("F2", CultureInfo.InvariantCulture).Trim()) +
                            @"</vICMS_icms>
							</ICMS>";
                }

                // With no PIS entry the item gets only CST 07; otherwise CST 01 with base, rate
                // and value. COFINS below follows the same rule.
                if (pis == null)
                {
                    dets += @"
							<PIS>
								<CST_pis>07</CST_pis>
							</PIS>";
                }
                if (pis != null)
                {
                    dets += @"
							<PIS>
								<CST_pis>01</CST_pis>
								<vBC_pis>"
                            + (pis == null ? "0.00" : pis.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vBC_pis>
								<pPIS>"
                            + (pis == null ? "0.0000" : pis.Aliquota.ToString("F4", CultureInfo.InvariantCulture)) +
                            @"</pPIS>
								<vPIS>"
                            + (pis == null ? "0.00" : pis.Valor.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vPIS>
							</PIS>";
                }

                if (cofins == null)
                {
                    dets += @"
							<COFINS>
								<CST_cofins>07</CST_cofins>
							</COFINS>";
                }
                if (cofins != null)
                {
                    dets += @"
							<COFINS>
								<CST_cofins>01</CST_cofins>
								<vBC_cofins>"
                            + (cofins == null ? "0.00" : cofins.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vBC_cofins>
								<pCOFINS>"
                            + (cofins == null ? "0.0000" : cofins.Aliquota.ToString("F4", CultureInfo.InvariantCulture)) +
                            @"</pCOFINS>
								<vCOFINS>"
                            + (cofins == null ? "0.00" : cofins.Valor.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vCOFINS>
							</COFINS>";
                }

                // Every item gets IPI CST 53, whatever its other taxes.
                dets += @"
							<CSTIPI>
								<CST_IPI>53</CST_IPI>
							</CSTIPI>";

                dets += @"
						</imposto>
					</detItem>";
            }
            xmlEnvio += "<det>" + dets + "</det>";

            #endregion
            #region 'Pagamentos'

            // The pag group is written only when the note has at least one payment. Negative
            // payments act as an adjustment shared among the positive ones in proportion to their
            // values, and zero-valued payments are left out of pag.
            if (nota.Pagamentos != null && nota.Pagamentos.Count > 0)
            {
                xmlEnvio += "<pag>";
                var ajuste = nota.Pagamentos.Where(a => a.Valor < 0).Sum(a => a.Valor);
                var sumRateio = nota.Pagamentos.Where(a => a.Valor > 0).Sum(a => a.Valor);
                var pagamentosValido = nota.Pagamentos.Where(a => a.Valor > 0).ToList();
                try
                {
                    if (ajuste < 0)
                    {
                        // sumRateio is fixed before the loop, so the shares use the original
                        // values: payments 60 and 40 with an adjustment of -10 become 60 + 0.6 ×
                        // -10 = 54 and 40 + 0.4 × -10 = 36.
                        foreach (var pay in pagamentosValido)
                        {
                            if ((sumRateio) > 0)
                                pay.Valor = pay.Valor + ((pay.Valor / (sumRateio)) * ajuste);
                            else
                                pay.Valor = pay.Valor;
                        }
                    }
                    else
                    {
                        pagamentosValido = nota.Pagamentos.Where(a => a.Valor > 0).ToList();
                    }
                }
                catch (Exception ex)
                {
                    // A failure while sharing the adjustment is only written to the console; the
                    // loop below still runs with whatever values were already changed.
                    System.Console.WriteLine("##########################################");
                    System.Console.WriteLine("Erro ao realizar o rateio do vale desconto");
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine("##########################################");
                }
                foreach (var pay in pagamentosValido)
                {
                    // This is substring containment on the upper-cased code, so codes such as "T",
                    // "9" or "99" also match. For such a payment, if the positive payments add up
                    // to more than Valor + Desconto, this payment is reduced by the excess and
                    // made positive if it goes below zero. Example: Valor 90, Desconto 10,
                    // positives totalling 120 and this payment 50 give 50 - 20 = 30. The sum is
                    // recomputed from nota.Pagamentos on each pass.
                    if ("T99".Contains(pay.Tipo.Codigo.ToUpper()))
                    {
                        if (nota.Pagamentos.Where(a => a.Valor > 0).Sum(a => a.Valor) > nota.Valor + nota.Desconto)
                        {
                            pay.Valor = pay.Valor - (nota.Pagamentos.Where(a => a.Valor > 0).Sum(a => a.Valor) - (nota.Valor + nota.Desconto));
                            if (pay.Valor < 0)
                                pay.Valor = pay.Valor * -1;
                        }
                    }

                    string tPag;
                    // Payment codes map to tPag by substring containment in order, so the first
                    // list that contains the code wins; unlike the check above these comparisons
                    // are case-sensitive, and anything unmatched becomes 99.
                    if ("AIB3".Contains(pay.Tipo.Codigo)) tPag = "03";
                    else if ("EK4".Contains(pay.Tipo.Codigo)) tPag = "04";
                    else if ("CP12".Contains(pay.Tipo.Codigo)) tPag = "02";
                    else if ("D0".Contains(pay.Tipo.Codigo)) tPag = "01";
                    else if ("T99".Contains(pay.Tipo.Codigo)) tPag = "05";
                    else tPag = "99";

                    #region Dados do cartão de crédito/débito no atributo 'card'

                    var card = string.Empty;
                    // Card details are built only for tPag 03 and 04, and only when the branch UF
                    // appears in the semicolon-separated config.SefazDadosCartaoUF list; items in
                    // the list are trimmed before comparison.
                    var tipoCartaoOuVale = tPag.Equals("03") || tPag.Equals("04");
                    if (tipoCartaoOuVale)
                    {
                        // Deve definir o atributo 'tipoIntegracao' caso SEFAZ do Estado em questao use essa informacao
                        var tipoIntegracao = pay.TEFID.HasValue ? 1 : 2; // 1- Pagamento integrado (TEF) 2- Pagamento não integrado (POS)
                        var ufEstado = nota.Filial.Endereco.Estado.Sigla?.Trim();
                        var ufDadosCartoes = config.SefazDadosCartaoUF.Split(';').Select(x => x?.Trim()).ToList();
                        if (ufDadosCartoes.Contains(ufEstado))
                        {
                            var tBand = string.Empty;
                            // The brand is picked by substring of the lower-cased administrator
                            // name, checked in the order shown; missing credentialer CNPJ or
                            // authorization code are written as empty elements.
                            var adm = pay.Cartao.Administradora.Nome.Trim().ToLower();
                            if (adm.Contains("visa")) tBand = "01";
                            else if (adm.Contains("mastercard")) tBand = "02";
                            else if (adm.Contains("american express")) tBand = "03";
                            else if (adm.Contains("sorocred")) tBand = "04";
                            else tBand = "99";
                            card = $@"
                                <card>
                                    <tipoIntegracao>{tipoIntegracao}</tipoIntegracao>
                                    <CNPJ>{pay.Cartao.Administradora.Credenciadora?.CNPJ ?? ""}</CNPJ>
                                    <tBand>{tBand}</tBand>
                                    <cAut>{pay.Cartao.Autorizacao ?? ""}</cAut>
                                </card>";
                        }
                    }

                    #endregion

                    // The line breaks, tabs and spaces around pagItem and card are removed by the
                    // whitespace steps at the end of the method.
                    xmlEnvio += "	\r\n\t\t\t\t\t\t\t<pagItem>" +
                                "<tPag>" + tPag + "</tPag>" +
                                "<vPag>" + pay.Valor.ToString("F2", CultureInfo.InvariantCulture) + "</vPag>" +
                                $"                                {card}" +
                                "\r\n\t\t\t\t\t\t\t</pagItem>";
                }

                xmlEnvio += "</pag>";
            }

            #endregion
            #region 'Totalizadores/ICMSTot'

            // vDesc uses the accumulated item discounts, which the last-item adjustment makes
            // equal to nota.Desconto whenever there is at least one item. vProd is the unrounded
            // sum of price × quantity, vNF is nota.Valor as stored, vOutro is the whole Encargo,
            // and vFrete and vII are the literal "0".
            xmlEnvio += @"
				<total>
					<ICMStot>
						<vBC_ttlnfe>"
                + VBCF.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vBC_ttlnfe>
						<vICMS_ttlnfe>"
                + (VICMS + VFCP).ToString("F2", CultureInfo.InvariantCulture) +
                @"</vICMS_ttlnfe>
						<vICMSDeson_ttlnfe>0.00</vICMSDeson_ttlnfe>
						<vBCST_ttlnfe>0.00</vBCST_ttlnfe>
						<vST_ttlnfe>0.00</vST_ttlnfe>
						<vProd_ttlnfe>"
                + nota.Itens.Sum(a => a.PrecoUnitario * a.Quantidade).ToString("F2", CultureInfo.InvariantCulture) +
                @"</vProd_ttlnfe>
						<vFrete_ttlnfe>0</vFrete_ttlnfe>
						<vSeg_ttlnfe>"
                + nota.ValorSeguro.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vSeg_ttlnfe>
						<vDesc_ttlnfe>"
                + valorDesconto.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vDesc_ttlnfe>
						<vII_ttlnfe>0</vII_ttlnfe>
						<vIPI_ttlnfe>"
                + VIPI.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vIPI_ttlnfe>
						<vPIS_ttlnfe>"
                + VPIS.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vPIS_ttlnfe>
						<vCOFINS_ttlnfe>"
                + VCOF.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vCOFINS_ttlnfe>
						<vOutro>"
                + nota.Encargo.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vOutro>
						<vNF>"
                + nota.Valor.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vNF>
						<vTotTrib_ttlnfe>"
                + VTotTrib.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vTotTrib_ttlnfe>
					</ICMStot>
				</total>";
            #endregion
            #region 'Transporte'

            // modFrete 9 is written for every note; no carrier data is sent.
            xmlEnvio += @"
				<transp>
					<modFrete>9</modFrete>
				</transp>";

            #endregion
            #region 'Informações adicionais'

            // infCpl is always this fixed message, and Envio is closed here.
            xmlEnvio += "<infAdic>" +
                        "<infCpl>" +
                        "Obrigado por comprar com a gente!" +
                        "</infCpl>" +
                        "</infAdic>" +
                        "</Envio>";

            #endregion
            // CR, LF and tab characters are removed everywhere, values included, which also strips
            // the padding around the xNome_dest text.
            xmlEnvio = Regex.Replace(xmlEnvio, @"\r\n?|\n|\t", "");
            // Whitespace left between a closing and an opening tag is dropped, e.g. "</vPag>
            // <card>" becomes "</vPag><card>", so the result is a single compact line.
            xmlEnvio = new Regex(@">\s*<").Replace(xmlEnvio, "><");
            // RemoveDiacritical runs once more over the whole string, covering fixed text and
            // values that were not passed through it earlier, such as NCM, CEST and the card
            // fields.
            xmlEnvio = xmlEnvio.RemoveDiacritical();
            return xmlEnvio;
        }
    }
}
