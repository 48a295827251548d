/*
 * Serves a blood-group site's pages and request endpoints: login and signup, profile and password
 * changes, event announcements, feedback, donor search and blood-request emails. Access rests on
 * session state. Login stores the user id under "user" and the type returned by the repository
 * under "type". Actions that need a login check "user" for null, and admin actions also require
 * "type" to contain "admin". Page actions either return their view or fall back to Index with a
 * ViewBag message, while string and JsonResult actions reply with text or JSON directly. Data goes
 * through the injected IBloodRepository, except in Delete and UpdateProfile, which open their own
 * DBEntities context.
 */
using MyWeb.Models;
using PagedList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net.Mail;

namespace MyWeb.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Supplied by the container through the constructor; every repository-backed action uses
        /// this one instance.
        /// </summary>
        IBloodRepository bloodrepository;
        public HomeController(IBloodRepository repository)
        {
            this.bloodrepository = repository;
        }

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Lists events newest Id first, three per page, with a 1-based page number. With seven
        /// events, page 1 shows the three highest Ids, page 2 the next three and page 3 the last
        /// one.
        /// </summary>
        public ActionResult Dashboard(int page = 1)
        {
            // Guarded pages render Index with a message instead of redirecting, and the same null
            // check recurs in every action that needs a login.
            if (Session["user"] == null)
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            List<Event> events = bloodrepository.GetEvents();
            return View(events.OrderByDescending(p => p.Id).ToPagedList(page, 3));
        }
        public ActionResult Announcement()
        {
            // Session["type"] is read only after Session["user"] is known to be non-null, because
            // the || short-circuits. The test is a substring match, so any type containing "admin"
            // passes.
            if (Session["user"] == null || !((Session["type"]).ToString()).Contains("admin"))
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }  
            return View();
        }
        /// <summary>
        /// Adds an event built from the date and comments request fields and records the logged-in
        /// admin as its author. It replies with a status string, not a view.
        /// </summary>
        public string makeAnnouncement()
        {
            if (Session["user"] == null || !((Session["type"]).ToString()).Contains("admin"))
            {
                return "Please Login first";
            }
            Event e = new Event();
            e.date = Request["date"];
            e.username = Session["user"].ToString();
            e.Post = Request["comments"];
            bloodrepository.saveEvent(e);
            return "Event has been added";
        }
        /// <summary>
        /// Same three-per-page, newest-first listing as Dashboard, but limited to admin sessions.
        /// </summary>
        public ActionResult AdminDashboard(int page = 1)
        {
            if (Session["user"] == null || !((Session["type"]).ToString()).Contains("admin"))
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            List<Event> events = bloodrepository.GetEvents();
            return View(events.OrderByDescending(p => p.Id).ToPagedList(page, 3));
        }
        public ActionResult Signup()
        {

            return View();
        }
        public ActionResult ForgetPassword()
        {

            return View();
        }
        public ActionResult DeleteUser()
        {
            if (Session["user"] == null || !((Session["type"]).ToString()).Contains("admin"))
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            return View();
        }
        public ActionResult Evaluation()
        {
            if (Session["user"] == null)
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            return View();
        }
        /// <summary>
        /// Removes a user only when the request's username and email both match the same row. If
        /// several rows match, only the first one is removed.
        /// </summary>
        public string Delete()
        {
            if (Session["user"] == null || !((Session["type"]).ToString()).Contains("admin"))
            {
                return "Please Login first";
            }
            User u = new User();
            u.username = Request["username"];
            u.Email = Request["email"];
            using (DBEntities db = new DBEntities())
            {
                User user = db.Users.Where(x => x.username.Equals(u.username) && x.Email.Equals(u.Email)).FirstOrDefault();
                if (user == null) return "No such user found";
                db.Users.Remove(user);
                db.SaveChanges();
                return "User has been deleted";
            }
        }
        public ActionResult AddUser()
        {
            if (Session["user"] == null || !((Session["type"]).ToString()).Contains("admin"))
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            return View();
        }
        public ActionResult UpdateUser()
        {
            return View();
        }
        /// <summary>
        /// The repository returns an account type, or null on failure. On success the user id and
        /// type go into the session, and the reply is a dashboard path: the admin one when the type
        /// contains "admin", the user one otherwise. On failure the reply is the string "Not".
        /// </summary>
        public string Login()
        {
            string userid = Request["userid"];
            string password = Request["password"];
            string type = bloodrepository.login(userid, password);
            if (type != null)
            {
                Session.Add("user", userid);
                type.Trim();
                Session.Add("type", type);
                if (type.Contains("admin")) return "/Home/AdminDashboard";
                return "/Home/Dashboard";
            }
            return "Not";

        }
        public string saveUser()
        {
            User u = new User();
            u.username = Request["username"];
            u.Password = Request["password"];
            u.FullName = Request["fullname"];
            u.Email = Request["email"];
            u.Blood = Request["bloodgroup"];
            // The account type is fixed to "user" here rather than taken from the request.
            u.Type = "user";
            u.Cell = Request["Cell"];
            bloodrepository.AddUser(u);
            return "You have been registered successfully";
        }
        public string GetPassword()
        {
            string username = Request["username"];
            string email = Request["email"];
            // A null result from the repository produces the "Invalid information" reply.
            String password = bloodrepository.GetPassword(username, email);
            if (password != null) return "Your Password is " + password;
            return "Invalid information";
        }
        /// <summary>
        /// Stores the feedback under the session's user name, with performance and comments taken
        /// straight from the request.
        /// </summary>
        public string  saveFeedback()
        {
            if (Session["user"] == null)
            {
                return "Please Login first";
            }
            Comment c = new Comment();
            c.performance = Request["performance"];
            c.comment1 = Request["comments"];
            c.UserName = Session["user"].ToString();
            bloodrepository.AddComment(c);
            return "Thanks for giving us valuable feedback";
        }
        public ActionResult logout()
        {
            // Clearing the session removes both "user" and "type", so every guarded action
            // afterwards falls back to the login message.
            Session.Clear();
            return View("Index");
        }
        public ActionResult SimpleSearch()
        {
            if (Session["user"] == null)
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            return View();
        }
        /// <summary>
        /// Returns matches for the query q as an array of {value, detail1, detail2, detail3}
        /// objects, holding full name, blood group, cell and email. GET is allowed explicitly
        /// because MVC refuses JSON on GET by default. Without a login the reply is a JSON string
        /// instead of an array.
        /// </summary>
        public JsonResult SimpleSearchResult()
        {
            if (Session["user"] == null)
            {
                return Json("Please Login first", JsonRequestBehavior.AllowGet);
            }
            String query = Request["q"];
            var users = bloodrepository.SearchByBlood(query).Select(x => new { value = x.FullName , detail1 = x.Blood , detail2 = x.Cell ,detail3 = x.Email });
            return Json(users, JsonRequestBehavior.AllowGet);
        }
        public JsonResult SearchResult()
        {
            if (Session["user"] == null)
            {
                return Json("Please Login first", JsonRequestBehavior.AllowGet);
            }
            String query = Request["q"];
            // Returns the same JSON shape as SimpleSearchResult, but filled by the repository's
            // Search instead of SearchByBlood.
            var users = bloodrepository.Search(query).Select(x => new { value = x.FullName, detail1 = x.Blood, detail2 = x.Cell, detail3 = x.Email });
            return Json(users, JsonRequestBehavior.AllowGet);
        }
        public ActionResult RequestBlood()
        {
            if (Session["user"] == null)
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            string contact = ((Request["contact"] + ";").Split(';'))[0];
            string number = ((Request["contact"] + ";").Split(';'))[1];
            // Any failure while building or sending the mail ends in the catch, such as an empty
            // or malformed address rejected by To.Add. The page is still rendered afterwards.
            try
            {
                // The message and the SMTP client are both disposed when the block ends, whether
                // or not Send succeeds.
                using (MailMessage mail = new MailMessage())
                using (SmtpClient SmtpServer = new SmtpClient("smtp.gmail.com"))
                {
                    mail.From = new MailAddress("sender@mail.example");
                    mail.To.Add(contact);
                    mail.Subject = "Blood Request";
                    mail.Body = Session["user"].ToString() +" has sent you a blood request please contact him at " + number;

                    SmtpServer.Port = 25;
                    SmtpServer.Credentials = new System.Net.NetworkCredential("sender@mail.example", "<SMTP_PASSWORD>");
                    SmtpServer.EnableSsl = true;

                    SmtpServer.Send(mail);
                }
            }
            catch(Exception)
            {
                // Only a failure message is set for the view; the exception is neither logged nor
                // rethrown.
                ViewBag.result = "献血请求发送失败";
            }
            return View();
        }
        public ActionResult post()
        {
            return View();
        }
        public ActionResult ChangePassword()
        {
            return View();
        }

        /// <summary>
        /// Replies with text, and the repository's boolean result chooses between the two replies.
        /// </summary>
        public string SetPassword()
        {
            if (Session["user"] == null)
            {
                ViewBag.result = "Please Login first";
                return "Please Login first";
            }
            string oldpassword = Request["oldpassword"];
            string newpassword = Request["newpassword"];
            string username = Session["user"].ToString();
            bool result = bloodrepository.setPassword(oldpassword, newpassword, username);
            if (result) return "Your password has been changed";
            return "Invalid information";
        } 
        /// <summary>
        /// Loads the logged-in user's record and passes it to the view as the model.
        /// </summary>
        public ActionResult profile()
        {
            if (Session["user"] == null)
            {
                ViewBag.result = "Please Login first";
                return View("Index");
            }
            string username = Session["user"].ToString();
            User u = bloodrepository.GetProfile(username);
            return View(u);
        }
        /// <summary>
        /// Finds the row by the current session user name and overwrites username, full name,
        /// email, blood group and cell with the request values. A field missing from the request is
        /// stored as null.
        /// </summary>
        public string UpdateProfile()
        {
            if (Session["user"] == null)
            {
                return "Please Login first";
            }
            String username = Session["user"].ToString();
            using (DBEntities db = new DBEntities())
            {
                User user = db.Users.Where(x => x.username.Equals(username)).FirstOrDefault();
                if (user == null) return "Invalid information";
               user.username = Request["username"];            
               user.FullName = Request["fullname"];
                user.Email = Request["email"];
                user.Blood = Request["bloodgroup"];
                user.Cell = Request["Cell"];
                db.SaveChanges();
                // The session is updated to the possibly new username, so later lookups by
                // Session["user"], such as in profile and in this action, find the renamed row.
                Session.Add("user", user.username);
                return "Your Profile has been updated";
            }
        }
    }
}
