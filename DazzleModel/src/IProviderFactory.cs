using System.Linq;
using Microsoft.Win32;

namespace Dazzle.Model
{
    /// <summary>
    /// Builds providers from the registry or from a URL the user typed in.
    /// </summary>
    public interface IProviderFactory
    {
        /// <summary>
        /// Rebuilds a provider saved earlier under the given registry key.
        /// </summary>
        IProvider Load(IGlobalState state, RegistryKey key);

		// "fromAdmin" is when this is added manually by an "admin". since it's always manual, you always get revealed savepassword.
		IProvider Create(IGlobalState state, RegistryKey parentKey, string name, string configURL, string fromAdmin);

		// only parses, doesn't do more
		bool ValidateURLFormat(string configURL);

		// this does a https request and more intense stuff. best to call from a background thread for this and don't let user proceed to click "add" until success, though they can still hit ok so they dont look stuckg.
		// also, when validation fails we can try http version
		ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualURLValidated, bool useNetwork);
	}
}
