/*
 * Declares friend-link querying and deletion, both driven by the same FriendLinkQuery filter type.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IFriendLinkService
    {
        IEnumerable<FriendLink> Query(FriendLinkQuery query);

        void Delete(FriendLinkQuery query);
    }
}
