/*
 * Holds a SugestaoTransferencia record as plain fields with pass-through properties: code, name,
 * issue date, optional deadline, Responsavel, notes and its ItemSugestaoTransferencia lines, with
 * no check on any setter.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class SugestaoTransferencia
    {
        #region Atributos
        string codigo;
        string nome;
        DateTime emissao;
        /// <summary>
        /// Nullable, so an absent deadline reads as null, whereas Emissao cannot be null and reads
        /// as DateTime.MinValue when never set.
        /// </summary>
        DateTime? dataLimite;
        string responsavel;
        string notas;
        List<ItemSugestaoTransferencia> itens;
        #endregion

        #region Propriedades
        public string Codigo
        {
            get { return codigo; }
            set { codigo = value; }
        }
        public string Nome
        {
            get { return nome; }
            set { nome = value; }
        }
        public DateTime Emissao
        {
            get { return emissao; }
            set { emissao = value; }
        }
        public DateTime? DataLimite
        {
            get { return dataLimite; }
            set { dataLimite = value; }
        }
        public string Responsavel
        {
            get { return responsavel; }
            set { responsavel = value; }
        }
        public string Notas
        {
            get { return notas; }
            set { notas = value; }
        }
        /// <summary>
        /// Stays null until a caller assigns a list; being virtual, a subclass can override it.
        /// </summary>
        public virtual List<ItemSugestaoTransferencia> Itens
        {
            get { return itens; }
            set { itens = value; }
        }
        #endregion

    }
}
