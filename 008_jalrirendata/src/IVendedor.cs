/*
 * Declares what a data layer must provide for sellers (Vendedor): lookup, filtered counts and
 * lists with optional paging, authentication by code and access key, credential and record saving,
 * and e-mail validation.
 */
#region References

using jalriren.entities;
using System.Collections.Generic;

#endregion

namespace jalriren.data
{
    public interface IVendedor
    {
        string Query { get; }
        void UpdateConfiguraSistema(string codigo);

        bool AuthenticateVendedor(string codigoVendedor, string chaveAcesso);

        int Count(string chaves, string codigo);

        Vendedor Get(string codigo);

        Vendedor Get();

        List<Vendedor> GetAll(string chaves, string codigo, string vendedor);

        List<Vendedor> GetAll(string chaves, string codigo, string sortExpression, int skip, int take);

        /// <summary>
        /// Takes the same filters as Count but returns a string rather than rows.
        /// </summary>
        string GetQueryAll(string chaves, string codigo);

        bool SaveCredentialsVendedor(Vendedor vendedor);

        bool SaveCredentialsVendedor(string senha, string hash);

        void SaveVendedor(Vendedor vendedor);

        bool ValidateEmail(string email);

        List<Vendedor> GetDemaisFiliais();

        void SaveVendedorVolante(Vendedor vendedor);
    }
}
