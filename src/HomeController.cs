/*
 * Serves the user-facing pages of a game catalogue: login, sign-up, password reset by email, game
 * search, favourites, requests, profile editing and a contact form. Every action shares one Entity
 * Framework context held in a field, which is released when the controller is disposed. A
 * successful user login stores the user id in Session["uid"]. Later actions read that id, parse it
 * to an int and use it to scope their queries, and most of them redirect to Login when it is
 * missing. User passwords are hashed with HashPass at sign-up, reset and edit, and are checked
 * with HashPass at login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using WebApplication3.Models;

namespace WebApplication3.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One context per controller instance. Every action reads and saves through it, so changes
        /// are committed only by the SaveChanges calls in each action.
        /// </summary>
        Database1Entities1 db = new Database1Entities1();

        // Salted PBKDF2 hash of a password, kept as base64 of the salt and the hash; with a stored one, its salt is used.
        static string HashPass(string pass, string stored = null)
        {
            // With no stored value, the constructor generates a fresh random 16-byte salt.
            // Otherwise the first 16 decoded bytes of the stored value are reused as the salt, so
            // the same password yields the same output.
            using (var kdf = stored == null ? new Rfc2898DeriveBytes(pass, 16, 10000, HashAlgorithmName.SHA256)
                : new Rfc2898DeriveBytes(pass, Convert.FromBase64String(stored).Take(16).ToArray(), 10000, HashAlgorithmName.SHA256))
            {
                // The result is 16 salt bytes plus 32 derived bytes, 48 bytes in all, which encode
                // to 64 base64 characters. Because the salt leads, a later call can recover it
                // from the stored value.
                return Convert.ToBase64String(kdf.Salt.Concat(kdf.GetBytes(32)).ToArray());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the shared context only on explicit disposal, not from a finalizer.
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Login()
        {
            return View();
        }


        [HttpPost]
        public ActionResult Login1()
        {
            string name = Request["name"];
            string pass = Request["pass"];

            // Admins are matched first, directly on the stored Pass column. A match sets
            // Session["aid"] instead of "uid" and sends the request to the Admin area.
            Admin admin = db.Admins.FirstOrDefault(i => i.Name == name && i.Pass == pass);
            if (admin != null)
            {
                Session["aid"] = admin.Name;
                return RedirectToAction("Index", "Admin");
            }

            // The name filter runs in the database. AsEnumerable then switches to in-memory
            // evaluation, because HashPass cannot be translated to SQL. Each candidate's stored
            // hash supplies its own salt, and the rehash equals the stored value only for the
            // right password.
            User user = db.Users.Where(i => i.Name == name).AsEnumerable().FirstOrDefault(i => HashPass(pass, i.Pass) == i.Pass);
            if (user != null)
            {
                Session["uid"] = user.Id;
                Session["uname"] = user.Name;
                // Clears the search flag so the index page starts unfiltered after login.
                Session["search"] = null;
                return RedirectToAction("Index", "Home", db.Games.ToList());
            }

            return RedirectToAction("Login", "Home");
        }

        public ActionResult Index()
        {
            return View(db.Games.ToList());
        }

        public ActionResult ForgetPass()
        {
            return View();
        }
        [HttpPost]
        public ActionResult ForgetPass1()
        {
            string name = Request["name"];

            // If no user has this name, user is null and the next line throws. The catch block
            // below then reports "Email not sent".
            User user = db.Users.FirstOrDefault(i => i.Name.Equals(name));
            try
            {
                MailAddress ToEmail = new MailAddress(user.Addr, user.Name);
                MailAddress FromEmail = new MailAddress("portal@mail.example", "Game Portal");
                // Nine random bytes encode to exactly 12 base64 characters with no padding,
                // because 9 is a multiple of 3.
                byte[] fresh = new byte[9];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(fresh);
                }
                string pass = Convert.ToBase64String(fresh);
                string body = "Your new password: \n" + pass;
                SmtpClient client = new SmtpClient
                {
                    Host = System.Web.Configuration.WebConfigurationManager.AppSettings["SmtpHost"],
                    Port = 587,
                    EnableSsl = true,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new System.Net.NetworkCredential(FromEmail.Address, "<SMTP_PASSWORD>")
                };

                using (client)
                using (var message = new MailMessage(FromEmail, ToEmail)
                {
                    Subject = "Forgot Password",
                    Body = body
                })
                {
                    client.Send(message);
                }
                // The new password is hashed and saved only after Send returns. If sending throws,
                // the stored password stays unchanged and the old one still works.
                user.Pass = HashPass(pass);
                db.SaveChanges();
                ViewBag.status = "Email sent";
                return View("ForgetPass");
            }
            catch (Exception)
            {
                ViewBag.status = "Email not sent";
                return View("ForgetPass");
            }
        }

        public ActionResult SignUp()
        {
            return View();
        }

        [HttpPost]
        public ActionResult SignUp1()
        {
            // All three hardware fields must parse as integers before anything is built. A single
            // bad value returns the user to SignUp with nothing saved, which makes the int.Parse
            // calls below unable to fail on format.
            if (!new[] { "cpu", "ram", "gpu" }.All(i => int.TryParse(Request[i], out _)))
            {
                return RedirectToAction("SignUp", "Home");
            }
            User u = new User();
            u.Name = Request["name"];
            u.Pass = HashPass(Request["pass"]);
            u.Addr = Request["addr"];
            u.CPU = int.Parse(Request["cpu"]);
            u.Ram = int.Parse(Request["ram"]);
            u.GPU = int.Parse(Request["gpu"]);

            db.Users.Add(u);
            db.SaveChanges();

            return RedirectToAction("Login", "Home");
        }

        [HttpPost]
        public ActionResult Search()
        {
            if (Session["uid"] == null)
            {
                string search = Request["Search"];
                // Anonymous visitors get a plain name-contains filter with no hardware check.
                var games = db.Games.Where(i => i.Name.Contains(search));
                Session["search"] = "1";
                return View("Index", games.ToList());
            }
            else
            {
                string search = Request["Search"];
                string UID = Session["uid"].ToString();
                int uid = int.Parse(UID);
                User user = db.Users.FirstOrDefault(i => i.Id == uid);
                // Logged-in users see only games whose CPU, GPU and RAM requirements do not exceed
                // their own. For example, a user with CPU 4 sees a game needing CPU 4 but not one
                // needing CPU 6.
                var games = db.Games.Where(i => i.Name.Contains(search) && i.CPU <= user.CPU && i.GPU <= user.GPU && i.RAM <= user.Ram);
                // Marks the index view as showing search results. Login and LogOut clear this
                // flag.
                Session["search"] = "1";
                return View("Index", games.ToList());
            }
        }


        public ActionResult AddToFavs()
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            string UID = Session["uid"].ToString();
            int uid = int.Parse(UID);
            int gid = int.Parse(Request["Gid"]);

            // Sets the Added flag when this user already has this game as a favourite.
            if (db.Favs.FirstOrDefault(i => i.Uid == uid && i.Gid == gid) != null)
            {
                ViewBag.Added = "1";
            }

            Game g = db.Games.FirstOrDefault(i => i.Id == gid);

            return View(g);
        }

        [HttpPost]
        public ActionResult AddToFavs1()
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            string g = Request["Gid"];
            string u = Session["uid"].ToString();

            // A new favourite row is built from the posted game id and the session user id.
            Fav f = new Fav();

            f.Uid = int.Parse(u);
            f.Gid = int.Parse(g);

            db.Favs.Add(f);
            db.SaveChanges();

            Game game = db.Games.FirstOrDefault(i => i.Id == f.Gid);
            ViewBag.Added = "1";
            return View("AddToFavs", game);
        }

        [HttpPost]
        public ActionResult RemoveFav()
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            string u = Session["uid"].ToString();

            // Removal reads the game id from the "Gid2" field, not "Gid".
            string g = Request["Gid2"];

            int uid = int.Parse(u);
            int gid = int.Parse(g);
            Fav f = db.Favs.FirstOrDefault(i => i.Uid == uid && i.Gid == gid);

            // A missing user-game pair is a no-op, so repeated removals do not throw.
            if (f != null)
            {
                db.Favs.Remove(f);
                db.SaveChanges();
            }

            Game game = db.Games.FirstOrDefault(i => i.Id == gid);

            ViewBag.Added = null;
            // Re-renders the game page with the Added flag cleared. RemoveFav1 below does the same
            // removal but returns to the favourites list instead.
            return View("AddToFavs", game);
        }

        public ActionResult RemoveFav1()
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }

            string u = Session["uid"].ToString();

            string g = Request["Gid2"];

            int uid = int.Parse(u);
            int gid = int.Parse(g);
            Fav f = db.Favs.FirstOrDefault(i => i.Uid == uid && i.Gid == gid);

            if (f != null)
            {
                db.Favs.Remove(f);
                db.SaveChanges();
            }

            ViewBag.Added = null;
            return RedirectToAction("Favs", "Home");
        }

        public ActionResult Requesting()
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            return View();
        }

        [HttpPost]
        public ActionResult Requesting1(Request r)
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            string uid = Session["uid"].ToString();
            // Whatever Uid the form bound is overwritten with the session user's id, so the
            // request is always filed under the logged-in user.
            r.Uid = int.Parse(uid);
            db.Requests.Add(r);
            db.SaveChanges();

            return View("Requesting");
        }

        public ActionResult EditUser()
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            else
            {
                string uid = Session["uid"].ToString();
                int UID = int.Parse(uid);
                User user = db.Users.FirstOrDefault(i => i.Id == UID);
                if (user == null)
                {
                    // The error flag is put in Session rather than ViewBag, and the index view is
                    // rendered directly instead of redirecting.
                    Session["error"] = "set";
                    return View("Index", db.Games.ToList());
                }

                return View(user);
            }

        }

        [HttpPost]
        public ActionResult EditUser1(User u2)
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            string uid = Session["uid"].ToString();
            // The id comes from the session, not the form, so only the logged-in user's own row is
            // loaded and edited.
            u2.Id = int.Parse(uid);

            User u = db.Users.FirstOrDefault(i => i.Id == u2.Id);
            if (u == null)
            {
                Session["error"] = "set";
                return View("Index", db.Games.ToList());
            }
            u.Name = u2.Name;
            // An empty password field binds to null and keeps the existing hash. Any other value
            // is rehashed with a fresh salt.
            u.Pass = u2.Pass == null ? u.Pass : HashPass(u2.Pass);
            u.Addr = u2.Addr;
            u.CPU = u2.CPU;
            u.Ram = u2.Ram;
            u.GPU = u2.GPU;
            // Marking the entity Modified makes SaveChanges write every column, not just the ones
            // that changed.
            db.Entry(u).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();

            return View("EditUser");
        }

        public JsonResult CheckAvailability()
        {
            string name = Request["uname"];
            // Returns true when no user has the requested name and false when one does. AllowGet
            // permits the JSON reply to a GET request.
            if (db.Users.FirstOrDefault(i => i.Name.Equals(name)) == null)
            {
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            return Json(false, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Contacts()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Contacts1()
        {
            string email = Request["email"];
            string n = Request["name"];
            string m = Request["message"];

            try
            {
                // Feedback is addressed to the portal's own address. The visitor's email appears
                // only in the message body.
                MailAddress to = new MailAddress("portal@mail.example", "Game Portal");
                MailAddress from = new MailAddress("portal@mail.example", "Game Portal");

                String body = "Name : " + n + "\n\n" + "Email : " + email + "\n\n" + "Message :\n" + m;

                SmtpClient client = new SmtpClient
                {
                    Host = System.Web.Configuration.WebConfigurationManager.AppSettings["SmtpHost"],
                    Port = 587,
                    EnableSsl = true,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new System.Net.NetworkCredential(from.Address, "<SMTP_PASSWORD>")
                };

                using (client)
                using (var message = new MailMessage(from, to)
                {
                    Subject = "Feedback",
                    Body = body
                })
                {
                    client.Send(message);
                }
                ViewBag.status = "Feedback sent";
                return View("Contacts");
            }
            catch (Exception)
            {
                ViewBag.status = "Error : Mail not sent";
                return View("Contacts");
            }
        }

        public ActionResult Favs()
        {
            if (Session["uid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }

            string uid = Session["uid"].ToString();

            int UID = int.Parse(uid);

            // Joins favourites to games so the view receives full Game rows for this user's
            // favourite ids only.
            var recs = from f in db.Favs join g in db.Games on f.Gid equals g.Id
                       where f.Uid == UID
                       select g;

            return View(recs.ToList());
        }

        public ActionResult LogOut()
        {
            // Clears the user keys and the search flag, which leaves the session as if no user
            // were logged in.
            Session["uid"] = null;
            Session["uname"] = null;
            Session["search"] = null;
            return RedirectToAction("Index", "Home", db.Games.ToList());
        }
    }
}
