/*
 * Loads a connector assembly from a file path, finds the types in it that implement IAPIConnector,
 * creates the requested one and initialises it with an APIConnectorServices built from the
 * connector's cache need and the given ConnectorCfg. Whenever types are listed or created, a
 * temporary AssemblyResolve handler probes for referenced DLLs by simple name, and it is detached
 * again once that step ends. Create is the only way to get a wrapper, and it fills
 * DLLContainingConnector, Connector and ConnectorServices through instantiate.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Security.Cryptography;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces;

using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Licensing;

namespace APIConnectorEngine.Dalnebex
{
    public class APIConnectorWrapper : IAPIConnectorWrapper
    {
        private APIConnectorWrapper()
        {

        }

        /// <summary>
        /// True once instantiate has assigned Connector; a failed creation throws out of Create, so
        /// no half-built wrapper is returned.
        /// </summary>
        internal bool IsLoaded
        {
            get
            {
                return this.Connector != null;
            }
        }

        public string DLLContainingConnector { get; private set; }
        public IAPIConnector Connector { get; private set; }
        public IAPIConnectorServices ConnectorServices { get; private set; }
        public void ThrowExceptionIfNotLicensed(ILicenceManager licenceManager)
        {
            DalnebexHelpers.ThrowExceptionIfNotLicensed(licenceManager, this.Connector);
        }

        /// <summary>
        /// The returned handler probes two folders in order. Example: a request for "Foo,
        /// Version=..." from file C:\App\Connectors\X\X.dll tries C:\App\Foo.dll, then
        /// C:\App\Connectors\X\DLLs\Foo.dll, and returns null if neither exists.
        /// </summary>
        private static ResolveEventHandler buildResolver(string file)
        {
            return (s, e) =>
            {
                try
                {
                    var name = e.Name.Split(',')[0] + ".dll";
                    var fileInfo = new FileInfo(file);
                    var connectorParentDir = fileInfo.Directory;
                    // If the connector folder has fewer than two ancestors, Parent is null; the
                    // outer catch turns that exception into a null result.
                    var appBaseDir = connectorParentDir.Parent.Parent.FullName;
                    var connectorDLLDir = Path.Combine(connectorParentDir.FullName, "DLLs");
                    var dirsIn = new[] { appBaseDir, connectorDLLDir };
                    foreach (var dir in dirsIn)
                    {
                        var maybe = Path.Combine(dir, name);
                        if (File.Exists(maybe))
                        {
                            try
                            {
                                return System.Reflection.Assembly.LoadFile(maybe);
                            }
                            catch (Exception ex)
                            {
                                // The rethrow reaches the outer catch, so a DLL that exists but
                                // fails to load ends the probe with null and the second folder is
                                // not tried.
                                ex.Data.Add("maybeFile", maybe);
                                throw;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                return null;
            };
        }

        /// <summary>
        /// The finally block detaches the handler even when the action throws, so resolvers never
        /// pile up on the AppDomain.
        /// </summary>
        private static void runWithResolver(string file, bool doResolve, Action action)
        {
            if (!doResolve)
            {
                action();
                return;
            }

            ResolveEventHandler handler = buildResolver(file);

            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += handler;
                action();
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= handler;
            }
        }


        /// <summary>
        /// The connector file itself is loaded by full path. Only GetTypes runs under the resolver,
        /// because listing types is what forces its references to load. Returns null, not an empty
        /// list, when no type implements IAPIConnector.
        /// </summary>
        public static Tuple<Assembly, IEnumerable<Type>> GetImplementations(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(string.Format("{0}.{1} could not find file: {2}.", nameof(APIConnectorWrapper), nameof(GetImplementations), file));
            }
            Assembly assembly = Assembly.LoadFile(file);
            Type[] types = null;
            runWithResolver(file, true, () =>
            {
                types = assembly.GetTypes();
            });
            // The interface is matched by full name, so an IAPIConnector from a different copy of
            // the interfaces assembly still counts.
            var implementations = types.Where(t => t.GetInterface(typeof(IAPIConnector).FullName) != null);
            if (implementations.Count() == 0)
            {
                return null;
            }

            return new Tuple<Assembly, IEnumerable<Type>>(assembly, implementations);
        }

        /// <summary>
        /// With resolveReferencedDLLs set, the whole of instantiate runs under an outer resolver,
        /// so during its inner steps two identical handlers are attached at once.
        /// </summary>
        public static IAPIConnectorWrapper Create(string file, Type type, ConnectorCfg cfg, bool resolveReferencedDLLs = false)
        {
            var connector = new APIConnectorWrapper();
            if (resolveReferencedDLLs)
            {
                runWithResolver(file, true, () =>
                {
                    connector.instantiate(file, type, cfg);
                });
            }
            else
            {
                connector.instantiate(file, type, cfg);
            }
            return connector;
        }

        private void instantiate(string file, Type type, ConnectorCfg cfg)
        {
            this.DLLContainingConnector = file;

            var connectorTypesInDLL = GetImplementations(file);
            // The requested type must be one of the implementations found in the file, compared by
            // Type equality.
            if (!connectorTypesInDLL.Item2.Contains(type))
            {
                throw new DalnebexException(file + " does not contain type " + type);
            }

            runWithResolver(file, true, () =>
            {
                // CreateInstance looks the type up by full name and calls its parameterless
                // constructor.
                this.Connector = (IAPIConnector)connectorTypesInDLL.Item1.CreateInstance(type.FullName);
            });

            // The cast yields null when the connector does not implement IRequireACache. Services
            // must exist before Initialise, which receives them.
            this.ConnectorServices = new APIConnectorServices(this.Connector as IRequireACache, cfg);
            this.Connector.Initialise(ConnectorServices);
        }
    }
}
