using System.Reflection;

namespace RestServer
{
    public class RestServerConfig
    {
        /// <summary>
        /// For example "http://127.0.0.1:9999/".
        /// </summary>
        public string ListeningUrl { get; set; }

        /// <summary>
        /// Assemblies whose ApiControllers are served.
        /// </summary>
        public Assembly[] AssembliesToScan { get; set; }

        /// <summary>
        /// Registrations the controllers' constructors need.
        /// </summary>
        public Autofac.Module[] AutofacModules { get; set; }
    }
}
