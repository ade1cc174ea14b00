using jalriren.data;
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
    public static class Filial
    {
        /// <summary>
        /// Retorna uma filial de acordo com o código, com seus gerentes
        /// </summary>
        public static entities.Filial Get(string codigoFilial)
        {
            IFilial _Filial = Interface.CreateFilial();
            entities.Filial newFilial = _Filial.Get(codigoFilial);
            if (newFilial != null)
                newFilial.Gerentes = GetGerentes(newFilial.Codigo);

            return newFilial;
        }

        /// <summary>
        /// Retorna a filial corrente
        /// </summary>
        public static entities.Filial GetFilialCorrente()
        {
            IFilial _Filial = Interface.CreateFilial();
            return _Filial.GetFilialCorrente();
        }
        /// <summary>
        /// Retorna a primeira filial cadastrada
        /// </summary>
        public static entities.Filial Get()
        {
            IFilial _Filial = Interface.CreateFilial();
            entities.Filial newFilial = _Filial.Get();
            return newFilial == null ? new entities.Filial() : newFilial;
        }
        /// <summary>
        /// Retorna as filiais
        /// </summary>
        static public List<entities.Filial> GetAll()
        {
            IFilial _Filial = Interface.CreateFilial();
            List<entities.Filial> list = _Filial.GetAll();
            return list;
        }
        /// <summary>
        /// Retorna as filiais de transferência
        /// </summary>
        static public List<entities.Filial> GetAllTransferencia()
        {
            IFilial _Filial = Interface.CreateFilial();
            List<entities.Filial> list = _Filial.GetAllTransferencia();
            return list;
        }

        static public List<entities.Filial> GetTopFilial(string chave)
        {
            IFilial _Filial = Interface.CreateFilial();
            List<entities.Filial> list = _Filial.GetTopFilial(chave);
            return list;
        }

        /// <summary>
        /// Retorna os Gerentes/Vendedores de uma determinada Filial
        /// </summary>
        static public List<entities.Vendedor> GetGerentes(string codigoFilial)
        {
            IFilial _Filial = Interface.CreateFilial();
            List<entities.Vendedor> list = _Filial.GetGerentes(codigoFilial);
            return list;
        }
    }
}
