/*
 * Post and comment operations run against IDataProvider. Queries and deletes pass their query
 * objects straight through, while the two counters on the posts table are kept with direct SQL
 * updates.
 */
using MyWeb.DAL;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL.MSSql
{
    public class PostService : IPostService
    {
        readonly IDataProvider _database;

        public PostService(IDataProvider db)
        {
            _database = db;
        }


        /// <summary>
        /// The count is recomputed from postcomments rows with isdelete=0 rather than incremented.
        /// Calling it again after an add or a soft delete therefore gives the same total.
        /// </summary>
        public void CountCommentQuantity(int id)
        {
            _database.Execute("update posts set commentquantity =(select count(1) from postcomments where postid=@id and isdelete=0) where id=@id"
                , new { id }
            );
        }

        public void Delete(PostQuery query)
        {
            _database.Delete<Post>(query);
        }

        public void Delete(PostCommentQuery query)
        {
            _database.Delete<PostComment>(query);
        }

        public IEnumerable<Post> Query(PostQuery query)
        {
            return _database.Query<Post>(query);
        }

        public IEnumerable<PostComment> Query(PostCommentQuery query)
        {
            return _database.Query<PostComment>(query);
        }


        /// <summary>
        /// Adds one to ReadQuantity inside the database and sets LastModifyTime to the server's
        /// getdate(), so the row does not need to be read first.
        /// </summary>
        public void Read(int id)
        {
            _database.Execute("update posts set ReadQuantity=ReadQuantity+1,LastModifyTime=getdate() where id=@id"
                 , new { id }
            );
        }
    }
}
