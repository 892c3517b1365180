using System;

namespace Dazzle.Model
{
    /// <summary>
    /// CommsError extends Exception to add an explicit reference to
    /// an IProvider.
    /// </summary>
    public class CommsError : Exception
    {
        /// <summary>
        /// Kept as object rather than IProvider so any site can be recorded; Site exposes it only
        /// when it is an IProvider.
        /// </summary>
        readonly object site;


        /// <summary>
        /// set to true if we should really believe MessageSecurityException.MessageAsString
        /// returns Access Denied, false if we should present it to the user as a message we
        /// cannot contact the store 
        /// </summary>
        public bool ShowAsCouldNotContactStore { get; private set; }

        /// <summary>
        /// Only constructor that sets ShowAsCouldNotContactStore; every other overload leaves it
        /// false.
        /// </summary>
        public CommsError(object site, string msg, CredentialsFailure credsProblem, Exception innerException, bool showAsCouldNotContactStore) : base(msg, innerException)
        {
            this.site = site;

            this.CredentialsProblem = credsProblem;
            this.ShowAsCouldNotContactStore = showAsCouldNotContactStore;
        }

        /// <summary>
        /// genProblem is stored as IsSessionLimitExceeded; no inner exception is kept.
        /// </summary>
        public CommsError(object site, string msg, bool genProblem, CredentialsFailure credentialsFailure)
            : this(site, msg, credentialsFailure, null)
        {
            this.IsSessionLimitExceeded = genProblem;
        }

        public CommsError(object site, string msg, CredentialsFailure credsProblem, Exception innerException)
            : base(msg, innerException)
        {
            this.site = site;
            this.CredentialsProblem = credsProblem;
        }
        public CommsError(object site, string msg)
            : this(site, msg, CredentialsFailure.None, null)
        {
        }
        public CommsError(object site, string msg, string errorId)
            : this(site, msg, CredentialsFailure.None, null)
        {
            this.ErrorId = errorId;
        }
        public CommsError(object site, string msg, CredentialsFailure credentialsFailure)
            : this(site, msg, credentialsFailure, null)
        {
        }
        public CommsError(object site, string msg, Exception innerException)
            : this(site, msg, CredentialsFailure.None, innerException)
        {
        }
        /// <summary>
        /// Goes through the two-argument overload, so CredentialsProblem is None and no inner
        /// exception is kept.
        /// </summary>
        public CommsError(object site, string msg, bool wasCertificateError)
            : this(site, msg)
        {
            this.WasCertificateError = wasCertificateError;
        }

        public IProvider Site
        {
            get
            {
                // Returns null when the site is not an IProvider, including when it was null.
                return (this.site is IProvider ? (IProvider)this.site : null);
            }
        }

        public CredentialsFailure CredentialsProblem { get; private set; }
        /// <summary>
        /// True for any credentials failure except None and Cancelled, so a cancelled prompt is not
        /// retried.
        /// </summary>
        public bool UpdateCredentialsAndRetry
        {
            get
            {
                return CredentialsProblem != CredentialsFailure.None &&
                    CredentialsProblem != CredentialsFailure.Cancelled;
            }
        }

        public bool WasCancelled
        {
            get { return CredentialsProblem == CredentialsFailure.Cancelled; }
        }
        
        public bool WasCertificateError { get; private set; }

        /// <summary>
        /// Has a public setter, unlike the other flags, so it can be set after construction.
        /// </summary>
        public bool WasAppRemoved { get; set; }

        /// <summary>
        /// set to true if the error is determined to be XenDesktop session limit exceeded.
        /// </summary>
        public bool IsSessionLimitExceeded { get; private set; }

        /// <summary>
        /// Identifier of the error, if one was supplied.
        /// </summary>
        public string ErrorId { get; private set; }
    }
}
