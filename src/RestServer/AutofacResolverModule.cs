using System;

using Autofac;

namespace TorroVo.RestServer
{
    /// <summary>
    /// This will allow us to have access to the Application singlton from other parts of the code
    /// such as the REST code
    /// </summary>
    internal class AutofacResolverModule : Autofac.Module
    {
        private readonly Application _application;

        public AutofacResolverModule(Application app)
        {
            if (app == null)
            {
                throw new ArgumentNullException("Null component for Autofac registration");
            }
            _application = app;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => _application).SingleInstance();
        }
    }
}
