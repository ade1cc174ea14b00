/*
 * The running system and its current account (the store signed in): its config (biz.Config)
 * and the setup values the screens read from it.
 */
using System;

namespace jalriren.services.core
{
    public sealed class SistemaCore
    {
        public static SistemaCore Instance { get; } = new SistemaCore();

        private SistemaCore()
        {
        }

        /// <summary>The account of the current session, with its config as loaded now.</summary>
        public Conta ContaAtual
        {
            get { return new Conta(jalriren.biz.Config.Get()); }
        }
    }

    public class Conta
    {
        public Conta(jalriren.entities.Config config)
        {
            this.Config = config;
            this.Setup = new ContaSetup(config);
        }

        public jalriren.entities.Config Config { get; }
        public ContaSetup Setup { get; }
    }

    public class ContaSetup
    {
        private readonly jalriren.entities.Config config;

        public ContaSetup(jalriren.entities.Config config)
        {
            this.config = config;
        }

        /// <summary>The product/gift voucher integration is on (Config.ValeProduto.Ativo).</summary>
        public bool HabilitaIntegracaoValeProduto
        {
            get { return config?.ValeProduto?.Ativo == true; }
        }

        /// <summary>
        /// Start of the voucher integration: the store parameter DataInicioValeProduto (null when
        /// it is not set).
        /// </summary>
        public DateTime? DataInicioValeProduto
        {
            get
            {
                var valor = jalriren.biz.Config.GetParametro("DataInicioValeProduto")?.ValorAtual;
                return string.IsNullOrWhiteSpace(valor) ? (DateTime?)null : valor.ToDateTime();
            }
        }

        /// <summary>Code of the default (walk-in) client of a sale, when the store uses one (Config.ClientePadrao).</summary>
        public string ClienteFinal
        {
            get { return config != null && config.ClientePadrao ? config.ClientePadraoCodigo : null; }
        }

        /// <summary>Area code offered for a new phone: the store's own phone DDD.</summary>
        public string DefaultTelefoneDDD
        {
            get { return config?.Filial?.Telefone?.DDD; }
        }
    }

    /// <summary>A date range; either end may be open.</summary>
    public class DateTimePeriod
    {
        public DateTime? De { get; set; }
        public DateTime? Ate { get; set; }
    }
}
