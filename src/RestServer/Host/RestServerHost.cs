/*
 * Serves the ApiControllers of the given assemblies on one URL: an OWIN self-host with Web API
 * attribute routes and JSON answers, its controllers made by Autofac from the given modules.
 */
using System;
using System.Web.Http;
using Autofac;
using Autofac.Integration.WebApi;
using Microsoft.Owin.Hosting;
using NLog;
using Owin;

namespace RestServer
{
    public class RestServerHost
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly RestServerConfig _config;
        private IContainer _container;
        private IDisposable _webApp;

        public RestServerHost(RestServerConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public void Start()
        {
            var builder = new ContainerBuilder();
            builder.RegisterApiControllers(_config.AssembliesToScan);
            foreach (var module in _config.AutofacModules)
            {
                builder.RegisterModule(module);
            }
            _container = builder.Build();

            var httpConfiguration = new HttpConfiguration();
            httpConfiguration.MapHttpAttributeRoutes();
            httpConfiguration.Formatters.Remove(httpConfiguration.Formatters.XmlFormatter);
            httpConfiguration.DependencyResolver = new AutofacWebApiDependencyResolver(_container);

            _webApp = WebApp.Start(_config.ListeningUrl, app => app.UseWebApi(httpConfiguration));
            log.Info($"REST server listening on '{_config.ListeningUrl}'");
        }

        public void Stop()
        {
            _webApp?.Dispose();
            _container?.Dispose();
            log.Info("REST server stopped");
        }
    }
}
