/*
 * Serves the lists of card administrators and card operators from the auxiliary-entity data layer,
 * which it gets through Interface.CreateEntidadeAuxiliar. Most methods pass straight through to
 * that layer. GetAllPay also calls Shipay for its wallets when Shipay and UsaCalvoZaPay are
 * enabled in the manager's config. It uses those wallets to set each administrator's
 * digital-wallet flag, active flag, logo URL and upper-cased name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jalriren.data;
using jalriren.entities;

namespace jalriren.biz
{
    public static class Administradora
    {
        public static List<entities.Administradora> GetAll()
        {
            var lista = Interface.CreateEntidadeAuxiliar().GetAllAdministradora();

            return lista;
        }

        public static async Task<List<entities.Administradora>> GetAllPay()
        {
            var administradoras = Interface.CreateEntidadeAuxiliar().GetAllAdministradora();
            IShipay data = Interface.CreateShipay();
            IManager _manager = Interface.CreateManager();

            // When Shipay is inactive, has a blank API endpoint, or UsaCalvoZaPay is off, the list
            // comes back exactly as stored, with no flags changed.
            if (!_manager.Config.Shipay.Ativo || string.IsNullOrWhiteSpace(_manager.Config.Shipay.EndPointAPI) || !_manager.Config.UsaCalvoZaPay)
                return administradoras;
            try
            {
                var listWallet = await Shipay.GetWallet();
                // Both flags are cleared on every administrator before marking, so only
                // administrators that have a wallet whose administradora equals their Codigo end
                // up true.
                administradoras.ForEach(obj => obj.IndicaCarteiraDigital = false);
                administradoras.ForEach(obj => obj.IndicaAtiva = false);
                administradoras.Where(obj => listWallet.Any(x => x.administradora == obj.Codigo)).ToList().ForEach(obj => obj.IndicaCarteiraDigital = true);
                administradoras.Where(obj => listWallet.Any(x => x.administradora == obj.Codigo && x.active)).ToList().ForEach(obj => obj.IndicaAtiva = true);
                // The logo is matched by wallet name against Nome, ignoring case, so a wallet
                // "pix" matches Nome "Pix". An active administrator with no matching name gets a
                // null UrlImg.
                administradoras.Where(obj => obj.IndicaAtiva && obj.IndicaAtiva).ToList().ForEach(obj => obj.UrlImg = listWallet.FirstOrDefault(w => w.wallet.ToUpper() == obj.Nome.ToUpper())?.logo);
                administradoras.ToList().ForEach(obj => obj.Nome = obj.Nome.ToUpper());
                return administradoras;
            }
            catch (Exception)
            {
                // Any failure is swallowed. If it happens after the flags were reset, the list
                // comes back partly updated.
                return administradoras;
            }
        }

        public static List<entities.Administradora> GetAllBy(string rede, int parcelas, string nomebandeira, string tipoPagamento)
        {
            return Interface.CreateEntidadeAuxiliar().GetAllAdministradora(rede, parcelas, nomebandeira, tipoPagamento);
        }

        public static List<entities.Administradora> GetAllDebito()
        {
            return Interface.CreateEntidadeAuxiliar().GetAllAdministradora(true);
        }

        public static List<entities.Administradora> GetAllCredito()
        {
            return Interface.CreateEntidadeAuxiliar().GetAllAdministradora(false);
        }

        public static List<OperadoraCartao> GetAllOperadoraCartao()
        {
            return Interface.CreateEntidadeAuxiliar().GetAllOperadoraCartao();
        }

        public static void SaveOperadoraCartao(List<OperadoraCartao> operadorao)
        {
            Interface.CreateEntidadeAuxiliar().SaveOperadoraCartao(operadorao);
        }
    }
}
