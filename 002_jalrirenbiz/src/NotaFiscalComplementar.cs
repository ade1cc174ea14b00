/*
 * Business rules for complementary invoices, layered over a manager created per call. Get replaces
 * the origin with the full invoice, and Create accepts only an origin with an NFE key and status
 * "5". Item and tax saves compute derived values before persisting. GenerateNFe reloads the note,
 * refuses one that already has an emission date and generated XML, asks the manager to generate,
 * then reloads and returns the full generated invoice.
 */
using System;
using System.Collections.Generic;
using entities = jalriren.entities;

namespace jalriren.biz
{
    public class NotaFiscalComplementar
    {
        public static entities.NotaFiscalComplementar Get(string id)
        {
            var manager = Interface.CreateNotaFiscalComplementar();

            entities.NotaFiscalComplementar nota = manager.Get(id);
            if (nota != null)
            {
                // Swaps the stored origin reference for the invoice looked up by its number and
                // series code.
                nota.NotaFiscalOrigem = jalriren.biz.NotaFiscal.Get(nota.NotaFiscalOrigem.Numero, nota.NotaFiscalOrigem.Serie.Codigo);
            }

            return nota;
        }

        public static entities.NotaFiscalComplementar Create(entities.NotaFiscal nf)
        {
            var manager = Interface.CreateNotaFiscalComplementar();

            // A blank key or any status other than "5" rejects the origin before the manager is
            // called.
            if (string.IsNullOrWhiteSpace(nf.NFE.Chave) || nf.NFE.Status != "5")
            {
                throw new Exception("Esta nota não foi aprovada pelo SEFAZ.");
            }

            entities.NotaFiscalComplementar nota = manager.Create(nf);
            return nota;

        }

        public static List<entities.NotaFiscalComplementar> GetByOrigem(entities.NotaFiscal nf)
        {
            var manager = Interface.CreateNotaFiscalComplementar();
            List<entities.NotaFiscalComplementar> lista = manager.GetByOrigem(nf);

            return lista;
        }

        public static List<entities.ItemNotaFiscalComplementar> SaveItens(List<entities.ItemNotaFiscalComplementar> itens)
        {
            var manager = Interface.CreateNotaFiscalComplementar();
            // Items are updated in place before saving, so the caller's objects also carry the new
            // ValorItem.
            CalculateItens(itens);
            List<entities.ItemNotaFiscalComplementar> lista = manager.SaveItens(itens);
            return lista;
        }

        public static void Save(entities.NotaFiscalComplementar nota)
        {
            var manager = Interface.CreateNotaFiscalComplementar();
            manager.Save(nota);

        }
        public static List<entities.ItemNotaFiscalComplementar> CalculateItens(List<entities.ItemNotaFiscalComplementar> itens)
        {
            foreach (var itemNF in itens)
            {
                // The discount applies once to the line total, not per unit: 3 × 10.00 − 5.00 =
                // 25.00.
                itemNF.ValorItem = itemNF.Quantidade * itemNF.PrecoUnitario - itemNF.Desconto;
            }

            return itens;
        }

        public static entities.ImpostoItemNotaFiscalComplementar SaveImposto(entities.ImpostoItemNotaFiscalComplementar imposto, string idProduto)
        {
            var manager = Interface.CreateNotaFiscalComplementar();
            // Aliquota is treated as a percentage of BaseCalculo: 18 on a base of 200 gives 36.
            imposto.Valor = imposto.Aliquota.ToDecimal() * imposto.BaseCalculo / 100;

            entities.ImpostoItemNotaFiscalComplementar imp = manager.SaveImposto(imposto, idProduto);

            return imp;
        }

        public static entities.NotaFiscal GenerateNFe(entities.NotaFiscalComplementar nfcomplementar)
        {
            var manager = Interface.CreateNotaFiscalComplementar();

            // Reloads by Id so the duplicate check sees the stored state rather than the caller's
            // copy.
            nfcomplementar = Get(nfcomplementar.Id);

            // Rejection requires both a non-empty emission date text and XML on the generated
            // invoice.
            if (!string.IsNullOrEmpty(nfcomplementar.DataEmissao.ToString()) && nfcomplementar.NotaFiscalGerada.Xml != null)
            {
                throw new Exception("Já existe uma nota fiscal associada a essa nota complementar.");
            }

            entities.NotaFiscalComplementar nota = manager.GenerateNFe(nfcomplementar);

            // The generated invoice's number and series are read by reloading the note after
            // generation.
            nfcomplementar = Get(nfcomplementar.Id);

            entities.NotaFiscal nfeGerada = jalriren.biz.NotaFiscal.Get(nfcomplementar.NotaFiscalGerada.Numero, nfcomplementar.NotaFiscalGerada.Serie.Codigo);

            return nfeGerada;
        }

        public static bool GetStatuTributo()
        {
            var manager = Interface.CreateNotaFiscalComplementar();
            return manager.GetStatusTributo();
        }
    }
}
