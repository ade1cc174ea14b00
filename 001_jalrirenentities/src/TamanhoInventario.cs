/*
 * Describes the inventory entry for one size of an item. Field-backed properties tie a Tamanho and
 * barcode to SKU and inventory-item identifiers, along with creation and modification timestamps
 * and an optional quantity. Setters store values as given, and nothing here fills in the
 * timestamps.
 */
using System;

namespace jalriren.entities
{
    public class TamanhoInventario
    {

        private Guid _id; private Guid _skuId;  private Guid _itemInventaryId; 
        private DateTime _criandoEm;private DateTime _modificadoEm;private string _codigoBarra;
        private Tamanho _tamanho;private int? _quantidade;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public Guid SkuId
        {
            get { return _skuId; }
            set { _skuId = value; }
        }
        public Guid ItemInventaryId 
        {
            get { return _itemInventaryId; }
            set { _itemInventaryId = value; }
        }
        public DateTime CriandoEm
        {
            get { return _criandoEm; }
            set { _criandoEm = value; }
        }
        public DateTime ModificadoEm
        {
            get { return _modificadoEm; }
            set { _modificadoEm = value; }
        }
        public string CodigoBarra 
        {
            get { return _codigoBarra; }
            set { _codigoBarra = value; }
        }
        public Tamanho Tamanho 
        {
            get { return _tamanho; }
            set { _tamanho = value; }
        }
        /// <summary>
        /// This quantity is nullable, unlike TamanhoPedido.Quantidade, so null is a separate state
        /// from 0 and readers must check HasValue before using the count.
        /// </summary>
        public int? Quantidade 
        {
            get { return _quantidade; }
            set { _quantidade = value; }
        }

    }
}
