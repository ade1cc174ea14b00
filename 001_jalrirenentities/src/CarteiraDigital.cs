/*
 * Plain data holder of three string properties, Wallet, IDORDER and IDSHIPAY, with no logic.
 */
namespace jalriren.entities
{
    public class CarteiraDigital
    {
        public string Wallet { get; set; }
        public string IDORDER { get; set; }
        public string IDSHIPAY { get; set; }
    }
}
