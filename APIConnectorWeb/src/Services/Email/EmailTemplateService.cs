/*
 * Builds the HTML bodies of the startup, stopping and unhandled-exception notices. Each public
 * method wraps its own sentence in Body, which adds the machine name, the local time, the base URL
 * and the engine version.
 */
using System;
using System.Net;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;
using APIConnectorWeb.Services.Deploy;

namespace APIConnectorWeb.Services.Email
{
    /// <summary>
    /// The HTML bodies of the program's notices: what happened, with the machine, time, address
    /// and engine version.
    /// </summary>
    public class EmailTemplateService
    {
        private readonly DeployConfig _deploy;

        public EmailTemplateService(DeployConfig deploy)
        {
            _deploy = deploy;
        }

        public string GetApplicationStartupBody() => Body($"{CONSTS.ProductName} has started.");

        public string GetApplicationStoppingBody() => Body($"{CONSTS.ProductName} is stopping.");

        /// <summary>
        /// The exception text is HTML-encoded inside pre, so its markup characters show as text.
        /// ex?. keeps a null exception from throwing here.
        /// </summary>
        public string GetUnhandledExceptionBody(Exception ex) => Body($"{CONSTS.ProductName} met an unhandled exception:<pre>{WebUtility.HtmlEncode(ex?.ToString())}</pre>");

        private string Body(string what)
        {
            return $"<html><body><p>{what}</p><p>Machine: {WebUtility.HtmlEncode(Environment.MachineName)}<br/>" +
                   $"Time: {DateTime.Now.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING)}<br/>" +
                   $"Address: {WebUtility.HtmlEncode(DeployHelper.GetBaseUrl(_deploy, false))}<br/>" +
                   $"Engine Version: {GeneralHelpers.GetEngineVersion()}</p></body></html>";
        }
    }
}
