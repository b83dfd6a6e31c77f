/*
 * Checks a user id and password against the SPGETUSERINFO_DNB stored procedure. On a match it sets
 * a forms-authentication cookie and the two session values that HomeController checks before
 * serving pages.
 */
using HRSoftware.Models;

using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Configuration;
using System.Data.SqlClient;


namespace HRSoftware.Controllers
{
    public class LoginController : Controller
    {
        
        public ActionResult Index()
        {

            return View();
        }

        /// <summary>
        /// Any row returned counts as a successful login. Session["userid"] takes usr_id from that
        /// row, while Session["username"] keeps the typed id. A failed login re-shows the form with
        /// ViewData["Message"].
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult Index(LoginModel lc)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["ITDBEntities"].ConnectionString;
            SqlConnection con = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand("SPGETUSERINFO_DNB");
            con.Open();
            cmd.Connection = con;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@USRID", lc.userid);
            cmd.Parameters.AddWithValue("@password", lc.password);

            SqlDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                // Passing true makes the authentication cookie persistent, so it survives a
                // browser restart.
                FormsAuthentication.SetAuthCookie(lc.userid, true);
                Session["username"] = lc.userid;
                Session["userid"] = dr["usr_id"].ToString();
                con.Close();
                return Redirect("/Home/dashboard");
            }
            else
            {
                ViewData["Message"] = "Login Failed !";
                con.Close();
                return View();
            }
        }

    }
}
