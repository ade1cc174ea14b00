using System.Linq;

namespace jalriren.biz
{
    /// <summary>
    /// Motivos de cancelamento, da tabela auxiliar (IEntidadeAuxiliar).
    /// </summary>
    public static class MotivoCancelamento
    {
        public static entities.MotivoCancelamento Get(string codigo)
        {
            var data = Interface.CreateEntidadeAuxiliar();
            return data.GetAllMotivoCancelamento()?
                .FirstOrDefault(a => (a.Codigo ?? "").Trim() == (codigo ?? "").Trim());
        }
    }
}
