/*
 * Records password-reminder requests and changes their status. PrepareNew inserts a pending row
 * with status 0 into [RememberPasswordControl], keyed by the entity's Hash and linked to the
 * matching active seller. ChangeStatus sets that row's status to 1, and revokeResetPassword sets
 * it to 2. Get reads a pending record by ID from [CControleLembrancaSenha], and ConvertData maps
 * it to the entity.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace jalriren.nativedata
{
    public class ControleLembrarSenha : IControleLembrarSenha
    {
        private global::jalriren.nativedata.Manager _manager;
        public ControleLembrarSenha()
        {
            _manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Lets a caller pass in an existing manager instead of building one from
        /// HttpContext.Current.
        /// </summary>
        public ControleLembrarSenha(global::jalriren.nativedata.Manager clpManager)
        {
            _manager = clpManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: d'agua
        /// becomes d''agua. A null value stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Codigo and Hash both come from the ID column, so they are equal on every returned
        /// entity. TrimEnd removes trailing spaces from the contact text fields.
        /// </summary>
        List<global::jalriren.entities.ControleLembrarSenha> ConvertData(jalriren.data.Data.TableControl source)
        {
            return source.DataTable.Select().ToList().Select(item => new global::jalriren.entities.ControleLembrarSenha
            {
                Codigo = item["ID"].ToGuid(),
                Hash = item["ID"].ToGuid(),
                Efetivado = item["Status"].ToString(),
                Email = item["Vendedor.Contato.Email"].ToString()?.TrimEnd(),
                Vendedor = item["Vendedor.Contato.Codigo"].ToString()?.TrimEnd(),
                Nome = item["Vendedor.Contato.Nome"].ToString()?.TrimEnd(),
                DataEnvio = item["EnviadoEm"].ToDateTime(),
            }).ToList();
        }

        /// <summary>
        /// Sets Status 1 on the row whose ID equals hash; the update changes nothing when no ID
        /// matches.
        /// </summary>
        public void ChangeStatus(string hash, string senha)
        {
            var query = "update [RememberPasswordControl] set \r\n" +
                    "                    [Status] = 1 \r\n" +
                    "                    where [ID] = '" + EscapeSql(hash) + "'";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Matches on ID in the same way as ChangeStatus but writes Status 2.
        /// </summary>
        public void revokeResetPassword(string hash)
        {
            var query = "update [RememberPasswordControl] set \r\n" +
                    "                    [Status] = 2 \r\n" +
                    "                    where id = '" + EscapeSql(hash) + "'\r\n" +
                    "                    ";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Only rows with Status 0 are read, so a request already set to 1 or 2 makes
        /// FirstOrDefault return null.
        /// </summary>
        public global::jalriren.entities.ControleLembrarSenha Get(global::jalriren.entities.ControleLembrarSenha controleLembrarSenha)
        {
            var query = string.Format(@"select *
                    from [CControleLembrancaSenha] a (nolock)
                    where a.[ID] = '{0}' 
                        and a.[Status] = 0 /* Pendente: 0, Efetivado: 1 */
                ", controleLembrarSenha.Hash);

            return this.ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }


        /// <summary>
        /// The seller id comes from a scalar subselect on [CContato]. The contact must be flagged
        /// as a seller, be active, have an active seller record and match by Email. With no match,
        /// sellerid is null; userid is always null. If several contacts match, SQL Server rejects
        /// the subselect and the insert fails. Status starts at 0 and senton takes the server's
        /// getdate().
        /// </summary>
        public void PrepareNew(global::jalriren.entities.ControleLembrarSenha controleLembrarSenha)
        {
            var query = string.Format(@"insert into [RememberPasswordControl] 
                    (id, userid, sellerid, status, senton) 
                    select 
                        '{0}', 
                        null, 
                        (select id from [CContato] where [IndicaVendedor] = 1 and [Ativo] = 1 and [Vendedor.Ativo] = 1 and [Email] = '{1}'), 
                        0, getdate()
                    ", controleLembrarSenha.Hash, EscapeSql(controleLembrarSenha.Email));

            _manager.SqlExecute(query);
        }
    }
}
