/*
 * Label print queue contract: labels are listed per terminal, printed from lists in two entity
 * forms, and updated one at a time.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{		
	public interface IFilaImpressaoEtiquetaProduto
	{
        void Imprimir(List<FilaImpressaoEtiquetaProduto> lista);
        void ImprimirPadrao(List<EtiquetaProduto> lista);
        List<EtiquetaProduto> GetAllEtiquetas(string terminal);
        void UpdateEtiqueta(EtiquetaProduto item);
	}
}
