// Stands in for Nancy's bootstrapper, engine and module types (Nancy is not served by the
// registry): a bootstrapper lists its modules, and its engine hands each request to the module
// whose path the request lies under. Requests are HttpListener's own, as NancyHost receives them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Nancy.Bootstrapper;

namespace Nancy.Bootstrapper
{
    /// <summary>
    /// What NancyHost serves: Initialise is called once when the host starts.
    /// </summary>
    public interface INancyBootstrapper : IDisposable
    {
        void Initialise();
        INancyEngine GetEngine();
    }
}

namespace Nancy
{
    public interface INancyEngine
    {
        void HandleRequest(HttpListenerContext context);
    }

    /// <summary>
    /// Answers the requests under ModulePath (e.g. "/web" takes /web, /web/ and /web/x).
    /// </summary>
    public abstract class NancyModule
    {
        protected NancyModule(string modulePath)
        {
            ModulePath = (modulePath ?? "").TrimEnd('/');
        }

        public string ModulePath { get; }

        /// <summary>
        /// path is what follows ModulePath in the request's path: "", "/" or "/x".
        /// </summary>
        public abstract void Handle(string path, HttpListenerContext context);
    }

    /// <summary>
    /// Hands a request to the first module whose path it lies under; 404 when there is none.
    /// </summary>
    public abstract class DefaultNancyBootstrapper : INancyBootstrapper, INancyEngine
    {
        private IList<NancyModule> _modules = new List<NancyModule>();

        protected abstract IEnumerable<NancyModule> GetModules();

        public void Initialise() => _modules = GetModules().ToList();

        public INancyEngine GetEngine() => this;

        public void HandleRequest(HttpListenerContext context)
        {
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            var module = _modules.FirstOrDefault(m => path.Equals(m.ModulePath, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(m.ModulePath + "/", StringComparison.OrdinalIgnoreCase));
            if (module == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            module.Handle(path.Substring(module.ModulePath.Length), context);
        }

        public virtual void Dispose()
        {
        }
    }
}
