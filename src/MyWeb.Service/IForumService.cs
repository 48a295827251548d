using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;
using SimpleSql;

namespace MyWeb.Service
{
    public interface IForumService
    {


        void UpdateForumManagersAsync(string forumManagerUserIds, int forumId, int CreateUserId);
        void CreateForumManagersAsync(string forumManagerUserIds, int forumId, int CreateUserId);

        List<User> GetForumManagers(int? forumId);
    }
}
