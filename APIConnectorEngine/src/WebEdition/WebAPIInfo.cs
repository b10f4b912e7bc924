using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorEngine.WebEdition
{
	/// <summary>
	/// Registry of installed connectors, looked up by connector id; lookups are cached after the
	/// first hit.
	/// </summary>
	public class WebAPIInfo : IAPIConnectorInfo
	{
		private readonly IList<IAPIConnectorWrapper> _providers; //all connectors
		private readonly IDictionary<string, IAPIConnectorWrapper> _lookup = new ConcurrentDictionary<string, IAPIConnectorWrapper>();

		//wrap the underlying app so we comply with the right interfaces in the underlying api
		//otherwise our dependency management would force us to put our qwcapp in a later
		//assembly than our connectors.
		public WebAPIInfo(IList<IAPIConnectorWrapper> conns)
		{
			_providers = conns;
		}


		public IAPIConnectorWrapper CreateNew(string connectorClassName, APIConnectorInterfaces.ConnectorCfg cfg)
		{
			return DalnebexApp.CreateNewAPIConnectorWrapper(connectorClassName, cfg);
		}


		public IEnumerable<IAPIConnectorWrapper> GetInstalledConnectors()
		{
			return _providers;
		}

		public IAPIConnectorWrapper GetInstalledConnectorById(string connectorId)
		{
			// A missing id scans the full list; SingleOrDefault also throws if two connectors
			// share the id. Failed lookups are not cached, so each retry scans again.
			if (!_lookup.ContainsKey(connectorId))
			{
				var conn = GetInstalledConnectors().SingleOrDefault(c => c.Connector.ConnectorId == connectorId);
				if (conn == null)
				{
					throw new DalnebexException("Could not find connectorId " + connectorId + " in list of installed connectors.");
				}
				// The cache is filled only after a successful match, so it never holds an id
				// absent from the list.
				_lookup[connectorId] = conn;
			}

			return _lookup[connectorId];
		}

	}
}
