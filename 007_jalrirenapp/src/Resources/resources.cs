/*
 * Strings of the app's resources (Resources/resources.resx in the original project) that the
 * controllers read.
 */
namespace jalriren.app.Resources
{
    public static class resources
    {
        public static string Erro
        {
            get { return "Ocorreu um erro ao processar a solicitação."; }
        }
    }
}
