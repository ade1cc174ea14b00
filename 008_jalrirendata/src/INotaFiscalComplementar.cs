/*
 * Complementary-note contract: Create builds one from a NotaFiscal, Save stores it, and SaveItens
 * and SaveImposto store its items and taxes. It is looked up by id or origin note, and GenerateNFe
 * takes one and returns one.
 */
using jalriren.entities;
using System.Collections.Generic;


namespace jalriren.data
{
  public interface INotaFiscalComplementar
  {


    bool GetStatusTributo();

    jalriren.entities.NotaFiscalComplementar Get(string id);

    void Save(jalriren.entities.NotaFiscalComplementar item);

    List<NotaFiscalComplementar> GetByOrigem(NotaFiscal nf);

    NotaFiscalComplementar Create(NotaFiscal nf);

    List<ItemNotaFiscalComplementar> SaveItens(List<ItemNotaFiscalComplementar> itens);
    ImpostoItemNotaFiscalComplementar SaveImposto(ImpostoItemNotaFiscalComplementar imposto, string idProduto);

    NotaFiscalComplementar GenerateNFe(NotaFiscalComplementar nfcomplementar);

  }
}
