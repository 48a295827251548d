using System.Data.Entity;

namespace MyWeb.Models
{
    /// <summary>
    /// 献血页面的数据库（连接字符串DBEntities），表结构由脚本创建
    /// </summary>
    public class DBEntities : DbContext
    {
        static DBEntities()
        {
            System.Data.Entity.Database.SetInitializer<DBEntities>(null);
        }

        public DBEntities()
            : base("name=DBEntities")
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Event> Events { get; set; }
        public DbSet<Comment> Comments { get; set; }
    }
}
