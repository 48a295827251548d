/*
 * Contract for managing a forum's manager users; manager user IDs come as one string, and
 * GetForumManagers returns User records.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;
using SimpleSql;

namespace MyWeb.Service
{
    public interface IForumService
    {


        void UpdateForumManagers(string forumManagerUserIds, int forumId, int CreateUserId);
        void CreateForumManagers(string forumManagerUserIds, int forumId, int CreateUserId);

        List<User> GetForumManagers(int? forumId);
    }
}
