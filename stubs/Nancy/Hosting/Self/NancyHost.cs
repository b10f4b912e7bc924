// Stands in for Nancy.Hosting.Self's NancyHost (Nancy is not served by the registry): listens on
// the base URIs with HttpListener and hands each request to the bootstrapper's engine.
using System;
using System.Net;
using System.Threading;
using Nancy.Bootstrapper;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly INancyBootstrapper _bootstrapper;
        private readonly HostConfiguration _configuration;
        private readonly Uri[] _baseUris;
        private HttpListener _listener;

        public NancyHost(INancyBootstrapper bootstrapper, HostConfiguration configuration, params Uri[] baseUris)
        {
            _bootstrapper = bootstrapper;
            _configuration = configuration ?? new HostConfiguration();
            _baseUris = baseUris;
        }

        /// <summary>
        /// Throws (HttpListenerException) when a base URI cannot be listened on, e.g. its port is taken.
        /// </summary>
        public void Start()
        {
            _bootstrapper.Initialise();
            var engine = _bootstrapper.GetEngine();
            var listener = new HttpListener { AuthenticationSchemes = _configuration.AuthenticationScheme };
            foreach (var uri in _baseUris)
            {
                var host = _configuration.RewriteLocalhost && uri.Host == "localhost" ? "+" : uri.Host;
                listener.Prefixes.Add($"{uri.Scheme}://{host}:{uri.Port}{uri.AbsolutePath.TrimEnd('/')}/");
            }
            listener.Start();
            _listener = listener;
            new Thread(() => Listen(listener, engine)) { IsBackground = true, Name = nameof(NancyHost) }.Start();
        }

        private void Listen(HttpListener listener, INancyEngine engine)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(engine, context));
            }
        }

        private void Handle(INancyEngine engine, HttpListenerContext context)
        {
            try
            {
                engine.HandleRequest(context);
            }
            catch (Exception ex)
            {
                _configuration.UnhandledExceptionCallback(ex);
                try
                {
                    context.Response.StatusCode = 500;
                }
                catch (Exception)
                {
                    // the headers have already been sent
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // the client has gone
                }
            }
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        public void Dispose() => Stop();
    }
}
