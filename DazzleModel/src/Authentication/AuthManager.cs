using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// Hands out the stand-in connection of stubs/AuthManager, since no sign-in service is here.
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
