/*
 * Immutable record pairing a cached string payload with its creation time; the constructor fixes
 * both values and ICachedItem exposes them read-only.
 */
using System;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    internal class CachedItem : ICachedItem
    {
        public DateTime CreatedAt { get; }
        public string Data { get; }

        public CachedItem(DateTime createdAt, string data)
        {
            CreatedAt = createdAt;
            Data = data;
        }
    }
}
