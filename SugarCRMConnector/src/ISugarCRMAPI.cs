/*
 * Declares what an internal SugarCRM API client offers: credentials, authentication, tracked
 * requests, module listing page by page through a callback, and module export into a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Services;

// ReSharper disable InconsistentNaming

namespace SugarCRMConnector
{
    internal interface ISugarCRMAPI
    {
        void SetCreds(string userName, string pwd);
        // ReSharper disable once UnusedMemberInSuper.Global
        string Ping();
        string Auth();
        string AuthIfNecessary(bool forceAuth = false);
        IHttpHelperBasicResponse MakeRequest(string method, TrackingInfo trackingInfo);
        /// <summary>
        /// Each page reaches processPage as a list of XML nodes, and the callback returns a bool.
        /// maxNum may be null, and tableName defaults to empty.
        /// </summary>
        void ListModule(string name, Func<List<XmlNode>, bool> processPage, string orderBy, int? maxNum, string tableName = "");
        DataTable ExportCSV(string moduleName);
    }
}
