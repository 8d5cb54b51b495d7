/*
 * Serves the ApiControllers of the given assemblies on one URL: an OWIN self-host with Web API
 * attribute routes and JSON answers, its controllers made by Autofac from the given modules. The
 * FluentValidation validators of the same assemblies check each action argument first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Autofac;
using Autofac.Integration.WebApi;
using FluentValidation;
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
            httpConfiguration.Filters.Add(new ValidationFilter(_config.AssembliesToScan));

            _webApp = WebApp.Start(_config.ListeningUrl, app => app.UseWebApi(httpConfiguration));
            log.Info($"REST server listening on '{_config.ListeningUrl}'");
        }

        public void Stop()
        {
            _webApp?.Dispose();
            _container?.Dispose();
            log.Info("REST server stopped");
        }

        /// <summary>
        /// Answers 400 with the validators' messages, and the action does not run, when an argument,
        /// or an element of an argument that is a collection, fails the validator of its type.
        /// </summary>
        private class ValidationFilter : ActionFilterAttribute
        {
            private readonly Dictionary<Type, IValidator> _validators;

            public ValidationFilter(IEnumerable<Assembly> assemblies)
            {
                _validators = AssemblyScanner.FindValidatorsInAssemblies(assemblies).ToDictionary(
                    x => x.InterfaceType.GetGenericArguments()[0], x => (IValidator)Activator.CreateInstance(x.ValidatorType));
            }

            public override void OnActionExecuting(HttpActionContext actionContext)
            {
                var failures = actionContext.ActionArguments.Values
                    .SelectMany(x => x is IEnumerable items && !(x is string) ? items.Cast<object>() : new[] { x })
                    .Where(x => x != null && _validators.ContainsKey(x.GetType()))
                    .SelectMany(x => _validators[x.GetType()].Validate(new ValidationContext<object>(x)).Errors)
                    .ToList();
                if (failures.Count == 0)
                    return;

                failures.ForEach(x => actionContext.ModelState.AddModelError(x.PropertyName, x.ErrorMessage));
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, actionContext.ModelState);
            }
        }
    }
}
