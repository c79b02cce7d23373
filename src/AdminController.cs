/*
 * Shows the admin index view only to sessions holding an "aid" entry; all others are redirected to
 * Home/Login.
 */
using System.Web.Mvc;

namespace WebApplication3.Controllers
{
    public class AdminController : Controller
    {
        public ActionResult Index()
        {
            if (Session["aid"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            return View();
        }
    }
}
