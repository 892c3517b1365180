using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// Opens connections to the sign-in service.
    /// </summary>
    public static class AuthManager
    {
        /// <summary>
        /// The caller disposes the connection.
        /// </summary>
        public static IAuthManagerConnection CreateConnection()
        {
            return new StandInConnection();
        }
    }
}
