/*
 * Starts and stops the embedded REST host that serves this assembly's controllers at the
 * configured listening URL, giving them the Application instance through Autofac.
 */
using System.Threading.Tasks;

using RestServer;
using TorroVo.Config;

namespace TorroVo.RestServer
{
    class RestServer
    {
        private readonly Application _application;
        private RestServerHost _restServer;

        public RestServer(Application application)
        {
            _application = application;
        }

        public Task StartAsync()
        {
            // Scanning the executing assembly lets the host find controllers defined here. The
            // Autofac module registers the shared Application as a singleton for them.
            RestServerConfig config = new RestServerConfig
            {
                ListeningUrl = AppConfig.Instance.SystemConfig.restServerListeningUrl,
                AssembliesToScan = new[] { System.Reflection.Assembly.GetExecutingAssembly() },
                AutofacModules = new Autofac.Module[] { new AutofacResolverModule(_application) }
            };

            _restServer = new RestServerHost(config);
            _restServer.Start();

            return Task.FromResult(true);
        }

        public Task StopAsync()
        {
            // Calling Stop before Start does nothing.
            if (_restServer != null)
            {
                _restServer.Stop();
            }

            return Task.FromResult(true);
        }
    }
}
