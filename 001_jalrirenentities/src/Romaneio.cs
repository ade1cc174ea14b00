/*
 * Models a Romaneio: header data (code, movement date, origin code, status, movement type,
 * destination Filial) plus its line items. Quantidade and Total are plain stored values, and the
 * class never sums them from Itens. Whoever fills the items must keep the header totals in step.
 * All public members are simple get/set pairs over the fields.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class Romaneio
    {
        /// <summary>
        /// Nullable, so a Romaneio can exist without an identifier. It stays null until assigned.
        /// </summary>
        private Guid? _id;
        private string _codigo;
        /// <summary>
        /// Because the type is not nullable, an unset date reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        private DateTime _dataMovimentacao;
        private Int32 _quantidade;
        private decimal _total;
        private string _codigoOrigem;
        private RomaneioStatus _status;
        private Filial _destinatario;
        private TipoMovimentacao _tipoMovimentacao;
        /// <summary>
        /// Null until assigned. Each RomaneioItem also holds its own Romaneio back-reference, and
        /// nothing here keeps the two sides consistent.
        /// </summary>
        private List<RomaneioItem> _itens;

        public Romaneio()
        {
        }

        public Guid? ID
        {
            get { return this._id; }
            set { this._id = value; }
        }
        public String Codigo
        {
            get { return this._codigo; }
            set { this._codigo = value; }
        }
        public DateTime DataMovimentacao
        {
            get { return this._dataMovimentacao; }
            set { this._dataMovimentacao = value; }
        }
        public Int32 Quantidade
        {
            get { return this._quantidade; }
            set { this._quantidade = value; }
        }
        public decimal Total
        {
            get { return this._total; }
            set { this._total = value; }
        }
        public String CodigoOrigem
        {
            get { return this._codigoOrigem; }
            set { this._codigoOrigem = value; }
        }
        public RomaneioStatus Status
        {
            get { return this._status; }
            set { this._status = value; }
        }
        public Filial Destinatario
        {
            get { return this._destinatario; }
            set { this._destinatario = value; }
        }
        public TipoMovimentacao TipoMovimentacao
        {
            get { return this._tipoMovimentacao; }
            set { this._tipoMovimentacao = value; }
        }
        public List<RomaneioItem> Itens
        {
            get { return this._itens; }
            set { this._itens = value; }
        }

        private string GenerateCodigo()
        {
            return null;
        }
    }
}
