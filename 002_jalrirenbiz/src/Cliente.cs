/*
 * Business rules for customer records: each method gets a data-access object from
 * Interface.CreateCliente and passes the call on to it, adding rules read from biz.Config. Listing
 * and counting turn the branch setting and the seller's branch into filters. Save and SaveExterno
 * check the birthday and the CPF/CNPJ before writing, while Update writes without those checks.
 * Save and Update also work out a completeness status from a semicolon-separated field list
 * obtained through ParametrosManager, and all three reload the record through Get after writing.
 * CheckCPF and CheckCNPJ apply the Brazilian mod-11 check-digit rules.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.biz
{
    public static class Cliente
    {
        /// <summary>
        /// Returns whatever the data layer yields for the code, with no checks here; the save
        /// methods use it to reload a customer after writing.
        /// </summary>
        public static entities.Cliente Get(string codigocliente)
        {
            var dal = Interface.CreateCliente();
            var obj = dal.Get(codigocliente);
            return obj;
        }
		/// <summary>
		/// Builds an unsaved customer with the form defaults: individual person, a mobile-type
		/// phone and loyalty on; with no Codigo set, the completeness and birthday rules treat it
		/// as a new customer.
		/// </summary>
		public static entities.Cliente PrepareNew()
		{
			var cliente = new entities.Cliente
			{
				PessoaFisica = true,
			    Telefone = new entities.Telefone() {Tipo = entities.TipoTelefone.Celular},
			    Fidelidade = true,
			};
		    return cliente;
	    }
        /// <summary>
        /// Passes the flag straight to the data layer; unlike the save methods it does not reload
        /// the customer afterwards.
        /// </summary>
        public static void SetParticipaFidelidade(string codigo, bool participa)
        {
            var dal = Interface.CreateCliente();
            dal.SetParticipaFidelidade(codigo, participa);
        }
		/// <summary>
		/// Applies the same filters as Count plus a sort expression and a skip/take page window, so
		/// callers pair the two for paged lists.
		/// </summary>
		public static List<entities.Cliente> GetAll(String chaves, String codigocliente, String cpf, String fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, entities.Vendedor vendedor, string sortexpression, int skip, int take)
		{
		    var config = biz.Config.Get();
			// Inverted setting: when the configuration allows customers from other branches, false
			// is passed; otherwise true, asking for origin-branch results only.
			bool somenteFilialOrigem = !config.ClienteOutrasFiliais;
			// Null when no seller is given; otherwise the name of the seller's branch goes to the
			// data layer with the branch flag.
			string filialVendedor = vendedor?.Filial.Nome;

			var dal = Interface.CreateCliente();
			var lista = dal.GetAll(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, somenteFilialOrigem, filialVendedor, sortexpression, skip, take);
			return lista;
		}
        
        /// <summary>
        /// Forwards the report filters unchanged; amount, quantity, month and day-count filters
        /// arrive as strings and are not converted here.
        /// </summary>
        public static List<entities.ReportVendasCliente> GetVendasClientes
            (DateTime? dataCadastro, DateTime? dataInicio,
            DateTime? dataFim, string nome, string cpf,
            string telefone, string colecao, string mes,
            string valorMinimo, string qtdeMinima,
            string grupo, string numeroDias)
        {
            var config = biz.Config.Get();

            var dal = Interface.CreateCliente();
            var lista = dal.GetVendasCliente
               (dataCadastro,
                dataInicio,
                dataFim,
                nome,
                cpf,
                telefone,
                colecao, mes,
                valorMinimo,
                qtdeMinima, grupo, numeroDias);
            return lista;
        }
        /// <summary>
        /// Same pass-through for one customer's sale details, keyed by codigoCliente, with the
        /// period and threshold filters of GetVendasClientes.
        /// </summary>
        public static List<entities.ReportVendasCliente> GetDetalhesVendaCliente
            (DateTime? dataInicio,
            DateTime? dataFim,
            string colecao, string mes, string valorMinimo,
            string qtdeMinima, string grupo, string numeroDias,
            string codigoCliente)
        {
            var config = biz.Config.Get();

            var dal = Interface.CreateCliente();
            var lista =
                dal.GetDetalhesVendaCliente(
                dataInicio, dataFim, colecao, mes, valorMinimo, qtdeMinima,
                grupo, numeroDias, codigoCliente);
            return lista;
        }

        /// <summary>
        /// Takes exactly the filters of GetAll but no sort or page window, so the total matches the
        /// full set a paged GetAll walks through; the branch values are derived the same way.
        /// </summary>
        public static int Count(String chaves, String codigocliente, String cpf, String fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, entities.Vendedor vendedor)
		{
		    var config = biz.Config.Get();
			bool somenteFilialOrigem = !config.ClienteOutrasFiliais;
			string filialVendedor = vendedor?.Filial.Nome;

			var dal = Interface.CreateCliente();
			var result = dal.Count(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, somenteFilialOrigem, filialVendedor);
			return result;
		}

		public static List<entities.Cliente> GetByCliente(String chave)
		{
			var dal = Interface.CreateCliente();
			var lista = dal.GetByCliente(chave);
			return lista;
		}

		/// <summary>
		/// Paged overload of the key search; skip and take go to the data layer unchanged.
		/// </summary>
		public static List<entities.Cliente> GetByCliente(String chave, int skip, int take)
		{
			var dal = Interface.CreateCliente();
			var lista = dal.GetByCliente(chave, skip, take);
			return lista;
		}

		/// <summary>
		/// Passes the key and the take limit to the data layer.
		/// </summary>
		public static List<entities.Cliente> GetTopCliente(String chave, int take)
		{
			var dal = Interface.CreateCliente();
			var lista = dal.GetTopCliente(chave, take);
			return lista;
		}

		/// <summary>
		/// Save and SaveExterno use this for duplicate detection; the same field holds a CNPJ for
		/// companies, so one lookup covers both.
		/// </summary>
		public static entities.Cliente GetByCPF(String cpf)
		{
			var dal = Interface.CreateCliente();
			var result = dal.GetByCPF(cpf);
			return result;
		}

		/// <summary>
		/// Checks run in order and the first failure throws a BusinessException before anything is
		/// written: birthday when AniversarioObrigatorio, then the document number when
		/// CadastroCPFObrigatorio; afterwards the record is written and reloaded.
		/// </summary>
		public static entities.Cliente Save(entities.Cliente item)
		{
		    var config = biz.Config.Get();

		    if (config.AniversarioObrigatorio)
		    {
		        if (!item.Aniversario.HasValue) throw new BusinessException($@"A data de nascimento do Cliente deve ser informada.");
                var anoNascimento = item.Aniversario.Value.Year;
                // Only the year is compared, so a birth date later in the current year still
                // passes.
                if (anoNascimento > DateTime.Now.Year) throw new BusinessException($@"O ano de nascimento informado não pode ser maior que o ano atual.");
            }

            if (config.CadastroCPFObrigatorio)
		    {
		        if (String.IsNullOrWhiteSpace(item.CPF)) throw new BusinessException($@"O CPF  não é válido. Por favor entre com um número de CPF válido.");
				// When PessoaFisica is null, neither digit check runs, but the duplicate lookup
				// below still does.
				if (item.PessoaFisica == true && !CheckCPF(item.CPF)) throw new BusinessException($@"O CPF '{item.CPF}' não é válido. Por favor entre com um número de CPF válido.");
				if (item.PessoaFisica == false && !CheckCNPJ(item.CPF)) throw new BusinessException($@"O CNPJ '{item.CPF}' não é válido. Por favor entre com um número de CNPJ válido.");

				var cliente = GetByCPF(item.CPF);
				// Comparing codes lets an existing customer be saved again with its own CPF; a
				// customer without a Codigo is rejected on any match.
				if (cliente != null && item.Codigo != cliente.Codigo) throw new BusinessException($@"Já existe um cliente cadastrado com o número de CPF '{item.CPF}'. Por favor verifique.");
			}

			var dal = Interface.CreateCliente();

			// Stored as the enum's integer written as text, so an enum value of 2 becomes "2";
			// null stays null.
			var estadocivil = item.EstadoCivil == null ? null : ((int)item.EstadoCivil).ToString();

			// Reverse lookup in the converter pairs: the key whose value equals the customer's
			// gender. No match yields the key type's default; more than one match makes
			// SingleOrDefault throw.
			var genero = dal.GeneroConverter.Where(a => a.Value == item.Genero).Select(a => a.Key).SingleOrDefault();

			// Same reverse lookup for the phone type; a missing Telefone compares null against the
			// values.
			var tipotelefone = dal.TipoTelefoneConverter.Where(a => a.Value == item.Telefone?.Tipo).Select(a => a.Key).SingleOrDefault();

		    // Stays null unless loyalty is on and the parameters enable credit for a complete
		    // registration.
		    int? cliente_CadastroCompleto = null;
			if (item.Fidelidade == true)
			{
                try
				{
				    // The parameter fetch and the completeness check sit inside the try, so a
				    // failure in either leaves the status null instead of stopping the save.
				    var parametro = ParametrosManager.GetObjParametrosCadastroCompleto(ParametrosManager.GetToken());

				    if (parametro.CadastroGeraCredito)
				    {
				        // Empty entries are dropped, so "Email;;CPF;" gives the two names Email
				        // and CPF.
				        var results = parametro.CamposCadastroCompletoCliente.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                        cliente_CadastroCompleto = CheckCadastroCompleto(item, results);
                    }
				}
				catch (Exception)
				{
				    cliente_CadastroCompleto = null;
				}
			}
		    // Runs after the completeness check, so completeness is judged on the birthday as
		    // submitted; for an existing customer this call may then replace that birthday with
		    // the stored one.
		    ValidaParametroAniversario(item, config);

            item.Codigo = dal.SaveCustomer(item.Codigo, item.NomeCompleto, item.Nome, null, item.CPF, item.RG, item.Endereco?.CEP, item.Endereco?.Linha1,
				item.Endereco?.Linha3, item.Endereco?.Linha2, item.Endereco?.Bairro, item.Endereco?.Cidade?.Nome, item.Telefone?.DDD, item.Telefone?.Numero,
				item.Fax?.DDD, item.Fax?.Numero, item.Celular?.DDD, item.Celular?.Numero, item.Email,
				item.Profissao, item.Tipo?.Nome, item.Aniversario, item.Observacao, item.Endereco?.Estado?.Sigla, estadocivil, genero, tipotelefone, item.PessoaFisica, string.Empty, cliente_CadastroCompleto, item.Fidelidade);
            // Reloading hands the caller the stored state rather than the submitted object.
            item = Get(item.Codigo);

            return item;
		}

		/// <summary>
		/// Works like Save for the CPF/CNPJ checks, but has no birthday requirement, no
		/// completeness status and no birthday protection, and writes through SaveCustomerExterno.
		/// </summary>
		public static entities.Cliente SaveExterno(entities.Cliente item)
		{
			var config = biz.Config.Get();

			if (config.CadastroCPFObrigatorio)
			{
			    if (String.IsNullOrWhiteSpace(item.CPF)) throw new BusinessException($@"O CPF  não é válido. Por favor entre com um número de CPF válido.");
                if (item.PessoaFisica == true && !CheckCPF(item.CPF)) throw new BusinessException($@"O CPF '{item.CPF}' não é válido. Por favor entre com um número de CPF válido.");
				if (item.PessoaFisica == false && !CheckCNPJ(item.CPF)) throw new BusinessException($@"O CNPJ '{item.CPF}' não é válido. Por favor entre com um número de CNPJ válido.");

				var cliente = GetByCPF(item.CPF);
				if (cliente != null && item.Codigo != cliente.Codigo) throw new BusinessException($@"Já existe um cliente cadastrado com o número de CPF '{item.CPF}'. Por favor verifique.");
			}

			var dal = Interface.CreateCliente();

			var estadocivil = item.EstadoCivil == null ? null : ((int)item.EstadoCivil).ToString();

			var genero = dal.GeneroConverter.Where(a => a.Value == item.Genero).Select(a => a.Key).SingleOrDefault();

			var tipotelefone = dal.TipoTelefoneConverter.Where(a => a.Value == item.Telefone?.Tipo).Select(a => a.Key).SingleOrDefault();

			// Always null here, so this path never sends a completeness status.
			int? clienteCadastroCompleto = null;

			// When PessoaFisica is unset, it is inferred from the document length: 11 characters
			// means an individual.
			item.Codigo = dal.SaveCustomerExterno(item.Codigo, item.NomeCompleto, item.Nome, null, item.CPF, item.RG,
				item.Endereco?.CEP, item.Endereco?.Linha1, item.Endereco?.Linha3, item.Endereco?.Linha2, item.Endereco?.Bairro,
				item.Endereco?.Cidade?.Nome, item.Telefone?.DDD, item.Telefone?.Numero, item.Fax?.DDD, item.Fax?.Numero, item.Celular?.DDD, item.Celular?.Numero,
				item.Email, item.Profissao, item.Tipo?.Nome, item.Aniversario, item.Observacao, item.Endereco?.Estado?.Sigla,
				estadocivil, genero, tipotelefone, (item.PessoaFisica ?? item.CPF.Length == 11), (string.Empty), clienteCadastroCompleto, item.Fidelidade);
			item = Get(item.Codigo);

			return item;
		}

		/// <summary>
		/// Writes with no birthday or CPF/CNPJ validation, no duplicate check and no birthday
		/// protection, and works out completeness whatever Fidelidade is.
		/// </summary>
		public static entities.Cliente Update(entities.Cliente item)
		{
			var config = biz.Config.Get();
			var dal = Interface.CreateCliente();

			var estadocivil = item.EstadoCivil == null ? null : ((int)item.EstadoCivil).ToString();

			var genero = dal.GeneroConverter.Where(a => a.Value == item.Genero).Select(a => a.Key).SingleOrDefault();

			var tipotelefone = dal.TipoTelefoneConverter.Where(a => a.Value == item.Telefone?.Tipo).Select(a => a.Key).SingleOrDefault();

			int? cliente_CadastroCompleto = null;
		    // Same failure handling as Save: any exception leaves the status null.
		    try
		    {
		        var parametro = ParametrosManager.GetObjParametrosCadastroCompleto(ParametrosManager.GetToken());

		        if (parametro.CadastroGeraCredito)
		        {
		            var results = parametro.CamposCadastroCompletoCliente.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
		            cliente_CadastroCompleto = CheckCadastroCompleto(item, results);
		        }
		    }
		    catch (Exception)
		    {
		        cliente_CadastroCompleto = null;
		    }

            item.Codigo = dal.SaveCustomer(item.Codigo, item.NomeCompleto, item.Nome, null, item.CPF, item.RG, item.Endereco?.CEP, item.Endereco?.Linha1,
				item.Endereco?.Linha3, item.Endereco?.Linha2, item.Endereco?.Bairro, item.Endereco?.Cidade?.Nome, item.Telefone?.DDD, item.Telefone?.Numero,
				item.Fax?.DDD, item.Fax?.Numero, item.Celular?.DDD, item.Celular?.Numero,
				item.Email, item.Profissao, item.Tipo?.Nome, item.Aniversario, item.Observacao,
				item.Endereco?.Estado?.Sigla, estadocivil, genero, tipotelefone, item.PessoaFisica, string.Empty, cliente_CadastroCompleto , item.Fidelidade);

			item = Get(item.Codigo);

			return item;
		}

		/// <summary>
		/// Removes outer spaces, dots and hyphens, rejects eleven repeated digits and any length
		/// other than 11, then recomputes both check digits from the first nine.
		/// </summary>
		public static bool CheckCPF(string cpf)
		{
			cpf = cpf.Trim();
			cpf = cpf.Replace(".", "").Replace("-", "");
			// Numbers such as 11111111111 satisfy the arithmetic, so repeated digits are rejected
			// explicitly.
			foreach (var c in "0123456789".ToCharArray())
				if (cpf == new String(c, 11)) return false;

			int[] mt = { 10, 9, 8, 7, 6, 5, 4, 3, 2 };

			int[] mt2 = { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };

			// Characters other than digits, dots and hyphens remain and make int.Parse throw a
			// FormatException instead of returning false.
			if (cpf.Length != 11)
				return false;

			string tempCpf = cpf.Substring(0, 9);

			int soma = 0;
			for (int i = 0; i < 9; i++)
				soma += int.Parse(tempCpf[i].ToString()) * mt[i];

			// For the digits 111444777 the weighted sum is 162; 162 % 11 = 8, so the first check
			// digit is 11 - 8 = 3.
			int resto = soma % 11;
			// Remainders 0 and 1 map to 0, because 11 minus them would give 11 or 10, which are
			// not single digits.
			if (resto < 2)
				resto = 0;
			else
				resto = 11 - resto;

			string digito = resto.ToString();

			tempCpf = tempCpf + digito;

			// The second pass weights the nine digits plus the new one by 11 down to 2; for
			// 1114447773 the sum is 204, remainder 6, digit 5, so 111.444.777-35 is valid.
			soma = 0;
			for (int i = 0; i < 10; i++)
				soma += int.Parse(tempCpf[i].ToString()) * mt2[i];

			resto = soma % 11;
			if (resto < 2)
				resto = 0;
			else
				resto = 11 - resto;

			digito = digito + resto.ToString();

			// Because the length is fixed at 11, EndsWith compares exactly the last two characters
			// with the computed pair.
			return cpf.EndsWith(digito);
		}

		/// <summary>
		/// Same mod-11 scheme for the 14-digit CNPJ: slashes are removed too, and the weights 5..2
		/// then 9..2 give the first digit, while 6..2 then 9..2 give the second.
		/// </summary>
		public static bool CheckCNPJ(string cnpj)
		{
			int[] mt1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
			int[] mt2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

			cnpj = cnpj.Trim();
			cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");
			if (cnpj.Length != 14)
				return false;

			string tempCnpj = cnpj.Substring(0, 12);
			int soma = 0;

			for (int i = 0; i < 12; i++)
				soma += int.Parse(tempCnpj[i].ToString()) * mt1[i];

			// A sum of 100 leaves 1, giving digit 0; a sum of 101 leaves 2, giving 11 - 2 = 9.
			int resto = soma % 11;
			if (resto < 2)
				resto = 0;
			else
				resto = 11 - resto;

			string digito = resto.ToString();
			tempCnpj = tempCnpj + digito;
			soma = 0;
			for (int i = 0; i < 13; i++)
				soma += int.Parse(tempCnpj[i].ToString()) * mt2[i];

			resto = soma % 11;
			if (resto < 2)
				resto = 0;
			else
				resto = 11 - resto;

			// The int is appended as text, so digits 9 and 0 give "90".
			digito = digito + resto;

			return cnpj.EndsWith(digito);
		}

		/// <summary>
		/// Returns the completeness status as a nullable int: for a new customer it is Completo
		/// only when every listed field has a non-null value. For an existing customer that is not
		/// yet complete, the stored status is returned as soon as a listed field is null in the
		/// submitted data.
		/// </summary>
		public static int? CheckCadastroCompleto(entities.Cliente item, List<string> campos)
		{
		    StatusCadastroCompleto status = StatusCadastroCompleto.Completo;
            entities.Cliente clienteBd = null;

            // An existing customer already Completo or CompletoManualmente keeps that status, so a
            // later edit never lowers it.
            if (!string.IsNullOrEmpty(item.Codigo))
            {
                clienteBd = Get(item.Codigo);
                if (clienteBd.CadastroCompleto == StatusCadastroCompleto.Completo ||
                    clienteBd.CadastroCompleto == StatusCadastroCompleto.CompletoManualmente)
                {
                    return (int?) clienteBd.CadastroCompleto;
                }
            }

            //percorre a lista
            foreach (string campo in campos)
            {
                // The placeholders are non-null, so a field name matching no case counts as filled
                // and never changes the result.
                object itemValue = new Object();
                object bdValue = new Object();

                switch (campo)
                {
                    case "Cliente":
                        itemValue = ReflectionTools.GetPropValue(item, "NomeCompleto");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "NomeCompleto") : null;
                        break;
                    case "Apelido":
                        itemValue = ReflectionTools.GetPropValue(item, "Nome");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Nome") : null;
                        break;
                    case "Email":
                        itemValue = ReflectionTools.GetPropValue(item, "Email");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Email") : null;
                        break;
                    case "Telefone":
                    case "Celular":
                        // Both names read the main phone number; Celular does not read the Celular
                        // property.
                        itemValue = ReflectionTools.GetPropValue(item, "Telefone.Numero", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Telefone.Numero", true) : null;
                        break;
                    case "RG":
                        itemValue = ReflectionTools.GetPropValue(item, "RG");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "RG") : null;
                        break;
                    case "CPF":
                        itemValue = ReflectionTools.GetPropValue(item, "CPF");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "CPF") : null;
                        break;
                    case "Profissão":
                        itemValue = ReflectionTools.GetPropValue(item, "Profissao");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Profissao") : null;
                        break;
                    case "Estado Civil":
                        itemValue = ReflectionTools.GetPropValue(item, "EstadoCivil");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "EstadoCivil") : null;
                        break;
                    case "Genero":
                        itemValue = ReflectionTools.GetPropValue(item, "Genero");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Genero") : null;
                        break;
                    case "Nascimento":
                        itemValue = ReflectionTools.GetPropValue(item, "Aniversario");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Aniversario") : null;
                        break;
                    case "Tipo":
                        itemValue = ReflectionTools.GetPropValue(item, "Tipo");
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Tipo") : null;
                        break;
                    case "CEP":
                        itemValue = ReflectionTools.GetPropValue(item, "Endereco.CEP", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Endereco.CEP", true) : null;
                        break;
                    case "Endereço":
                        itemValue = ReflectionTools.GetPropValue(item, "Endereco.Linha1", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Endereco.Linha1", true) : null;
                        break;
                    case "Número":
                        itemValue = ReflectionTools.GetPropValue(item, "Endereco.Linha2", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Endereco.Linha2", true) : null;
                        break;
                    case "Complemento":
                        itemValue = ReflectionTools.GetPropValue(item, "Endereco.Linha3", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Endereco.Linha3", true) : null;
                        break;
                    case "Bairro":
                        itemValue = ReflectionTools.GetPropValue(item, "Endereco.Bairro", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Endereco.Bairro", true) : null;
                        break;
                    case "Cidade":
                        itemValue = ReflectionTools.GetPropValue(item, "Endereco.Cidade.Nome", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Endereco.Cidade.Nome", true) : null;
                        break;
                    case "Estado":
                        itemValue = ReflectionTools.GetPropValue(item, "Endereco.Estado.Nome", true);
                        bdValue = clienteBd != null ? ReflectionTools.GetPropValue(clienteBd, "Endereco.Estado.Nome", true) : null;
                        break;
                }

                // For a new customer, a missing field marks the status Incompleto but the scan
                // continues; empty strings are non-null and count as filled.
                if (clienteBd == null)
                {
                    if (itemValue == null)
                        status = StatusCadastroCompleto.Incompleto;
                }
                else
                {
                    // The two checks together mean that any null submitted value returns the
                    // stored status at once, whatever the stored value is; reaching the end of the
                    // loop yields Completo.
                    if (bdValue == null && itemValue == null)
                        return (int?) clienteBd.CadastroCompleto;
                    if (bdValue != null && itemValue == null)
                        return (int?) clienteBd.CadastroCompleto;
                }
            }
		    return (int?)status;
		}

	    /// <summary>
	    /// When birthday changes are not allowed, an existing customer's stored birthday overwrites
	    /// the submitted one; if none is stored, the submitted value is kept. New customers are not
	    /// affected.
	    /// </summary>
	    private static void ValidaParametroAniversario(entities.Cliente item, entities.Config config)
	    {
            if (!string.IsNullOrWhiteSpace(item.Codigo) && !config.TrocaAniversarioCliente)
            {
                entities.Cliente cliente = new entities.Cliente();
                cliente = Get(item.Codigo);
                if (cliente.Aniversario.HasValue)
                    item.Aniversario = cliente.Aniversario;
            }
        }

        /// <summary>
        /// Returns an empty new Cliente unless a default customer is enabled and has a code, in
        /// which case that customer is loaded.
        /// </summary>
        public static entities.Cliente GetClientePadraoVenda()
        {
            entities.Config config = Config.Get();

            entities.Cliente cliente = new entities.Cliente();

            if (config.ClientePadrao && !String.IsNullOrWhiteSpace(config.ClientePadraoCodigo))
            {
                cliente = Get(config.ClientePadraoCodigo.ToString());
            }            

            return cliente;
        }
    }
}
