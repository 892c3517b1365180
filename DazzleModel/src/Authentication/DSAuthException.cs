/*
 * Wraps an authentication result in an exception, so callers can catch the failure and still read
 * which result caused it, with or without an underlying exception.
 */
namespace Dazzle.Model.Authentication
{
    #region Using Statements

    using System;

    using Obrotro.DeliveryServices.Clients.AuthManager;

    #endregion

    public class DSAuthException : Exception
    {
        public AuthenticationResult AuthenticationResult { get; private set; }

        public DSAuthException(AuthenticationResult authenticationResult)
            : base("Authentication result is " + authenticationResult)
        {
            AuthenticationResult = authenticationResult;
        }

        /// <summary>
        /// innerException must not be null, since its Message is read to build this exception's
        /// message.
        /// </summary>
        public DSAuthException(AuthenticationResult authenticationResult, Exception innerException)
            : base("Exception during authentication: " + innerException.Message, innerException)
        {
            AuthenticationResult = authenticationResult;
        }
    }
}
