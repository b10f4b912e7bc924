/*
 * Exposes SugarCRM data as tables for the host. PopulateTableSet declares the parameters and the
 * tables: a connection check, one table per module in MODULES, a custom module, a custom request
 * and a raw XML request. onRequestTable copies validated parameter values into a per-request
 * Inputs object, then acts by table name. The connection check forces a sign-in, the raw XML table
 * returns the converted response, and the rest page through ListModule, writing each page as a
 * DataTable with known date columns typed. GetAdditionalFields then offers derived date and time
 * fields for those same columns.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SugarCRMConnector
{
    public class SugarCRMConnector : APIConnectorInterfaces.APIConnectorBase
    {
        #region Members

        /// <summary>
        /// Each entry is both a table name and the API path passed straight to ListModule.
        /// </summary>
        private readonly List<string> MODULES = new List<string>
        {
            "Accounts",
            "Contacts",
            "Leads",          
            "Opportunities",
            "Forecasts",
            "Meetings",
            "Calls",
            "Tasks",
            "Products",
            "Reports",
            "Notes"
        };
        
        private ParameterSimple pCustomRequest;
        private ParameterSimple pCustomRequestXml;

        private ParameterSimple pUserName;
        private ParameterSimple pPwd;
        private ParameterSimple pBaseUrl;
        private ParameterSimple pModuleName;
        private ParameterSimple _pMaxNum;
        private ParameterSimple _pOrderBy;
        #endregion

        public override string Name
        {
            get { return "Garvovex SugarCRM Connector"; }
        }

        public override string HelpUrl
        {
            get { return ConvertHelpIdToURL("helpid:SugarCRM_connector"); }
        }

        public override string APIVersion
        {
            get { return "v10"; }
        }

        /// <summary>
        /// A new API object is built per request. Token reuse across requests comes from the host's
        /// token cache, keyed on user, password hash and base URL.
        /// </summary>
        private ISugarCRMAPI GetSugarCrmConn(Inputs i)
        {
            var conn = new SugarCRMAPI(DataHelper, HostServices.GetHttpHelper(), HostServices.APICallTracker, Logger, i.baseUrl, HostServices.OAuth2AccessTokenCachingService);
            conn.SetCreds(i.userName, i.pwd);
            return conn;
        }
        
        protected override void PopulateTableSet(TableSet ts)
        {
            var extCfg = new APIConnectorInterfaces.ExternalConfigWrapper(HostServices.Environment.ExternalConfig);

            pBaseUrl = new ParameterSimple("baseUrl")
            {
                Label = "Base Url",
                Notes = "e.g. https://demo.sugaropencloud.eu/xxxx/yyyy/zzzz",
                ParameterMode = eInputParameterMode.MandatoryUserValue,
                Type = eInputParameterType.String,
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Never,
                IsConnectionParam = true
            };
            pBaseUrl.AddValidationRule(new HttpHttpsValidationRule(HostServices.Environment.IsRunningIntegratedInSense));
            // Localhost URLs are blocked when IsRunningIntegratedInSense is set or the external
            // config does not allow localhost access.
            pBaseUrl.AddValidationRule(new BlockLocalhostUrlValidationRule((HostServices.Environment.IsRunningIntegratedInSense || !extCfg.AllowLocalHostAccess)));

            pUserName = new ParameterSimple("userName")
            {
                Label = "Username",
                ParameterMode = eInputParameterMode.MandatoryUserValue,
                Type = eInputParameterType.String,
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Never,
                IsConnectionParam = true
            };
            // Its CurrentValue is handed to SetCreds as the password.
            pPwd = new ParameterSimple("passwordEncrypted")
            {
                Label = "Password",
                ParameterMode = eInputParameterMode.MandatoryUserValue,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Password,
                Encrypted = true,
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Never,
                IsConnectionParam = true
            };
            pModuleName = new ParameterSimple("moduleName")
            {
                Label = "Custom Module Name",
                Notes = "This may be case sensitive.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
            };
            pCustomRequest = new ParameterSimple("customRequest")
            {
                Label = "Custom Request",
                Notes = "You should only enter the part after the base URL you set in the connection. E.g. if you want to make a request to http://www.YOUR_BASE_URL.com/customodule?param=value, you should enter only 'customodule?param=value' for the Custom Request. Note that the value may be case sensitive.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };
            pCustomRequestXml = new ParameterSimple("customRequest", "customRequestForAsXML")
            {
                Label = "Custom Request",
                Notes = "e.g. 'Contacts/count'. Note - this may be case sensitive.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };

            // Minimum 1 keeps ListModule from being asked for zero or negative results.
            _pMaxNum = new ParameterSimple("max_num")
            {
                Label = "Maximum Results",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Number,
                Minimum = 1
            };

            _pOrderBy = new ParameterSimple("order_by")
            {
                Label = "Order By",
                Notes = "Example: name:DESC,account_type:DESC,date_modified:ASC",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.TextArea,
                DefaultValue = "",
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.NotForDataProp
            };

            // The check passes when the Status column holds "OK"; onRequestTable writes either
            // "OK" or the exception message there.
            tableSet
                .AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("Status", "OK", "Status")
                .AsRequired(pUserName, pPwd, pBaseUrl)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // Every module table takes the same connection parameters and the same optional limit
            // and ordering.
            MODULES.ForEach(m =>
            {
                tableSet.AddTableDefinition(m)
                    .SetNotes($"Retrieves records from the {m} module.")
                    .AsRequired(pUserName, pPwd, pBaseUrl)
                    .AsOptional(_pMaxNum, _pOrderBy);
            });

            tableSet.AddTableDefinition("CustomModule")
                .AsRequired(pUserName, pPwd, pBaseUrl, pModuleName)
                .AsOptional(_pMaxNum, _pOrderBy)
                .SetNotes("Allows you to retrieve a custom module - specify the custom module's name and the connector will attempt to retrieve all the records.");

            // Takes max_num but not order_by, so the request string itself must carry any
            // ordering.
            tableSet.AddTableDefinition("CustomRequest")
                .AsRequired(pUserName, pPwd, pBaseUrl, pCustomRequest)
                .AsOptional(_pMaxNum)
                .SetNotes("Allows you to retrieve, for example <a href='" + HelpUrl + "' target='_blank'>related records</a>, for a module.<br /><br />This table will attempt to page through any records elements in the returned XML, including automatically paging through result sets.");

            // Declared raw XML, so onRequestTable writes the converted response as a single XML
            // document rather than rows.
            tableSet.AddTableDefinition("CustomRequestAsXml")
                .SetIsRaw(TableDefinition.eRawDataType.XML)
                .AsRequired(pUserName, pPwd, pBaseUrl, pCustomRequestXml)
                .SetNotes("Allows you to run a custom request and receive the results as XML.<br /><br />For example you could run 'Contacts/count' to get a count of all the Contacts.");
        }

        public override void onRequestTable(RequestPackage r)
        {
            var i = new Inputs();

            // Parameter CurrentValue fields are shared by the connector, so they are copied into
            // the local Inputs inside this thread-safe callback; after it, only i is read.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.userName = pUserName.CurrentValue;
                i.pwd = pPwd.CurrentValue;
                i.baseUrl = pBaseUrl.CurrentValue;
                i.moduleName = pModuleName.CurrentValue;
                i.customRequest = pCustomRequest.CurrentValue;
                i.customRequestForAsXml = pCustomRequestXml.CurrentValue;
                i.max_num = _pMaxNum.CurrentValueAsInt();
                i.orderBy = _pOrderBy.CurrentValue;
            });

            if (r.TableName == "CanAuthenticate")
            {
                using (var dt = DataHelper.CreateEmptyDataTable("Status"))
                {
                    try
                    {
                        var conn = GetSugarCrmConn(i);
                        // forceAuth bypasses the cache so the check really tests the credentials.
                        // A failure is written as the status row instead of being thrown.
                        conn.AuthIfNecessary(forceAuth: true);
                        dt.Rows.Add(new object[] { "OK" });
                    }
                    catch (Exception e)
                    {
                        dt.Rows.Add(new object[] { e.Message });
                    }
                    r.Write(dt);
                }
                return;
            }
            if (r.TableName == "CustomRequestAsXml")
            {
                var conn = GetSugarCrmConn(i);
                conn.AuthIfNecessary();
                var url = i.customRequestForAsXml;
                var response = conn.MakeRequest(url, TrackingInfo.Table(r.TableName, ExtraInfo.Create(url)));
                var js = response.ReadString();
                // A JSON array root is wrapped in an object under DATA, e.g. "[1,2]" becomes
                // "{DATA: [1,2]}", so it can be converted to XML.
                if (js.StartsWith("["))
                {
                    //wrap the array so the Xml conversion method can process it
                    js = "{DATA: " + js + "}";
                }
                var x = DataHelper.ConvertJsonToXml(js);
                var xMl = x.OuterXml;
                r.WriteRAW(xMl, RequestPackage.eCommonRawForm.XML);
                return;
            }

            // In the integrated production environment max_num is capped at
            // SENSE_PREVIEW_ROW_LIMIT: a null value or one above the limit becomes the limit.
            if (HostServices.Environment.IsRunningIntegratedInSense && r.Environment == eEnvironment.Production)
            {
                i.max_num = i.max_num.HasValue && i.max_num.Value <= CONSTS.SENSE_PREVIEW_ROW_LIMIT ? i.max_num.Value : CONSTS.SENSE_PREVIEW_ROW_LIMIT;
            }

            var sugarConn = GetSugarCrmConn(i);
            sugarConn.AuthIfNecessary();

            // Table names outside these cases produce no output.
            if (MODULES.Contains(r.TableName) || r.TableName == "CustomModule" || r.TableName == "CustomRequest")
            {
                var thisTable = r.TableName;
                // CustomRequest passes the whole request string, including any query, and
                // ListModule then joins its paging parameters with "&".
                if (r.TableName == "CustomModule") thisTable = i.moduleName;
                else if (r.TableName == "CustomRequest") thisTable = i.customRequest;
                int count = 0;
                // Runs once per page; r.TableName is passed for logging and tracking, while
                // thisTable is the path requested.
                sugarConn.ListModule(thisTable, nodes =>
                {
                    using (var dt = this.DataHelper.ConvertToDataTable(nodes))
                    {
                        DataHelper.SetKnownColumnTypes(dt, ColumnNameToDataTypeInfo);
                        r.Write(dt);
                    }

                    count += nodes.Count;
                    // The total is unknown, so the count wraps at 1000 and the progress bar
                    // cycles; with pages of 100, the tenth page reaches 1000 and resets to 0.
                    if (count >= 1000) count = 0;
                    r.Progress.Set(1000, count, $"{count} items extracted.");
                    // Returning the cancellation flag makes ListModule stop paging after this
                    // page.
                    return r.Progress.Cancelled;
                }, i.orderBy, i.max_num, r.TableName);
            }
        }

        /// <summary>
        /// K accepts the time zone offset that follows the seconds.
        /// </summary>
        private readonly static string DefaultDateTimeFormat = "yyyy-MM-ddTHH:mm:ssK";
        private readonly static string DefaultDateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Timestamp and Date entries also drive GetAdditionalFields. date_closed_timestamp is
        /// listed as String so it is not treated as a date.
        /// </summary>
        private readonly static Dictionary<string, DataTypeInfo> ColumnNameToDataTypeInfo = new Dictionary<string, DataTypeInfo>
        {
            //DATE_TIME
            { "date_entered",       new DataTypeInfo{ DataType = eDataType.Timestamp, DateFormat = DefaultDateTimeFormat } },
            { "date_modified",      new DataTypeInfo{ DataType = eDataType.Timestamp, DateFormat = DefaultDateTimeFormat } },
            { "date_start",         new DataTypeInfo{ DataType = eDataType.Timestamp, DateFormat = DefaultDateTimeFormat } },
            { "date_end",           new DataTypeInfo{ DataType = eDataType.Timestamp, DateFormat = DefaultDateTimeFormat } },
            { "date_due",           new DataTypeInfo{ DataType = eDataType.Timestamp, DateFormat = DefaultDateTimeFormat } },

            //DATE
            { "date_closed",        new DataTypeInfo{ DataType = eDataType.Date, DateFormat = DefaultDateFormat } },

            { "date_closed_timestamp",
                                    new DataTypeInfo{ DataType = eDataType.String } },
        };

        /// <summary>
        /// Timestamp columns are split as text of the form yyyy-MM-ddTHH:mm:ss plus offset.
        /// Characters 1 to 10 are the date and 12 to 19 the time, so the 'T' and the offset are
        /// dropped.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            if (ColumnNameToDataTypeInfo.ContainsKey(columnName))
            {
                var dti = ColumnNameToDataTypeInfo[columnName];
                if (dti.DataType == eDataType.Timestamp)
                {
                    return new[] {
                        GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)", "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                        GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "YYYY-MM-DD", qualifier, columnName),
                        GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)
                    };
                }
                if (dti.DataType == eDataType.Date)
                {
                    return new[] {
                        GetAdditionalFieldsHelper.Date($"{columnName}", "YYYY-MM-DD", qualifier, columnName)
                    };
                }
            }
            // Columns not in the map, or mapped as String, get no extra fields.
            return null;
        }


        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("REST API v10 Docs", "http://support.sugarcrm.com/02_Documentation/04_Sugar_Developer/Sugar_Developer_Guide_7.5/70_API/Web_Services/20_Examples/v10/", null);
        }

        public override IRequiredPermissions GetRequiredPermissions()
        {
            // When a base URL setting exists, permissions are limited to that URL; otherwise the
            // base class decides.
            var url = ((object)Settings.GetSetting("baseUrl", "")).ToString();
            if (!string.IsNullOrEmpty(url))
            {
                return new SimpleRequiredPermissionsList(url);
            }
            return base.GetRequiredPermissions();
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Premium;
        }

        public override string LefAttributeName
        {
            get { return "SUGARCRM"; }
        }
        
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return Enumerable.Empty<UsefulLink>();
        }

        /// <summary>
        /// A per-request snapshot of parameter values, so a request is not affected by another
        /// request changing the shared parameters.
        /// </summary>
        private class Inputs
        {
            internal string userName;
            internal string pwd;
            internal string baseUrl;
            internal string moduleName;
            internal string customRequest;
            internal string customRequestForAsXml;
            internal string orderBy;
            internal int? max_num;
        }
    }
}
