using System.ServiceModel.Description;

namespace Osci.Configuration
{
    /// <summary>
    /// Configures <see cref="ClientCredentials.UserName">ClientCredentials.UserName</see>.
    /// </summary>
    public class UserNamePasswordConfigurator : IClientCredentialsConfigurator
    {
        /// <summary>
        /// Creates a new <see cref="UserNamePasswordConfigurator"/>.
        /// </summary>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        public UserNamePasswordConfigurator(string userName, string password)
        {
            // Neither value is checked, so null or empty values are passed on as given.
            _userName = userName;
            _password = password;
        }

        #region IClientCredentialsConfigurator Members

        /// <summary>
        /// Applies the configuration to the specified credentials.
        /// </summary>
        public void Configure(ClientCredentials credentials)
        {
            // Overwrites any user name and password already set on the credentials.
            credentials.UserName.UserName = _userName;
            credentials.UserName.Password = _password;
        }

        #endregion


        readonly string _userName;
        readonly string _password;
    }
}
