/*
 * Reads and writes a contact's addresses in the [Address] table, finding the contact through its
 * Code in [Object]. GetAll runs QueryEnderecos and maps each row to a ContatoEndereco. Save runs
 * the same query inside a subselect to find the row at the position given by IDEndereco, then
 * updates that row or inserts a new one. IDEndereco is a row number computed from CreatedOn and
 * then ID, not a stored key. An address's number therefore depends on the contact's other
 * addresses and on the order they were created in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    /// <summary>
    /// Endereços do contato (cliente) na base nativa: linhas de [Address] ligadas ao contato por ContactID,
    /// numeradas pela ordem de criação; o endereço de cobrança (TypeCode 1) é o principal.
    /// </summary>
    public class Contato : IContato
    {       
        /// <summary>
        /// Built from the current HttpContext in the constructor; every query and write in this
        /// class goes through it.
        /// </summary>
        private Manager _manager;

        public Contato()
        {
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        private const string QueryEnderecos = @"select
                    [IDEndereco] = row_number() over (order by a.CreatedOn, a.ID),
                    a.ID, a.Name, a.Line1, a.Line2, a.Line3, a.Region, a.City, a.State, a.PostalCode, a.Country, a.TypeCode,
                    [CodigoContato] = c1.Code
                from [Address] a (nolock)
                    join [Object] c1 (nolock) on c1.ID = a.ContactID
                where c1.Code = @codigoContato";

        /// <summary>
        /// An unknown contact code gives an empty list. Principal is true only when TypeCode
        /// converts to 1, so type 2 and any other code read as not principal.
        /// </summary>
        public List<ContatoEndereco> GetAll(entities.Cliente cliente)
        {
            return _manager.SqlQuery(QueryEnderecos, new PairColumnValue("@codigoContato", cliente.Codigo))
                .DataTable.Select().ToList().Select(item => new ContatoEndereco
                {
                    IDEndereco = item["IDEndereco"].ToInt32(0),
                    CodigoContato = item["CodigoContato"].ToString(),
                    Descricao = item["Name"].ToString(),
                    Logradouro = item["Line1"].ToString(),
                    Numero = item["Line2"].ToString(),
                    Complemento = item["Line3"].ToString(),
                    Bairro = item["Region"].ToString(),
                    Cidade = item["City"].ToString(),
                    UF = item["State"].ToString(),
                    CEP = item["PostalCode"].ToString(),
                    Pais = item["Country"].ToString(),
                    Principal = item["TypeCode"].ToInt32(0) == 1
                }).ToList();
        }

        public void Save(ContatoEndereco contatoEndereco)
        {
            // The row_number is computed inside the subselect, so the outer filter can compare
            // against the computed position. Both parameters are needed: @codigoContato for the
            // inner query and @idEndereco for the outer filter. A position that matches no row,
            // such as 0, leads to an insert.
            var existente = _manager.SqlQuery("select ID from (" + QueryEnderecos + ") as sub where IDEndereco = @idEndereco",
                new PairColumnValue("@codigoContato", contatoEndereco.CodigoContato),
                new PairColumnValue("@idEndereco", contatoEndereco.IDEndereco));

            // An update keeps the existing row's ID; an insert gets a new GUID string as its key.
            var id = existente.HasRows ? existente.GetColumn("ID") : Guid.NewGuid().ToString();

            var dq = new DataQuery("Address");
            dq.AddColumnItem(new PairColumnValue("ID", id, true));
            // Null text fields are stored as empty strings.
            dq.AddColumnItem(new PairColumnValue("Name", contatoEndereco.Descricao ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("Line1", contatoEndereco.Logradouro ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("Line2", contatoEndereco.Numero ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("Line3", contatoEndereco.Complemento ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("Region", contatoEndereco.Bairro ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("City", contatoEndereco.Cidade ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("State", contatoEndereco.UF ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("PostalCode", contatoEndereco.CEP ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("Country", contatoEndereco.Pais ?? string.Empty));
            dq.AddColumnItem(new PairColumnValue("ModifiedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
            dq.AddColumnItem(new PairColumnValue("ModifiedOn", DateTime.Now));
            dq.AddWhereItem(new PairColumnValue("ID", id));

            // Principal and ContactID are written only on insert, so an update keeps the stored
            // TypeCode and contact link.
            if (existente.HasRows)
            {
                _manager.SqlExecute(dq.UpdateString());
                return;
            }

            // The contact's ID is looked up by Code, limited to [Object] rows whose ID also
            // appears in [contact].
            dq.AddColumnItem(new PairColumnValue("ContactID", _manager.SqlQueryUniq("select ID from [Object] where Code = @codigo and ID in (select ID from [contact])",
                new PairColumnValue("@codigo", contatoEndereco.CodigoContato))));
            // Principal becomes TypeCode 1 and anything else becomes 2, which matches how GetAll
            // reads it back.
            dq.AddColumnItem(new PairColumnValue("TypeCode", contatoEndereco.Principal ? 1 : 2));
            dq.AddColumnItem(new PairColumnValue("CreatedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
            dq.AddColumnItem(new PairColumnValue("CreatedOn", DateTime.Now));
            _manager.SqlExecute(dq.InsertString());
        }
    }
}
