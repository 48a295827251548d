using MyWeb.Models.Database;
using SimpleSql;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyWeb.Service.MSSql
{
    /// <summary>
    /// Delivery is lazy: a UserMessage row per user and message is created when the user's messages
    /// are read or counted, not when the message is sent.
    /// </summary>
    public class MessageService : IMessageService
    {
        private readonly IDataProvider _database;

        public MessageService(IDataProvider db)
        {
            _database = db;
        }

        /// <summary>
        /// The message is inserted before the recipient rows, which take item.Id from it.
        /// Recipients are stored only for private messages; for public ones userIds is ignored and
        /// may be null.
        /// </summary>
        public void Create(Message item, int[] userIds)
        {
            _database.Insert(item);
            if (item.Type == EnumMessageType.Private)
            {
                if (userIds != null)
                {
                    foreach (var userId in userIds)
                    {
                        var msg = new MessageUser()
                        {
                            MessageId = item.Id,
                            UserId = userId
                        };
                        _database.Insert(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Soft delete: matching rows are flagged with IsDelete and updated, not removed.
        /// </summary>
        public void DeleteUserMessage(int userId, int? id)
        {
            var msgs = _database.Query<UserMessage>(new UserMessageQuery()
            {
                Id = id,
                UserId = userId
            });
            foreach (var item in msgs)
            {
                item.IsDelete = true;
                _database.Update(item);
            }
        }

        /// <summary>
        /// Without a user id this returns an empty result and never touches the database. Pending
        /// messages are materialized first so they appear in this result. A UserMessage whose
        /// Message row is missing is dropped.
        /// </summary>
        public IEnumerable<UserMessageModel> Query(UserMessageQuery query)
        {
            if (!query.UserId.HasValue)
            {
                return new UserMessageModel[] { };
            }

            CheckNewMessages(query.UserId.Value);

            var userMessages = _database.Query<UserMessage>(query);
            var messages = _database.Query<Message>(new MessageQuery() { Ids = userMessages.Select(x => x.MessageId).ToArray() });
            var list = new List<UserMessageModel>();
            foreach (var item in userMessages)
            {

                var tmpMessage = messages.FirstOrDefault(x => x.Id == item.MessageId);
                if (tmpMessage != null)
                {
                    list.Add(new UserMessageModel
                    {
                        Id = item.Id,
                        UserId = item.UserId,
                        IsRead = item.IsRead,
                        Message = tmpMessage
                    });
                }
            }
            return list;
        }
        /// <summary>
        /// High-water mark: only messages with an id above the MessageId of the user's newest
        /// UserMessage row are added. With no rows yet, messages created at or after the user's
        /// CreateTime are used, so earlier messages are never delivered. Unknown users get nothing.
        /// </summary>
        private void CheckNewMessages(int userId)
        {
            var newMessages = new List<Message>();
            var lastUserMessage = _database.Query<UserMessage>("select top 1 * from usermessages where userid=@userId order by id desc", new { userId }).FirstOrDefault();
            if (lastUserMessage != null)
            {
                // Deleted messages are never delivered, on either path.
                var publicMessages = _database.Query<Message>("select * from messages where id>@id and type=@type and isdelete=0", new { id = lastUserMessage.MessageId, type = EnumMessageType.Public });

                var privateMessages = _database.Query<Message>("select t1.* from messages t1 inner join messageusers t2 on t1.id=t2.messageid where t1.id>@id and t1.type=@type and t1.isdelete=0 and t2.userid=@userId", new { id = lastUserMessage.MessageId, type = EnumMessageType.Private, userId });

                // Inserting in message-id order keeps the newest UserMessage row pointing at the
                // highest message id, which the high-water mark above relies on.
                newMessages = publicMessages.Union(privateMessages).OrderBy(x => x.Id).ToList();
            }
            else
            {
                var user = _database.QueryById<User>(userId);
                if (user != null)
                {
                    var publicMessages = _database.Query<Message>("select * from messages where createtime>=@createTime and type=@type and isdelete=0", new { createTime = user.CreateTime, type = EnumMessageType.Public });

                    var privateMessages = _database.Query<Message>("select t1.* from messages t1 inner join messageusers t2 on t1.id=t2.messageid where t1.createtime>=@createTime and t1.type=@type and t1.isdelete=0 and t2.userid=@userId", new { createTime=user.CreateTime, type = EnumMessageType.Private, userId });

                    newMessages = publicMessages.Union(privateMessages).OrderBy(x => x.Id).ToList();
                }
            }

            if (newMessages.Any())
            {
                foreach (var message in newMessages)
                {
                    var msg = new UserMessage() { MessageId = message.Id, UserId = userId };
                    _database.Insert(msg);
                }
            }
        }

        /// <summary>
        /// Returns null when either the UserMessage or its Message is missing.
        /// </summary>
        public UserMessageModel Query(int id)
        {
            var userMessage = _database.Query<UserMessage>(new UserMessageQuery()
            {
                Id = id,
            }).FirstOrDefault();
            UserMessageModel result = null;
            if (userMessage != null)
            {
                var message = _database.Query<Message>(new MessageQuery()
                {
                    Id = userMessage.MessageId,
                }).FirstOrDefault();
                if (message != null)
                {
                    result = new UserMessageModel()
                    {
                        Id = userMessage.Id,
                        UserId = userMessage.UserId,
                        IsRead = userMessage.IsRead,
                        Message = message
                    };
                }
            }
            return result;
        }

        /// <summary>
        /// Only rows still unread are loaded and flipped.
        /// </summary>
        public void Read(int userId, int? id)
        {
            var userMessages = _database.Query<UserMessage>(new UserMessageQuery()
            {
                Id = id,
                UserId = userId,
                IsRead = false
            });
            foreach (var item in userMessages)
            {
                item.IsRead = true;
                _database.Update(item);
            }
        }

        public int GetUnreadMessageCount(int userId)
        {
            CheckNewMessages(userId);
            // Counted after CheckNewMessages so newly arrived messages count as unread;
            // soft-deleted rows are not counted.
            return _database.ExecuteScalar<int>("select count(1) from UserMessages where UserId=@userId and IsRead=0 and IsDelete=0", new { userId });
        }
    }
}
