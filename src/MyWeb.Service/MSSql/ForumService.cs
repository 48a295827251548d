/*
 * Maintains the ordered list of manager users for each forum. Managers come in as a
 * comma-separated string of user ids. CreateForumManagers inserts them for a forum,
 * UpdateForumManagers reconciles that list against the stored rows, and GetForumManagers reads
 * them back as users ordered by their Sort position. Writes go through IBaseService, while the
 * joined read uses IDataProvider directly.
 */
using MyWeb.Models.Database;
using SimpleSql;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MyWeb.Service.MSSql
{
    public class ForumService : IForumService
    {
        protected IBaseService _baseService;
        private readonly IDataProvider _database;
        public ForumService(IBaseService baseService,IDataProvider db)
        {
            _baseService = baseService;
            _database = db;
        }

        public void CreateForumManagers(string forumManagerUserIds, int forumId, int CreateUserId)
        {
            if (!string.IsNullOrWhiteSpace(forumManagerUserIds))
            {
                var userIds = forumManagerUserIds.Split(',');
                // Sort counts only ids that parse, so "3,x,5" stores user 3 with Sort 1 and user 5
                // with Sort 2.
                int k = 0;
                foreach (var userId in userIds)
                {
                    int id;
                    if (int.TryParse(userId, out id))
                    {
                        k++;
                        var forumManager = new ForumManager()
                        {
                            CreateUserId = CreateUserId,
                            ForumId = forumId,
                            UserId = int.Parse(userId),
                            Sort = k
                        };
                        _baseService.Create(forumManager);
                    }
                }
            }
        }

        public List<User> GetForumManagers(int? forumId)
        {
            // A null forum id returns an empty list without running a query.
            if (!forumId.HasValue)
            {
                return new List<User>();
            }
            return _database.Query<User>("select users.* from forummanagers inner join users on forummanagers.userid=users.id where forummanagers.forumid=@forumId order by forummanagers.sort asc", new { forumId });
        }

        public void UpdateForumManagers(string forumManagerUserIds, int forumId, int CreateUserId)
        {
            // Null or blank input leaves this array empty, so nothing is inserted or updated and
            // every existing manager of the forum is deleted below.
            var userIds = new string[] { };
            if (!string.IsNullOrWhiteSpace(forumManagerUserIds))
            {
                userIds = forumManagerUserIds.Split(',');
            }

            var inputIds = new List<int?>();
            foreach (string userId in userIds)
            {
                int id;
                if (int.TryParse(userId, out id))
                {
                    inputIds.Add(id);
                }
            }

            var olddatas = _baseService.Query<ForumManager>(new ForumManagerQuery()
            {
                ForumId = forumId,
            });

            // Stored managers whose user id is absent from the new list; they are deleted after
            // the inserts and updates.
            var deleteDatas = olddatas.Where(x => !inputIds.Contains(x.UserId));

            if (inputIds.Any())
            {
                var k = 0;
                // The position in inputIds becomes Sort. For input "7,4" with user 4 already
                // stored, user 7 is inserted with Sort 1 and user 4's row is updated to Sort 2,
                // keeping its id and creation data.
                foreach (var id in inputIds)
                {
                    k++;
                    var olddata = olddatas.FirstOrDefault(x => x.UserId == id);
                    if (olddata != null)
                    {
                        olddata.Sort = k;
                        olddata.LastModifyTime = DateTime.Now;
                        // The anonymous object limits the update to this row's Id.
                        _baseService.Update(olddata, new { olddata.Id });
                    }
                    else
                    {
                        var newdata = new ForumManager()
                        {
                            CreateUserId = CreateUserId,
                            UserId = id,
                            ForumId = forumId,
                            Sort = k
                        };
                        _baseService.Create(newdata);
                    }
                }
            }
            if (deleteDatas.Any())
            {
                var deleteIds = deleteDatas.Select(x => x.Id).ToArray();
                _baseService.Delete<ForumManager>(new ForumManagerQuery()
                {
                    Ids = deleteIds
                });
            }
        }
    }
}
