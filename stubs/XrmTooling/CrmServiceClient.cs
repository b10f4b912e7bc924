// Stand-in for Microsoft.Xrm.Tooling.Connector's CrmServiceClient (its package is not served): just
// the members MSCRMConnector calls. A CRM server can't be had here, so the client signs in to a plain
// stand-in organisation, read from organization.xml beside this DLL, which answers WhoAmI,
// RetrieveVersion, FetchXmlToQueryExpression and RetrieveMultiple with the served CRM SDK's types.
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;

namespace Microsoft.Xrm.Tooling.Connector
{
    public class CrmServiceClient
    {
        private static readonly string[] UrlKeys = { "ServiceUri", "Service Uri", "Url", "Server" };
        private static readonly string[] UserNameKeys = { "UserName", "User Name", "UserId", "User Id" };
        private static readonly string[] AuthTypes = { "Office365", "AD", "IFD", "OAuth" };

        /// <summary>
        /// Signs in with the connection string's url, user name and password; a failure leaves
        /// OrganizationWebProxyClient null and says why in LastCrmError.
        /// </summary>
        public CrmServiceClient(string crmConnectionString)
        {
            try
            {
                var cs = new DbConnectionStringBuilder { ConnectionString = crmConnectionString };
                Func<string[], string> value = keys => keys.Where(cs.ContainsKey).Select(k => Convert.ToString(cs[k])).FirstOrDefault();
                var authType = value(new[] { "AuthType", "AuthenticationType" });
                if (!AuthTypes.Contains(authType, StringComparer.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"AuthType '{authType}' is not supported.");
                }
                var org = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(CrmServiceClient).Assembly.Location), "organization.xml")).Root;
                if (!string.Equals((value(UrlKeys) ?? "").Trim().TrimEnd('/'), (string)org.Attribute("url"), StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"No organization found at '{value(UrlKeys)}'.");
                }
                var user = org.Elements("user").FirstOrDefault(u => string.Equals((string)u.Attribute("userName"), value(UserNameKeys), StringComparison.OrdinalIgnoreCase));
                if (user == null || (string)user.Attribute("password") != value(new[] { "Password" }))
                {
                    throw new InvalidOperationException("Unable to Login to Dynamics CRM: the user name or password is incorrect.");
                }
                OrganizationWebProxyClient = new StandInOrganization(org, (Guid)user.Attribute("id"));
            }
            catch (Exception e)
            {
                LastCrmError = e.Message;
            }
        }

        /// <summary>The signed-in organisation service; null when the sign-in failed.</summary>
        public IOrganizationService OrganizationWebProxyClient { get; private set; }

        /// <summary>The older SOAP proxy: never offered by this stand-in.</summary>
        public IOrganizationService OrganizationServiceProxy
        {
            get { return null; }
        }

        public string LastCrmError { get; private set; } = "";
    }
}
