// Stands in for Nancy.Hosting.Self's HostConfiguration and UrlReservations (Nancy is not served
// by the registry), with the members the web host sets.
using System;
using System.Net;

namespace Nancy.Hosting.Self
{
    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; set; } = new UrlReservations();

        /// <summary>
        /// Listen on every host name rather than on localhost only.
        /// </summary>
        public bool RewriteLocalhost { get; set; } = true;

        public AuthenticationSchemes AuthenticationScheme { get; set; } = AuthenticationSchemes.Anonymous;

        /// <summary>
        /// Called with what a request's handler threw; the request is then answered with 500.
        /// </summary>
        public Action<Exception> UnhandledExceptionCallback { get; set; } = ex => Console.Error.WriteLine(ex);
    }

    /// <summary>
    /// Windows asks a URL reservation (netsh http add urlacl) of a user who listens without admin
    /// rights. Mono's HttpListener needs none, so these values are kept and not acted on.
    /// </summary>
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
        public string User { get; set; }
    }
}
