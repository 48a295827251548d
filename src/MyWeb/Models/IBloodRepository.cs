/*
 * Contract that BloodRepository implements: listing and saving events, adding and deleting users,
 * login, password lookup and change, saving comments, and searching users. In BloodRepository, the
 * lookups return null when nothing matches.
 */
using System.Collections.Generic;


namespace MyWeb.Models
{
    public interface IBloodRepository
    {
        List<Event> GetEvents();
        bool saveEvent(Event e);
        bool DeleteUser(User u);
        bool AddUser(User u);
        string login(string username, string password);
        string GetPassword(string username, string email);
        bool AddComment(Comment c);
        List<User> SearchByBlood(string q);
        List<User> Search(string q);
        bool setPassword(string old, string newp, string user);
        User GetProfile(string user);

    }
}
