/*
 * Tracks password-reset requests in CONTROLE_LEMBRAR_SENHA, each keyed by a hash and tied to a
 * seller in LOJA_VENDEDORES. PrepareNew inserts a request with status P. Get reads back a P
 * request together with the seller's name and email. ChangeStatus and revokeResetPassword mark
 * requests E or C, after which Get no longer returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class ControleLembrarSenha : IControleLembrarSenha
    {
        private Manager _manager;

        public ControleLembrarSenha()
        {
            _manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Uses the caller's Manager instead of creating one from HttpContext.Current.
        /// </summary>
        public ControleLembrarSenha(Manager clpManager)
        {
            _manager = clpManager;
        }

        /// <summary>
        /// Trims trailing blanks from every column before converting Codigo and Hash to Guid and
        /// Data_Envio to DateTime. Nome comes from the Nome_Vendedor column.
        /// </summary>
        private List<entities.ControleLembrarSenha> ConvertData(TableControl source)
        {
            var list = source.DataTable.Select().ToList().Select(item => new entities.ControleLembrarSenha
            {
                Codigo = item["Codigo"].ToString().TrimEnd().ToGuid(),
                Hash = item["Hash"].ToString().TrimEnd().ToGuid(),
                Efetivado = item["Efetivado"].ToString().TrimEnd(),
                Email = item["Email"].ToString().TrimEnd(),
                Vendedor = item["Vendedor"].ToString().TrimEnd(),
                DataEnvio = item["Data_Envio"].ToString().TrimEnd().ToDateTime(),
                Nome = item["Nome_Vendedor"].ToString().TrimEnd()

            }).ToList();
            return list;
        }

        /// <summary>
        /// Sets EFETIVADO to E on every row with this hash. An unknown hash simply updates nothing.
        /// </summary>
        public void ChangeStatus(string hash, string senha)
        {
            string query = string.Format(@"UPDATE CONTROLE_LEMBRAR_SENHA SET EFETIVADO = 'E' WHERE HASH = '{0}'", Escape(hash));

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Sets EFETIVADO to C for the hash, which takes the request out of Get's P filter.
        /// </summary>
        public void revokeResetPassword(string hash)
        {
            string query = string.Format(@"UPDATE CONTROLE_LEMBRAR_SENHA SET EFETIVADO = 'C' WHERE HASH = '{0}'", Escape(hash));

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Returns the first matching P request, or null when none matches. The inner join also
        /// yields null when the request's seller has no LOJA_VENDEDORES row.
        /// </summary>
        public entities.ControleLembrarSenha Get(entities.ControleLembrarSenha controleLembrarSenha)
        {
            string query = string.Format(@"select b.NOME_VENDEDOR, b.EMAIL,a.CODIGO, a.HASH, a.VENDEDOR, a.EFETIVADO, a.DATA_ENVIO FROM CONTROLE_LEMBRAR_SENHA a
	                                        INNER JOIN LOJA_VENDEDORES b ON
		                                        a.VENDEDOR = b.VENDEDOR
	                                        WHERE a.HASH = '{0}' AND a.EFETIVADO = 'P'", controleLembrarSenha.Hash); 

            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }

        /// <summary>
        /// Stamps DATA_ENVIO with the server time. VENDEDOR is looked up by email, so an unknown
        /// email stores NULL, and an email shared by several sellers makes the scalar subquery
        /// fail.
        /// </summary>
        public void PrepareNew(entities.ControleLembrarSenha controleLembrarSenha)
        {
            string query = string.Format(@"INSERT INTO CONTROLE_LEMBRAR_SENHA (CODIGO, HASH, VENDEDOR, EFETIVADO, DATA_ENVIO) VALUES ('{0}', '{1}', (select VENDEDOR from LOJA_VENDEDORES where EMAIL = '{2}'), 'P', getDate())",
                controleLembrarSenha.Codigo, controleLembrarSenha.Hash, Escape(controleLembrarSenha.Email), controleLembrarSenha.Efetivado);

            _manager.SqlExecute(query);
        }

        private static string Escape(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

    }
}
