/*
 * Builds one Autofac container and resolves service interfaces from it. ServiceManage maps each
 * interface to its MSSql or Cache implementation and then builds the container.
 * Services.GetService resolves straight from that root container, with no per-request scope.
 */
using Autofac;

namespace MyWeb.BLL
{
    public class Services
    {
        /// <summary>
        /// As a static readonly field, it is created before the first use of Services and shared by
        /// every caller in the AppDomain.
        /// </summary>
        private static readonly ServiceManage ServiceManage = new ServiceManage();
        public static T GetService<T>()
        {
            return ServiceManage.GetService<T>();
        }
    }

    /// <summary>
    /// 服务管理类
    /// </summary>
    public class ServiceManage
    {
        private readonly IContainer _container;

        public ServiceManage()
        {
            var builder = new ContainerBuilder();
            RegisterServices(builder);
            _container = builder.Build();
        }

        public void RegisterServices(ContainerBuilder builder)
        {
            // InstancePerLifetimeScope resolved from the root container gives one instance per
            // registration for the container's whole lifetime. Each service, and the data provider
            // it receives, is therefore shared across requests.
            builder.RegisterType<MSSql.ArticleService>().As<IArticleService>().InstancePerLifetimeScope();
            builder.RegisterType<Cache.ArticleCacheService>().As<IArticleCacheService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.BaseService>().As<IBaseService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.NavService>().As<INavService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.UserService>().As<IUserService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.FriendLinkService>().As<IFriendLinkService>().InstancePerLifetimeScope();
            builder.RegisterType<Cache.WebConfigCacheService>().As<IWebConfigCacheService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.WebConfigService>().As<IWebConfigService>().InstancePerLifetimeScope();
            // ArticleService, NavService and the other services that take an IDataProvider receive
            // this SqlServerDataProvider.
            builder.RegisterType<DAL.SqlServerDataProvider>().As<DAL.IDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.FlashImageService>().As<IFlashImageService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.MenuService>().As<IMenuService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.AdvertisementService>().As<IAdvertisementService>().InstancePerLifetimeScope();
            builder.RegisterType<MSSql.PostService>().As<IPostService>().InstancePerLifetimeScope();
            builder.RegisterType<Cache.AdvertisementCacheService>().As<IAdvertisementCacheService>().InstancePerLifetimeScope();
        }

        public T GetService<T>()
        {
            // Autofac throws a resolution exception for any type not registered in
            // RegisterServices.
            return _container.Resolve<T>();
        }
    }
}
