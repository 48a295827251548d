/*
 * Declares post and post-comment queries and deletes, with the overload chosen by the query type.
 * It also has per-post Read and CountCommentQuantity calls keyed by an integer id.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IPostService
    {
        IEnumerable<Post> Query(PostQuery query);
        IEnumerable<PostComment> Query(PostCommentQuery query);
        
        void Delete(PostQuery query);
        void Delete(PostCommentQuery query);
        void Read(int id);
        void CountCommentQuantity(int id);
    }
}
