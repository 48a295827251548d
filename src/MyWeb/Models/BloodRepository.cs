/*
 * Reads and writes events, users and comments through one data context, cx, which lives as long as
 * the repository. Each write method adds or changes entities and then calls SaveChanges at once,
 * so every call commits its own change. User lookups pair the username with an email or a password
 * and return the first match, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net.Mail;

using System.Xml.Serialization;

namespace MyWeb.Models
{
    public class BloodRepository : IBloodRepository
    {
        public DBEntities cx = new DBEntities();

        public List<Event> GetEvents()
        {
            return cx.Events.ToList();
                       

        }

        public bool saveEvent(Event e)
        {
            cx.Events.Add(e);
            cx.SaveChanges();

            return true;
        }

        public bool DeleteUser(User u)
        {
            // Both username and email must match. If no user matches, nothing is removed and the
            // method returns false.
            User c = cx.Users.Where(x => x.username.Equals(u.username) && x.Email.Equals(u.Email)).FirstOrDefault();
            if (c == null) return false;
            cx.Users.Remove(c);
            cx.SaveChanges();
            return true;
        }

       
        public bool AddUser(User u)
        {
            cx.Users.Add(u);
            cx.SaveChanges();
            return true;
        }

        public string login(String username, String password)
        {

            // Returns only the matched user's Type, or null when no user has this username and
            // password pair.
            return cx.Users.Where(x => x.username.Equals(username) && x.Password.Equals(password)).Select(x => x.Type).FirstOrDefault();
        }

        public string GetPassword(string username, string email)
        {
            return cx.Users.Where(x => x.username.Equals(username) && x.Email.Equals(email)).Select(x => x.Password).FirstOrDefault();

        }

        public bool AddComment(Comment c)
        {
            cx.Comments.Add(c);
            cx.SaveChanges();
            return true;
        }
        public List<User> SearchByBlood(string q)
        {
             // Contains is a substring test, so a short q matches every Blood value that includes
             // it.
             return cx.Users.Where(x => x.Blood.Contains(q)  ).ToList();
           
        }
        public List<User> Search(string q)
        {
            // A user is returned when q occurs in any of these five fields. Where clause filters,
            // so a user appears once even when several fields match.
            return cx.Users.Where(x => x.Blood.Contains(q) || x.username.Contains(q) || x.FullName.Contains(q) || x.Email.Contains(q) || x.Cell.Contains(q)).ToList();

        }
        public bool setPassword(String old , String newp,String user)
        {
            // An unknown user, or an old password that differs from the stored one, leaves the
            // record unchanged and returns false.
            User c = cx.Users.Where(x => x.username.Equals(user) ).FirstOrDefault();
            if (c != null)
            {
                if (old.Equals(c.Password))
                {
                    c.Password = newp;
                    cx.SaveChanges();
                    return true;

                }
                
            }
            return false;
        }

        public User GetProfile(string user)
        {
            // Returns null for an unknown username.
            return cx.Users.Where(x => x.username.Equals(user)).FirstOrDefault();
        }

    }
}
