/*
 * Builds one Autofac container per process, held in a static ServiceManage, and resolves services
 * from it through Services.GetService<T>. The constructor registers every
 * interface-to-implementation pair before calling Build, since registrations cannot be added to
 * the built container.
 */
using Autofac;
using MyWeb.Models;
using MyWeb.Service.Cache;
using MyWeb.Service.MSSql;
using SimpleSql;

namespace MyWeb.Service
{
    public class Services
    {
        /// <summary>
        /// Static initialization builds the container the first time Services is used.
        /// </summary>
        private static readonly ServiceManage ServiceManage = new ServiceManage();

        public static T GetService<T>()
        {
            return ServiceManage.GetService<T>();
        }
    }

    public class ServiceManage
    {
        private readonly IContainer _container;

        public ServiceManage()
        {
            var builder = new ContainerBuilder();
            this.RegisterServices(builder);

            _container = builder.Build();
        }

        public void RegisterServices(ContainerBuilder builder)
        {
            // Every type is InstancePerLifetimeScope, but resolving from the root container with
            // no child scope shares one instance per type for the container's whole life.
            builder.RegisterType<ArticleService>().As<IArticleService>().InstancePerLifetimeScope();
            builder.RegisterType<ArticleCacheService>().As<IArticleCacheService>().InstancePerLifetimeScope();
            builder.RegisterType<BaseService>().As<IBaseService>().InstancePerLifetimeScope();
            builder.RegisterType<NavCacheService>().As<INavCacheService>().InstancePerLifetimeScope();
            builder.RegisterType<UserService>().As<IUserService>().InstancePerLifetimeScope();
            builder.RegisterType<WebConfigCacheService>().As<IWebConfigCacheService>().InstancePerLifetimeScope();
            // SqlServerDataProvider backs IDataProvider, which ArticleService receives through its
            // constructor.
            builder.RegisterType<SqlServerDataProvider>().As<IDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<PostService>().As<IPostService>().InstancePerLifetimeScope();
            builder.RegisterType<AdvertisementCacheService>().As<IAdvertisementCacheService>().InstancePerLifetimeScope();
            builder.RegisterType<MessageService>().As<IMessageService>().InstancePerLifetimeScope();
            builder.RegisterType<LogService>().As<ILogService>().InstancePerLifetimeScope();
            builder.RegisterType<FavoriteService>().As<IFavoriteService>().InstancePerLifetimeScope();
            builder.RegisterType<BehaviorService>().As<IBehaviorService>().InstancePerLifetimeScope();
            builder.RegisterType<PostCacheService>().As<IPostCacheService>().InstancePerLifetimeScope();
            builder.RegisterType<ForumService>().As<IForumService>().InstancePerLifetimeScope();
        }

        public T GetService<T>()
        {
            // Resolve throws if T was not registered in RegisterServices.
            return _container.Resolve<T>();
        }
    }
}
