/*
 * Lets an administrator accept or reject leave requests and add or edit employee accounts through
 * the Entity Framework context in db. OnAuthorization runs before every action of this controller
 * and replaces the result with a redirect to Home/Index unless Session["role"] is "admin", the
 * value HomeController.login stores for admin users. Acc and Rej change a request's status, Acc
 * also adds a leaf row, and both then email the request's owner. Each POST ends by redirecting to
 * a GET page such as Viewreqs, so refreshing the browser does not resubmit the form.
 */
using EasyLeave.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.Mvc;

namespace EasyLeave.Controllers
{
    public class AdminController : Controller
    {
        /// <summary>
        /// One context per controller instance, and every action here queries and saves through it.
        /// </summary>
        Database1Entities2 db = new Database1Entities2();
        protected override void OnAuthorization(AuthorizationContext filterContext)
        {
            // A missing session value is null and fails the comparison, so visitors who are not
            // signed in are redirected too.
            if ((string)Session["role"] != "admin")
                filterContext.Result = RedirectToAction("Index", "Home");
        }
        public ActionResult Admin()
        {
            return View();
        }
        public ActionResult Viewemps()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Acc()
        {
            // int.Parse throws on a missing or non-numeric requestId, which ends the action before
            // anything is saved.
            int id = int.Parse(Request["requestId"]);
            DateTime fromdate = Convert.ToDateTime(Request["from"]);
            DateTime todate = Convert.ToDateTime(Request["to"]);
          
            var u = db.requests.Where(s => s.requestId == id);
            foreach (var r in u)
            {
                var l = new leaf
                {
                    leaveId = 1,
                    Id = r.Id,
                    requestId = r.requestId,
                    fromdate = fromdate,
                    todate = todate
                };

                // Requests start at status 0 in HomeController.Reqs, Acc sets 1 and Rej sets -1.
                r.status = 1;
                db.leaves.Add(l);
                // The status change and the new leaf are saved before the email is built, so if
                // sending fails the acceptance stays stored while the exception reaches the
                // client.
                db.SaveChanges();
                // The request's Id column holds the owning user's Id, and that user's email
                // becomes the recipient.
                var result = db.users.Where(g => g.Id == r.Id);
                foreach (var row in result)
                {
                    string email = row.email;
                    // Sender Email address  
                    string fromAddress = "leave.notify@mail.example";
                    // Subject of Email  
                    string subject = "Leave Request";
                    // Body of Email  
                    string body = "Your request for leave has been accepted from " + Request["from"] + " to " + Request["to"];

                    MailMessage mail = new MailMessage(fromAddress, email);

                    // The finally block disposes the message whether or not Send throws, and an
                    // exception still propagates and skips the redirect.
                    try
                    {
                        mail.Subject = subject;
                        mail.Body = body;
                        mail.IsBodyHtml = false;
                        SmtpClient smtp = new SmtpClient();
                        NetworkCredential NetworkCred = new NetworkCredential("leave.notify@mail.example", "<SMTP_PASSWORD>");
                        smtp.Credentials = NetworkCred;
                        smtp.Send(mail);
                        ViewBag.Message = "Email Sent";
                    }
                    finally
                    {
                        mail.Dispose();
                    }

                }


            }


            return RedirectToAction("Viewreqs", "Admin");
        }




        [HttpPost]
        public ActionResult Editemp()
        {
            // Overwrites username, password and email together, and a field that is absent from
            // the form is written as null.
            int id = int.Parse(Request["Id"]);
            string username = Request["username"];
            string pass = Request["pass"];
            string email = Request["email"];
            var u = db.users.Where(s => s.Id == id);
            foreach (var row in u)
            {
                row.username = username;
                row.password = pass;
                row.email = email;
            }
            // Saves once after the loop, and an unmatched Id changes nothing but still redirects.
            db.SaveChanges();

            return RedirectToAction("Viewemps", "Admin");
        }

        public JsonResult SearchUsers(string name)
        {
            // Matches the username exactly, the projection leaves out the password, and
            // FirstOrDefault yields null when nobody matches.
            var found = db.users.Where(users => users.username.Equals(name));
            var first = found.Select(u => new { u.Id, u.username, u.role, u.email }).FirstOrDefault();
            // AllowGet is needed because MVC refuses to return JSON to GET requests by default.
            return Json(first, JsonRequestBehavior.AllowGet);
        }
        public ActionResult Viewreqs()
        {
            return View();
        }

        public ActionResult Emps()
        {
            return View();
        }
        /// <summary>
        /// Model binding fills requestId and Id from the posted form, and the anti-forgery
        /// attribute rejects posts without a matching token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Rej(request r)
        {
            var u = db.requests.Where(s => s.requestId == r.requestId);
            foreach (var row in u)
            {

                row.status = -1;
                db.SaveChanges();
                // The recipient is looked up by the posted Id, not by the stored row's Id.
                var result = db.users.Where(g => g.Id == r.Id);
                foreach (var row1 in result)
                {
                    string email = row1.email;
                    // Sender Email address  
                    string fromAddress = "leave.notify@mail.example";
                    // Subject of Email  
                    string subject = "Leave Request";
                    // Body of Email  
                    string body = "Your request for leave from " + row.requestfrom + " to " + row.requestto + " has been rejected";

                    MailMessage mail = new MailMessage(fromAddress, email);

                    try
                    {
                        mail.Subject = subject;
                        mail.Body = body;
                        mail.IsBodyHtml = false;
                        SmtpClient smtp = new SmtpClient();
                        NetworkCredential NetworkCred = new NetworkCredential("leave.notify@mail.example", "<SMTP_PASSWORD>");
                        smtp.Credentials = NetworkCred;
                        smtp.Send(mail);
                        ViewBag.Message = "Email Sent";
                    }
                    finally
                    {
                        mail.Dispose();
                    }
                }
            }

            return RedirectToAction("Viewreqs", "Admin");
        }
        [HttpPost]
        public ActionResult Addemp()
        {

            string username = Request["username"];
            string pass = Request["pass"];
            string email = Request["email"];
            // The role is fixed to "user", so accounts created here reach only the employee pages
            // after login.
            user u = new user
            {
                Id = 1,
                username = username,
                password = pass,
                role = "user",
                email = email
            };
            db.users.Add(u);
            db.SaveChanges();
            return RedirectToAction("Admin", "Admin");
        }
    }
}
