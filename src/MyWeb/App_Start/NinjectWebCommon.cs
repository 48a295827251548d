/*
 * Sets up Ninject dependency injection for the web application. The WebActivator attributes run
 * Start before the application starts and Stop at shutdown. Start registers the per-request and
 * Ninject HTTP modules, then hands CreateKernel to the shared bootstrapper. CreateKernel builds a
 * StandardKernel, adds the infrastructure bindings that Ninject.Web.Common uses, and calls
 * RegisterServices to bind the application's own interfaces. Most of those interfaces are
 * forwarded to Services.GetService.
 */
using System;
using System.Web;
using System.Web.Http;

using Microsoft.Web.Infrastructure.DynamicModuleHelper;

using Ninject;
using Ninject.Web.Common;
using MyWeb.Models;
using MyWeb.Service;
[assembly: WebActivator.PreApplicationStartMethod(typeof(MyWeb.App_Start.NinjectWebCommon), "Start")]
[assembly: WebActivator.ApplicationShutdownMethodAttribute(typeof(MyWeb.App_Start.NinjectWebCommon), "Stop")]

namespace MyWeb.App_Start
{
    public static class NinjectWebCommon
    {
        /// <summary>
        /// Start and Stop share this single static bootstrapper, so ShutDown acts on the kernel
        /// that Initialize set up.
        /// </summary>
        private static readonly Bootstrapper bootstrapper = new Bootstrapper();

        /// <summary>
        /// Starts the application
        /// </summary>
        public static void Start()
        {
            // The modules are registered dynamically, which needs no entries in configuration.
            // This works only because Start runs before the application starts.
            DynamicModuleUtility.RegisterModule(typeof(OnePerRequestHttpModule));
            DynamicModuleUtility.RegisterModule(typeof(NinjectHttpModule));
            // Initialize calls CreateKernel to build the kernel the application will use.
            bootstrapper.Initialize(CreateKernel);
        }
        
        /// <summary>
        /// Stops the application.
        /// </summary>
        public static void Stop()
        {
            bootstrapper.ShutDown();
        }
        
        /// <summary>
        /// Creates the kernel that will manage your application.
        /// </summary>
        /// <returns>The created kernel.</returns>
        private static IKernel CreateKernel()
        {
            StandardKernel k = new StandardKernel();
            // Lets components ask for a Func<IKernel>. Each call of that delegate reads the Kernel
            // property of a new Bootstrapper rather than capturing k.
            k.Bind<Func<IKernel>>().ToMethod(ctx => () => new Bootstrapper().Kernel);
            // Registers HttpApplicationInitializationHttpModule as an IHttpModule binding for the
            // Ninject web infrastructure to resolve.
            k.Bind<IHttpModule>().To<HttpApplicationInitializationHttpModule>();
            // Application bindings are added after the infrastructure bindings, and the kernel
            // goes back to the bootstrapper fully configured.
            RegisterServices(k);
            return k;
        }

        /// <summary>
        /// Load your modules or register your services here!
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        private static void RegisterServices(IKernel kernel)
        {
            // This is the only binding to a concrete class. With no scope given, Ninject creates a
            // new BloodRepository for each resolution, so each HomeController instance gets its
            // own.
            kernel.Bind<IBloodRepository>().To<BloodRepository>();
            // Ninject does not build these interfaces itself. Each resolution runs the lambda and
            // injects whatever Services.GetService returns for that interface, so their lifetime
            // is decided there.
            kernel.Bind<IAdvertisementCacheService>().ToMethod(ctx => Services.GetService<IAdvertisementCacheService>());
            kernel.Bind<IArticleCacheService>().ToMethod(ctx => Services.GetService<IArticleCacheService>());
            kernel.Bind<IArticleService>().ToMethod(ctx => Services.GetService<IArticleService>());
            kernel.Bind<IBaseService>().ToMethod(ctx => Services.GetService<IBaseService>());
            kernel.Bind<IBehaviorService>().ToMethod(ctx => Services.GetService<IBehaviorService>());
            kernel.Bind<IFavoriteService>().ToMethod(ctx => Services.GetService<IFavoriteService>());
            kernel.Bind<IForumService>().ToMethod(ctx => Services.GetService<IForumService>());
            kernel.Bind<ILogService>().ToMethod(ctx => Services.GetService<ILogService>());
            kernel.Bind<IMessageService>().ToMethod(ctx => Services.GetService<IMessageService>());
            kernel.Bind<INavCacheService>().ToMethod(ctx => Services.GetService<INavCacheService>());
            kernel.Bind<IPostCacheService>().ToMethod(ctx => Services.GetService<IPostCacheService>());
            kernel.Bind<IPostService>().ToMethod(ctx => Services.GetService<IPostService>());
            kernel.Bind<IUserService>().ToMethod(ctx => Services.GetService<IUserService>());
            kernel.Bind<IWebConfigCacheService>().ToMethod(ctx => Services.GetService<IWebConfigCacheService>());
        }        
    }
}
