namespace jalriren.nativedata
{
    public class Contato 
    {       
        public Contato()
        {
        }
    }
}
