/*
 * Discovers connector plug-ins in per-connector folders under the connectors directory, loads each
 * DLL's connector implementations through APIConnectorWrapper, and hands out new wrappers on
 * request. SetInstalledConnectors must run once at startup. It attaches an assembly resolver and
 * fills the shared installed list, and the first CreateNewAPIConnectorWrapper overload searches
 * that list. One shared filter decides which folders, connector ids and connector instances may
 * load on every path. GetAllConnectorsForMetaDataAnalysis is a separate scan that builds
 * connectors with dummy services and never touches the installed list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Licensing;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorEngine.Dalnebex
{
    public static class DalnebexApp
    {
        /// <summary>
        /// Used by every loading path: folder checks, id checks before a wrapper is created, and
        /// connector checks after instantiation. It starts as a ConnectorFilter and is never null,
        /// because the setter rejects null.
        /// </summary>
        private static IConnectorFilter _connectorFilter = new ConnectorFilter();
        /// <summary>
        /// Write-only. A new filter affects only loads done after it is set, so connectors already
        /// in the installed list stay.
        /// </summary>
        public static IConnectorFilter ConnectorFilter
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(string.Format("{0} cannot be null!", nameof(ConnectorFilter)));
                }
                _connectorFilter = value;
            }
        }

        /// <summary>
        /// Filled only by SetInstalledConnectors and exposed only as a read-only view. Its wrappers
        /// act as templates whose DLL path and type are reused to build new instances.
        /// </summary>
        private static readonly List<IAPIConnectorWrapper> _installedConnectors = new List<IAPIConnectorWrapper>();
        /// <summary>
        /// The id must pass the filter and match a ConnectorId in the installed list, so
        /// SetInstalledConnectors must have run first. The installed wrapper itself is not
        /// returned; a new one is created from its DLL and connector type with the caller's cfg.
        /// </summary>
        public static IAPIConnectorWrapper CreateNewAPIConnectorWrapper(string connectorId, ConnectorCfg cfg)
        {
            ThrowExceptionIfConnectorNotListed(connectorId);

            var cw = GetInstalledConnectors().FirstOrDefault(a => a.Connector.ConnectorId == connectorId);
            // Also reached when the filter allows the id but the connector never got installed,
            // for example because its folder was rejected or its DLL failed to load.
            if (cw == null)
            {
                throw new DalnebexException("Could not find connector with name " + connectorId);
            }
            return APIConnectorWrapper.Create(cw.DLLContainingConnector, cw.Connector.GetType(), cfg);
        }

        private static void ThrowExceptionIfConnectorNotListed(string connectorId)
        {
            if (!_connectorFilter.Allow(connectorId))
            {
                throw new DalnebexException(connectorId + " is not listed as being allowed to be loaded.");
            }
        }

        /// <summary>
        /// Loads straight from disk without the installed list. A connectorsDirectory of C:\Conn
        /// and an id of Foo give C:\Conn\Foo\Foo.dll. Only the first implementation type in that
        /// DLL is used, and a DLL with none makes First throw InvalidOperationException.
        /// </summary>
        public static IAPIConnectorWrapper CreateNewAPIConnectorWrapper(string connectorId, string connectorsDirectory, ConnectorCfg cfg)
        {
            ThrowExceptionIfConnectorNotListed(connectorId);
            var file = Path.Combine(connectorsDirectory, connectorId, connectorId + ".dll");
            var implementations = APIConnectorWrapper.GetImplementations(file);
            return APIConnectorWrapper.Create(file, implementations.Item2.First(), cfg);
        }

        /// <summary>
        /// Instantiates every implementation in every allowed folder with dummy services,
        /// standalone or Sense-integrated as asked. Per-type failures go into errors keyed by the
        /// type's string form, and a later failure with the same key replaces the earlier one.
        /// Connectors the filter rejects are dropped without an entry.
        /// </summary>
        public static IEnumerable<IAPIConnector> GetAllConnectorsForMetaDataAnalysis(string baseDir, bool simulateRunningInSense, out Dictionary<string, Exception> errors)
        {
            var result = new List<IAPIConnector>();
            errors = new Dictionary<string, Exception>();
            foreach (var dir in GetAllValidConnectorFolders(Path.Combine(baseDir, CONSTS.ConnectorsSubDirectory)))
            {
                foreach (var file in GetDLLs(dir))
                {
                    var implementations = APIConnectorWrapper.GetImplementations(file);
                    // A null result aborts the whole scan, unlike per-type failures, which are
                    // only recorded.
                    if (implementations == null)
                    {
                        throw new DalnebexException("implementations null for " + file);
                    }
                    foreach (var implementation in implementations.Item2)
                    {
                        try
                        {
                            var svcs = simulateRunningInSense ? ConnectorCfg.DummyServicesSenseIntegrated : ConnectorCfg.DummyServicesStandalone;
                            var wrap = APIConnectorWrapper.Create(file, implementation, svcs, true);
                            var connector = wrap.Connector;
                            if (_connectorFilter.Allow(connector))
                            {
                                result.Add(connector);
                            }
                        }
                        catch (Exception e)
                        {
                            errors[implementation.ToString()] = e;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a read-only wrapper over the live list, so callers see later additions but
        /// cannot change the list.
        /// </summary>
        public static IList<IAPIConnectorWrapper> GetInstalledConnectors()
        {
            return _installedConnectors.AsReadOnly();
        }

        /// <summary>
        /// Reads connectors from the connectors subdirectory of the application base directory. The
        /// guard only trips once at least one connector has been added, so a run that installed
        /// nothing can be repeated.
        /// </summary>
        public static void SetInstalledConnectors(Action<string> startupLogger)
        {
            var connectorsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONSTS.ConnectorsSubDirectory);
            if (_installedConnectors.Any())
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException("Installed Connectors already populated - SetInstalledConnectors should only be called once.", typeof(DalnebexApp));
            }

            if (!Directory.Exists(connectorsDir))
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException("Directory " + connectorsDir + " does not exist.", typeof(DalnebexApp));
            }

            // Captured by the resolver below but filled only after the resolver is attached. The
            // resolver therefore searches whatever support folders exist by the time a load
            // request arrives.
            var dirsToResolveConnectorDLLsIn = new List<string>();

            ResolveEventHandler handler = (sender, e) =>
            {
                try
                {
                    var name = e.Name.Split(',')[0] + ".dll";
                    foreach (var dir in dirsToResolveConnectorDLLsIn)
                    {
                        var maybe = Path.Combine(dir, name);
                        if (File.Exists(maybe))
                        {
                            try
                            {
                                var ret = System.Reflection.Assembly.LoadFile(maybe);
                                startupLogger("Successfully resolved " + maybe);
                                return ret;
                            }
                            catch (Exception ex)
                            {
                                ex.Data.Add("maybeFile", maybe);
                                throw;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if ((ex.Data != null) && (ex.Data["maybeFile"] != null))
                    {
                        startupLogger("Error resolving " + ex.Data["maybeFile"] + " (" + e.Name + ") - (" + ex + ")");
                    }
                    else
                    {
                        startupLogger("Error resolving " + e.Name + " (" + ex + ")");
                    }
                    return null;
                }
                return null;
            };
            // Attached before any connector DLL loads so that their dependencies can resolve. It
            // is never detached, so it stays active after this method returns.
            AppDomain.CurrentDomain.AssemblyResolve += handler;

            var dllFiles = new List<string>();
            // Only DLLs directly inside each allowed folder are connector candidates. The DLLs
            // subfolder serves only for dependency resolution.
            foreach (var dir in GetAllValidConnectorFolders(connectorsDir))
            {
                var files = GetDLLs(dir);
                dllFiles.AddRange(files);
                var dllDir = Path.Combine(dir, "DLLs");
                // resolution of other DLLs required by the connector may occur from additional DLLs in the DLLs dir within the connector directory
                // if so this is handled here. newly created AssemblyResolve envents are handled by the earlier attached handler.
                if (Directory.Exists(dllDir))
                {
                    // An empty DLLs folder is logged and left out of the search list.
                    if (!GetDLLs(dllDir).Any())
                    {
                        startupLogger("No support DLLs in " + dllDir);
                    }
                    else
                    {
                        dirsToResolveConnectorDLLsIn.Add(dllDir);
                    }
                }
            }

            if (dllFiles.Count == 0)
            {
                startupLogger("No DLL (Connector) files found in " + connectorsDir);
            }

            // Every installed wrapper gets this same configuration object.
            var cfg = ConnectorCfg.DefaultServicesForInMemoryList;

            // A failure while enumerating a file skips only that file, and a failure while
            // creating one type skips only that type. One bad connector therefore never stops the
            // others from installing.
            dllFiles.ForEach(file =>
            {
                try
                {
                    foreach (var type in APIConnectorWrapper.GetImplementations(file).Item2)
                    {
                        try
                        {
                            var cw = APIConnectorWrapper.Create(file, type, cfg);
                            var c = cw.Connector;
                            if (_connectorFilter.Allow(c))
                            {
                                _installedConnectors.Add(cw);
                                startupLogger(c.ConnectorId + " found in " + file + ".");
                            }
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            // ReflectionTypeLoadException goes through the shared helper for its
                            // log text instead of its plain ToString.
                            startupLogger("Error creating connector " + type + " in file " + file + ". Error: " + APIConnectorInterfaces.Helpers.Exceptions.ReflectionTypeLoadExceptionToString(e));
                        }
                        catch (Exception e)
                        {
                            startupLogger("Error creating connector " + type + " in file " + file + ". Error: " + e);
                        }
                    }
                }
                catch (ReflectionTypeLoadException e)
                {
                    startupLogger("Error enumerating connectors in file " + file + ". Error: " + APIConnectorInterfaces.Helpers.Exceptions.ReflectionTypeLoadExceptionToString(e));
                }
                catch (Exception e)
                {
                    startupLogger("Error enumerating connectors in file " + file + ". Error: " + e);
                }
            });
        }

        /// <summary>
        /// Lazy: the folder is listed only when enumeration starts, and only top-level *.dll files
        /// are returned.
        /// </summary>
        private static IEnumerable<string> GetDLLs(string baseDir)
        {
            foreach (var file in Directory.GetFiles(baseDir, "*.dll"))
            {
                yield return file;
            }
        }

        /// <summary>
        /// Yields the full paths of immediate subfolders that the current filter accepts; deeper
        /// folders are not searched.
        /// </summary>
        private static IEnumerable<string> GetAllValidConnectorFolders(string baseDir)
        {
            foreach (var dir in Directory.GetDirectories(baseDir))
            {
                var dirInfo = new DirectoryInfo(dir);
                if(_connectorFilter.AllowByDirectory(dirInfo))
                {
                    yield return dirInfo.FullName;
                }
            }
        }
    }
}
