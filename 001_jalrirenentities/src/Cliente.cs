/*
 * Holds one client's data as a plain mutable object. Each property reads and writes its own
 * private backing field, with no validation, defaults or derived values, so every rule on these
 * values falls to the code that fills and reads the object. The client points to other entities
 * through its address, phone, order, seller and branch properties. The class never loads or checks
 * those references itself.
 */
using System;

namespace jalriren.entities
{
    public class Cliente
    {
        /// <summary>
        /// A new Cliente holds Guid.Empty here until a caller assigns an ID; nothing in the class
        /// generates one.
        /// </summary>
        private Guid _ID;
        public Guid ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private string _Codigo;
        public string Codigo
        {
            get { return _Codigo; }
            set { _Codigo = value; }
        }

        private string _Nome;
        public string Nome
        {
            get { return _Nome; }
            set { _Nome = value; }
        }

        private string _CPF;
        public string CPF
        {
            get { return _CPF; }
            set { _CPF = value; }
        }

        private string _RG;
        public string RG
        {
            get { return _RG; }
            set { _RG = value; }
        }

        private string _NomeCompleto;
        public string NomeCompleto
        {
            get { return _NomeCompleto; }
            set { _NomeCompleto = value; }
        }

        /// <summary>
        /// Nullable, so null marks an unknown value that differs from false; code testing this or
        /// Fidelidade must handle all three states.
        /// </summary>
        private bool? _PessoaFisica;
        public bool? PessoaFisica
        {
            get { return _PessoaFisica; }
            set { _PessoaFisica = value; }
        }

        private bool? _Fidelidade;
        public bool? Fidelidade
        {
            get { return _Fidelidade; }
            set { _Fidelidade = value; }
        }

        private Endereco _Endereco;
        public Endereco Endereco
        {
            get { return _Endereco; }
            set { _Endereco = value; }
        }

        private string _Email;
        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }

        private Telefone _Telefone;
        public Telefone Telefone
        {
            get { return _Telefone; }
            set { _Telefone = value; }
        }

        /// <summary>
        /// Fax and Celular use the same Telefone type as the main phone, so one client can carry
        /// three independent phone values.
        /// </summary>
        private Telefone _Fax;
        public Telefone Fax
        {
            get { return _Fax; }
            set { _Fax = value; }
        }

        private Telefone _Celular;
        public Telefone Celular
        {
            get { return _Celular; }
            set { _Celular = value; }
        }

        /// <summary>
        /// Genero and EstadoCivil are nullable value types, so an unset client holds null rather
        /// than the type's default member.
        /// </summary>
        private Genero? _Genero;
        public Genero? Genero
        {
            get { return _Genero; }
            set { _Genero = value; }
        }

        private EstadoCivil? _EstadoCivil;
        public EstadoCivil? EstadoCivil
        {
            get { return _EstadoCivil; }
            set { _EstadoCivil = value; }
        }

        private string _Profissao;
        public string Profissao
        {
            get { return _Profissao; }
            set { _Profissao = value; }
        }

        private Pedido _UltimaCompra;
        /// <summary>
        /// Virtual, like Vendedor and Filial, so a derived type can override how these three
        /// references are read and written; every other property here is non-virtual.
        /// </summary>
        public virtual Pedido UltimaCompra
        {
            get { return _UltimaCompra; }
            set { _UltimaCompra = value; }
        }

        private TipoCliente _Tipo;
        public TipoCliente Tipo
        {
            get { return _Tipo; }
            set { _Tipo = value; }
        }

        /// <summary>
        /// Null when no birthday is stored, so no placeholder date is needed to mean absent.
        /// </summary>
        private DateTime? _Aniversario;
        public DateTime? Aniversario
        {
            get { return _Aniversario; }
            set { _Aniversario = value; }
        }

        private string _Observacao;
        public string Observacao
        {
            get { return _Observacao; }
            set { _Observacao = value; }
        }

        private Vendedor _Vendedor;
        public virtual Vendedor Vendedor
        {
            get { return _Vendedor; }
            set { _Vendedor = value; }
        }

        private Filial _Filial;
        public virtual Filial Filial
        {
            get { return _Filial; }
            set { _Filial = value; }
        }

        /// <summary>
        /// A nullable int rather than a bool, so it can hold null or any integer; the class places
        /// no limit on its values.
        /// </summary>
        private int? _Ativo;
        public int? Ativo
        {
            get { return _Ativo; }
            set { _Ativo = value; }
        }

        /// <summary>
        /// Nullable as well, so an object that was never set reads null here instead of the enum's
        /// first value.
        /// </summary>
        private StatusCadastroCompleto? _CadastroCompleto;
        public StatusCadastroCompleto? CadastroCompleto
        {
            get { return _CadastroCompleto; }
            set { _CadastroCompleto = value; }
        }

        private string _CodigoContato;
        public string CodigoContato
        {
            get { return _CodigoContato; }
            set { _CodigoContato = value; }
        }

        /// <summary>Brand preferences of the client: one '1'/'0' per brand, in the brands' order.</summary>
        public string HashPromocao { get; set; }
    }
}
