// Stand-in for a Dynamics CRM organisation (no CRM server can be had here), for CrmServiceClient:
// the records of organization.xml, queried by FetchXML or QueryExpression (entity, attributes,
// and/or filters of simple conditions, orders, pages with a paging cookie). Only the messages
// MSCRMConnector sends are answered: WhoAmI, RetrieveVersion, FetchXmlToQueryExpression and
// RetrieveMultiple.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Tooling.Connector
{
    internal class StandInOrganization : IOrganizationService
    {
        private readonly XElement _org;
        private readonly Guid _userId;

        internal StandInOrganization(XElement org, Guid userId)
        {
            _org = org;
            _userId = userId;
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            OrganizationResponse response;
            if (request is WhoAmIRequest)
            {
                response = new WhoAmIResponse();
                response.Results["UserId"] = _userId;
                response.Results["BusinessUnitId"] = (Guid)_org.Attribute("businessUnitId");
                response.Results["OrganizationId"] = (Guid)_org.Attribute("id");
            }
            else if (request is RetrieveVersionRequest)
            {
                response = new RetrieveVersionResponse();
                response.Results["Version"] = (string)_org.Attribute("version");
            }
            else if (request is FetchXmlToQueryExpressionRequest)
            {
                response = new FetchXmlToQueryExpressionResponse();
                response.Results["Query"] = ToQuery(((FetchXmlToQueryExpressionRequest)request).FetchXml);
            }
            else if (request is RetrieveMultipleRequest)
            {
                response = new RetrieveMultipleResponse();
                response.Results["EntityCollection"] = RetrieveMultiple(((RetrieveMultipleRequest)request).Query);
            }
            else
            {
                // Any other request faults here, while a real organization service answers many
                // more messages.
                throw Fault($"The request {request.RequestName} is not supported.");
            }
            return response;
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            var q = query is FetchExpression ? ToQuery(((FetchExpression)query).Query) : (QueryExpression)query;
            var records = _org.Elements(q.EntityName).Select(ToEntity).Where(e => Matches(e, q.Criteria)).ToList();
            // Whether an entity exists is judged by the data file holding at least one record of
            // it, so an entity with no records faults here, whereas a real organization returns an
            // empty collection for any entity its metadata defines.
            if (!records.Any() && !_org.Elements(q.EntityName).Any())
            {
                throw Fault($"'{q.EntityName}' entity doesn't exist.");
            }
            foreach (var order in q.Orders.Reverse())
            {
                records = (order.OrderType == OrderType.Descending
                    ? records.OrderByDescending(e => Key(e, order.AttributeName))
                    : records.OrderBy(e => Key(e, order.AttributeName))).ToList();
            }

            // A page starts after the last record of the cookie's page, or at its number.
            var page = q.PageInfo ?? new PagingInfo();
            int count = q.TopCount ?? (page.Count > 0 ? page.Count : 5000), start = (Math.Max(page.PageNumber, 1) - 1) * count;
            if (!string.IsNullOrEmpty(page.PagingCookie))
            {
                var last = XElement.Parse(page.PagingCookie).Elements().Select(e => (Guid?)e.Attribute("last")).FirstOrDefault();
                start = records.FindIndex(e => e.Id == last) + 1;
            }
            var rows = records.Skip(start).Take(count).ToList();
            var result = new EntityCollection(rows.Select(e => Project(e, q.ColumnSet)).ToList())
            {
                EntityName = q.EntityName,
                MoreRecords = q.TopCount == null && start + count < records.Count,
                TotalRecordCount = page.ReturnTotalRecordCount ? records.Count : -1,
            };
            if (rows.Any())
            {
                result.PagingCookie = new XElement("cookie", new XAttribute("page", Math.Max(page.PageNumber, 1)),
                    new XElement(q.EntityName + "id", new XAttribute("last", rows.Last().Id.ToString("B")), new XAttribute("first", rows.First().Id.ToString("B")))).ToString(SaveOptions.DisableFormatting);
            }
            return result;
        }

        /// <summary>A FetchXML query as a QueryExpression, with the paging its fetch element asks for.</summary>
        private static QueryExpression ToQuery(string fetchXml)
        {
            var fetch = XElement.Parse(fetchXml);
            // Only the fetch's entity element is read and any link-entity under it is ignored,
            // unlike Dynamics, which joins the linked entity's records.
            var entity = fetch.Element("entity");
            var q = new QueryExpression((string)entity.Attribute("name"))
            {
                ColumnSet = entity.Element("all-attributes") != null ? new ColumnSet(true) : new ColumnSet(entity.Elements("attribute").Select(a => (string)a.Attribute("name")).ToArray()),
                TopCount = (int?)fetch.Attribute("top"),
            };
            foreach (var order in entity.Elements("order"))
            {
                q.AddOrder((string)order.Attribute("attribute"), (bool?)order.Attribute("descending") == true ? OrderType.Descending : OrderType.Ascending);
            }
            var filter = entity.Element("filter");
            if (filter != null)
            {
                q.Criteria = ToFilter(filter);
            }
            if (fetch.Attribute("page") != null || fetch.Attribute("count") != null)
            {
                q.PageInfo = new PagingInfo
                {
                    PageNumber = (int?)fetch.Attribute("page") ?? 1,
                    Count = (int?)fetch.Attribute("count") ?? 5000,
                    PagingCookie = (string)fetch.Attribute("paging-cookie"),
                    ReturnTotalRecordCount = (bool?)fetch.Attribute("returntotalrecordcount") == true,
                };
            }
            return q;
        }

        private static readonly Dictionary<string, ConditionOperator> Operators = new Dictionary<string, ConditionOperator>
        {
            { "eq", ConditionOperator.Equal }, { "ne", ConditionOperator.NotEqual }, { "neq", ConditionOperator.NotEqual },
            { "gt", ConditionOperator.GreaterThan }, { "ge", ConditionOperator.GreaterEqual }, { "lt", ConditionOperator.LessThan },
            { "le", ConditionOperator.LessEqual }, { "like", ConditionOperator.Like }, { "null", ConditionOperator.Null },
            { "not-null", ConditionOperator.NotNull }, { "in", ConditionOperator.In },
        };

        private static FilterExpression ToFilter(XElement filter)
        {
            var result = new FilterExpression((string)filter.Attribute("type") == "or" ? LogicalOperator.Or : LogicalOperator.And);
            foreach (var condition in filter.Elements("condition"))
            {
                ConditionOperator op;
                // An operator outside this small table faults, unlike Dynamics, whose FetchXML
                // also accepts operators such as begins-with or between.
                if (!Operators.TryGetValue((string)condition.Attribute("operator") ?? "", out op))
                {
                    throw Fault($"The condition operator '{condition.Attribute("operator")}' is not supported.");
                }
                var values = condition.Attribute("value") != null ? new object[] { (string)condition.Attribute("value") } : condition.Elements("value").Select(v => (object)v.Value).ToArray();
                result.AddCondition(new ConditionExpression((string)condition.Attribute("attribute"), op, values));
            }
            foreach (var nested in filter.Elements("filter"))
            {
                result.AddFilter(ToFilter(nested));
            }
            return result;
        }

        /// <summary>A record of the data file: its elements are its attributes, typed by their type attribute.</summary>
        private static Entity ToEntity(XElement record)
        {
            var entity = new Entity(record.Name.LocalName, (Guid)record.Attribute("id"));
            entity[entity.LogicalName + "id"] = entity.Id;
            foreach (var a in record.Elements())
            {
                string name = a.Name.LocalName, text = a.Value;
                switch ((string)a.Attribute("type"))
                {
                    case "int": entity[name] = int.Parse(text, CultureInfo.InvariantCulture); break;
                    case "money": entity[name] = new Money(decimal.Parse(text, CultureInfo.InvariantCulture)); break;
                    case "option": entity[name] = new OptionSetValue(int.Parse(text, CultureInfo.InvariantCulture)); break;
                    case "datetime": entity[name] = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal); break;
                    case "lookup": entity[name] = new EntityReference((string)a.Attribute("entity"), Guid.Parse(text)) { Name = (string)a.Attribute("name") }; break;
                    default: entity[name] = text; break;
                }
                if (a.Attribute("formatted") != null)
                {
                    entity.FormattedValues[name] = (string)a.Attribute("formatted");
                }
            }
            return entity;
        }

        private static Entity Project(Entity record, ColumnSet columns)
        {
            var entity = new Entity(record.LogicalName, record.Id);
            foreach (var a in record.Attributes.Where(a => columns.AllColumns || columns.Columns.Contains(a.Key)))
            {
                entity[a.Key] = a.Value;
                string formatted;
                if (record.FormattedValues.TryGetValue(a.Key, out formatted))
                {
                    entity.FormattedValues[a.Key] = formatted;
                }
            }
            return entity;
        }

        /// <summary>An attribute's value as it compares: a number, text, date or id.</summary>
        private static IComparable Key(Entity e, string attribute)
        {
            object value;
            if (!e.Attributes.TryGetValue(attribute, out value) || value == null) return null;
            if (value is Money) return ((Money)value).Value;
            if (value is OptionSetValue) return (decimal)((OptionSetValue)value).Value;
            if (value is EntityReference) return ((EntityReference)value).Id;
            if (value is int) return (decimal)(int)value;
            return (IComparable)value;
        }

        private static bool Matches(Entity e, FilterExpression filter)
        {
            var results = filter.Conditions.Select(c => Matches(e, c)).Concat(filter.Filters.Select(f => Matches(e, f)));
            return filter.FilterOperator == LogicalOperator.Or ? !results.Any() || results.Any(r => r) : results.All(r => r);
        }

        private static bool Matches(Entity e, ConditionExpression condition)
        {
            var key = Key(e, condition.AttributeName);
            switch (condition.Operator)
            {
                case ConditionOperator.Null: return key == null;
                case ConditionOperator.NotNull: return key != null;
                case ConditionOperator.In: return key != null && condition.Values.Any(v => key.CompareTo(As(key, v)) == 0);
            }
            if (key == null) return false;
            var value = condition.Values.FirstOrDefault();
            if (condition.Operator == ConditionOperator.Like)
            {
                return Regex.IsMatch(key.ToString(), "^" + Regex.Escape(Convert.ToString(value)).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
            }
            int c = key is string ? string.Compare((string)key, Convert.ToString(value), StringComparison.OrdinalIgnoreCase) : key.CompareTo(As(key, value));
            switch (condition.Operator)
            {
                case ConditionOperator.Equal: return c == 0;
                case ConditionOperator.NotEqual: return c != 0;
                case ConditionOperator.GreaterThan: return c > 0;
                case ConditionOperator.GreaterEqual: return c >= 0;
                case ConditionOperator.LessThan: return c < 0;
                default: return c <= 0;
            }
        }

        /// <summary>A condition's value as the kind of the attribute's key.</summary>
        private static object As(IComparable key, object value)
        {
            if (key is Guid) return Guid.Parse(Convert.ToString(value));
            if (key is DateTime) return DateTime.Parse(Convert.ToString(value), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            return Convert.ChangeType(value, key.GetType(), CultureInfo.InvariantCulture);
        }

        private static FaultException<OrganizationServiceFault> Fault(string message)
        {
            return new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = message }, new FaultReason(message));
        }

        /// <summary>
        /// These six members always throw NotSupportedException here, whereas a real organization
        /// service creates, retrieves, updates, deletes, associates and disassociates records.
        /// </summary>
        public Guid Create(Entity entity) { throw new NotSupportedException(); }
        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) { throw new NotSupportedException(); }
        public void Update(Entity entity) { throw new NotSupportedException(); }
        public void Delete(string entityName, Guid id) { throw new NotSupportedException(); }
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) { throw new NotSupportedException(); }
        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) { throw new NotSupportedException(); }
    }
}
