/*
 * Pairs one Tamanho with a quantity, forming the per-size entries held in RomaneioItem.Tamanhos.
 * Both members are plain stored values.
 */
using System;

namespace jalriren.entities
{
    public class RomaneioTamanho
    {
        private Tamanho _tamanho;
        private Int32 _quantidade;

        public Tamanho Tamanho
        {
            get { return this._tamanho; }
            set { this._tamanho = value; }
        }
        public Int32 Quantidade
        {
            get { return this._quantidade;  }
            set { this._quantidade = value; }
        }
    }
}
