/*
 * Serves the employee side of the application: sign-in, the home page, and creating, editing and
 * deleting the signed-in user's own leave requests. login stores Session["Id"] and
 * Session["role"]. Most other actions compare a route, query or form Id with Session["Id"] and
 * redirect to Index when they differ, so they work only after sign-in. Index clears the session
 * and so acts as sign-out. Write actions save through db and then redirect to a page keyed by the
 * user's Id, such as Ler or Home.
 */
using EasyLeave.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace EasyLeave.Controllers
{
    public class HomeController : Controller
    {
        Database1Entities2 db = new Database1Entities2();
        public ActionResult Index()
        {
            Session.Clear();
            return View();
        }

        [HttpPost]
        public ActionResult Editreq()
        {
            int id = int.Parse(Request["requestId"]);
            int? me = Session["Id"] as int?;
            DateTime fromdate = Convert.ToDateTime(Request["fromdate"]);
            DateTime todate = Convert.ToDateTime(Request["todate"]);
            // Matching on both requestId and the session Id means a user can change only their own
            // request.
            var reqs = db.requests.Where(u => u.requestId == id && u.Id == me);
            foreach (var r in reqs)
            {
                r.requestfrom = fromdate;
                r.requestto = todate;

                db.SaveChanges();
                var owners = db.users.Where(us => us.Id == r.Id);
                foreach (var user in owners)
                {
                    // Returns on the first owner row, so the redirect carries that user's Id to
                    // Ler.
                    return RedirectToAction("Ler", "Home", new { user.Id });
                }
            }
            return RedirectToAction("Index", "Home");
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Del(request r)
        {
            if (r.Id != Session["Id"] as int?)
                return RedirectToAction("Index", "Home");
            // Filtering on s.Id as well as requestId limits deletion to the caller's rows, and all
            // removals are saved once, after the loop.
            var u = db.requests.Where(s => s.requestId == r.requestId && s.Id == r.Id);
            foreach (var j in u)
            {

                db.requests.Remove(j);
            }

            db.SaveChanges();
            var result = db.users.Where(j => j.Id == r.Id);
            foreach (var row in result)
            {
                return RedirectToAction("Ler", "Home", new { row.Id });
            }


            return RedirectToAction("Index", "Home");
        }
        /// <summary>
        /// Binds a user from route or query values, checks only its Id against the session, and
        /// gives the view that bound object rather than a database row.
        /// </summary>
        public ActionResult Ler(user u)
        {
            if (u.Id != Session["Id"] as int?)
                return RedirectToAction("Index", "Home");
            return View(u);
        }
        public ActionResult H(user u)
        {
            if (u.Id != Session["Id"] as int?)
                return RedirectToAction("Index", "Home");
            return View(u);
        }
            /// <summary>
            /// Loads the user row for the view. With no match the view gets an empty user, and if
            /// several rows matched the last one would win.
            /// </summary>
            public ActionResult Home(int Id)
        {
            if (Id != Session["Id"] as int?)
                return RedirectToAction("Index", "Home");
            var log = db.users.Where(s => s.Id == Id);
            user l = new user();
            foreach (var log2 in log)
            {
                l = log2;
            }
            return View(l);
        }
        
        public ActionResult La(user u)
        {
            if (u.Id != Session["Id"] as int?)
                return RedirectToAction("Index", "Home");

          
            return View(u);
        }
       


        public ActionResult Lr(user u)
        {
            return View(u);
        }
        public ActionResult F()
        {
            return View();
        }

        /// <summary>
        /// Compares the username and password columns with the form values exactly, and the first
        /// matching row fills the session and redirects by role. A row whose role is neither value
        /// leaves the session set while the loop continues. With no match the browser goes to "f",
        /// which reaches F because MVC matches action names without regard to case.
        /// </summary>
        [HttpPost]
        public ActionResult login()
        {
            IQueryable<user> u;
            string user = Request["username"];
            string pass = Request["pass"];
            u = db.users.Where(s => s.username == user && s.password == pass);
            
            foreach (var row in u)
            {
                Session["Id"] = row.Id;
                Session["role"] = row.role;
                if(row.role == "user")
                {
                    return RedirectToAction("Home", "Home", new { Id = row.Id });
                }
                else if (row.role == "admin")
                {
                    return RedirectToAction("Admin", "Admin");
                }

            }
            return RedirectToAction("f", "Home");
        }


        public ActionResult Add()
        {
            return View();
        }

        public ActionResult Admin()
        {
            return View();
        }
        public ActionResult Views()
        {
            // Checks the admin role inline, the same test AdminController applies in
            // OnAuthorization.
            if ((string)Session["role"] != "admin")
                return RedirectToAction("Index", "Home");
            return View();
        }

        public ActionResult Requests(user u)
        {
            if (u.Id != Session["Id"] as int?)
                return RedirectToAction("Index", "Home");
            return View(u);
        }
        [HttpPost]
        public ActionResult Reqs(user u)
        {
            if (u.Id != Session["Id"] as int?)
                return RedirectToAction("Index", "Home");
            DateTime fromdate = Convert.ToDateTime(Request["fromdate"]);
            DateTime todate = Convert.ToDateTime(Request["todate"]);
            request r = new request
            {
                requestId = 1,
                Id = u.Id,
                requestfrom = fromdate,
                requestto = todate,
                status = 0
            };
            
            db.requests.Add(r);
            
            db.SaveChanges();
           
            // Passing u as route values turns its public properties into query values, so Home
            // receives Id and its session check passes.
            return RedirectToAction("Home", "Home", u);

        }
    }

}
