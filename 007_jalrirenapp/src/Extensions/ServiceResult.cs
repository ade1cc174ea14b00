/*
 * Result of a save through the app's services: IsSuccess, and the error message when it failed.
 */
namespace jalriren.app.Extensions
{
    public class ServiceResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        public static ServiceResult Ok()
        {
            return new ServiceResult { IsSuccess = true };
        }

        public static ServiceResult Falha(System.Exception ex)
        {
            return new ServiceResult { IsSuccess = false, Message = ex.Message };
        }
    }
}
