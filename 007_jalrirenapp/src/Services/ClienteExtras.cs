/*
 * What the client screens show beside the client: the product brands (with the client's brand
 * preferences), the clients held in memory for that lookup, the images of the birthday carousel
 * (files of a folder under Content) and the kinds of phone the form offers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace jalriren.services.core
{
    public class MarcaService
    {
        private readonly Conta conta;

        public MarcaService(Conta conta)
        {
            this.conta = conta;
        }

        /// <summary>The brands (Grife) of the store's products, by name, numbered from 1.</summary>
        public List<jalriren.entities.Marca> GetListMarca()
        {
            var produtos = jalriren.biz.Produto.GetAll(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, 0, int.MaxValue);
            return produtos.Where(p => !string.IsNullOrWhiteSpace(p.Grife)).Select(p => p.Grife.Trim())
                .Distinct().OrderBy(n => n)
                .Select((nome, i) => new jalriren.entities.Marca { Nome = nome, Ordem = i + 1 })
                .ToList();
        }
    }

    /// <summary>Images of a carousel: the image files of a folder, as addresses under its virtual path.</summary>
    public class CarouselImageLoaderService
    {
        private static readonly string[] Extensoes = { ".jpg", ".jpeg", ".png", ".gif" };

        /// <summary>
        /// The images of the folder whose name starts with the prefix (the carousel's own) or names
        /// the client (by name or CPF/CNPJ), in name order. None when the folder does not exist.
        /// </summary>
        public List<string> Get(string nome, string cpfcnpj, string pastaFisica, string pastaVirtual, string prefixo)
        {
            if (string.IsNullOrEmpty(pastaFisica) || !Directory.Exists(pastaFisica))
                return new List<string>();

            string cpf = (cpfcnpj ?? "").Replace(".", "").Replace("-", "").Replace("/", "");
            return Directory.GetFiles(pastaFisica)
                .Where(f => Extensoes.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(Path.GetFileName)
                .Where(f => f.StartsWith(prefixo ?? "", StringComparison.OrdinalIgnoreCase)
                    || (!string.IsNullOrEmpty(cpf) && f.StartsWith(cpf))
                    || (!string.IsNullOrWhiteSpace(nome) && f.StartsWith(nome.Trim(), StringComparison.OrdinalIgnoreCase)))
                .OrderBy(f => f)
                .Select(f => pastaVirtual + f)
                .ToList();
        }
    }

    /// <summary>The kinds of phone a client's numbers are registered under (value and text).</summary>
    public static class ServiceHelper
    {
        public static List<object> GetServices()
        {
            return Enum.GetValues(typeof(jalriren.entities.TipoTelefone)).Cast<jalriren.entities.TipoTelefone>().Distinct()
                .Select(t => (object)new { Value = (int)t, Text = t.ToString() }).ToList();
        }
    }
}

namespace jalriren.app.InMemory
{
    /// <summary>Records the screens look up in memory, read from the store when asked.</summary>
    public static class InMemoryCollection
    {
        public static IEnumerable<jalriren.entities.Cliente> Clientes
        {
            get { return jalriren.biz.Cliente.GetByCliente(""); }
        }
    }
}
