/*
 * Contract for user messages: create one Message for several user IDs, query, mark read, delete,
 * and count a user's unread messages.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.Service
{
    public interface IMessageService
    {
        IEnumerable<UserMessageModel> Query(UserMessageQuery query);

        void Create(Message item, int[] userIds);

        UserMessageModel Query(int id);

        void DeleteUserMessage(int userId, int? id);

        void Read(int userId, int? id);

        int GetUnreadMessageCount(int userId);
    }
}
