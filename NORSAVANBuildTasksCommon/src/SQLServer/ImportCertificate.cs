using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.SQLServer
{
	/// <summary>
	/// Imports a certificate file by running an SQL script embedded in this assembly, with the
	/// certificate details substituted into it.
	/// </summary>
	public class ImportCertificate : TaskBase
	{
		private const string _defaultCategory = "PMWS_CA";

	    /// <summary>
	    /// Gets or sets the name.
	    /// </summary>
	    /// <value>The name.</value>
	    [Required]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the certificate path.
		/// </summary>
		/// <value>The certificate path.</value>
		[Required]
		public string CertificatePath { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		public string Password { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        [Required]
		public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the store.
        /// </summary>
        /// <value>The store.</value>
        [Required]
		public string Store { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; set; }

		protected override bool OnExecute()
		{
			Log.LogMessage(string.Format("Certificate Path      : {0}", CertificatePath));
			// A relative path resolves against the current directory. The full path is also what
			// the script receives as {8}.
			CertificatePath = Path.GetFullPath(CertificatePath);
			Log.LogMessage(string.Format("Full Certificate Path : {0}", CertificatePath));
			// The password is used only when one is given; otherwise the file is opened without
			// one.
			X509Certificate2 certificate = string.IsNullOrEmpty(Password) ? new X509Certificate2(CertificatePath) : new X509Certificate2(CertificatePath, Password);
			Category = string.IsNullOrEmpty(Category) ? _defaultCategory : Category;
			LogCertificateDetails(certificate);
			var parameters=CreateParameters(certificate);
			var currentAssembly=GetType().Assembly;
			// The resource name is built from the assembly name, e.g.
			// "MyTasks.SQLServer.ImportCertificate.sql". Renaming the assembly or moving the
			// script breaks the lookup.
			var resourceName = currentAssembly.GetName().Name + ".SQLServer.ImportCertificate.sql";
			
            using (var stream = currentAssembly.GetManifestResourceStream(resourceName))
            {
            	// A missing script throws, and TaskBase turns that into a failed task.
            	if(stream==null)
            	{
            		throw new MissingResourceException(resourceName);
            	}

                using (var helper = new SqlScriptHelper(new DirectoryInfo(Environment.CurrentDirectory), stream, parameters, ConnectionString,this))
                {
                    if (!helper.Execute())
                        return false;
                }
                stream.Close();
            }


            return true;
		}

        private void LogCertificateDetails(X509Certificate2 certificate)
        {
			Log.LogMessage(string.Format("Issuer                : {0}", certificate.Issuer));
			Log.LogMessage(string.Format("Serial                : {0}", certificate.SerialNumber));
			Log.LogMessage(string.Format("ValidUntil            : {0}", certificate.NotAfter));
			Log.LogMessage(string.Format("Thumbprint            : {0}", certificate.Thumbprint));
			Log.LogMessage(string.Format("Subject               : {0}", certificate.Subject));
			Log.LogMessage(string.Format("Store                 : {0}", Store));
			Log.LogMessage(string.Format("Category              : {0}", Category));
        }

		    /// <summary>
		    /// The keys are literal placeholders replaced in the embedded script, so their
		    /// numbering must match that script. NotAfter is formatted with the current culture; text
		    /// values have their apostrophes doubled, as they stand inside N'...' literals there.
		    /// </summary>
		    private Dictionary<string, string> CreateParameters(X509Certificate2 certificate)
		    {
		        return new Dictionary<string, string>
		                            { 
		                                { "{0}", Name.Replace("'", "''") },
		                                { "{1}", certificate.Issuer.Replace("'", "''") },
		                                { "{2}", certificate.SerialNumber },
		                                { "{3}", certificate.NotAfter.ToString() },
		                                { "{4}", certificate.Thumbprint },
		                                { "{5}", certificate.Subject.Replace("'", "''") },
		                                { "{6}", Store.Replace("'", "''") },
		                                { "{7}", Category.Replace("'", "''") },
		                                { "{8}", CertificatePath.Replace("'", "''") }
		                            };
		    }
		}
}
