/*
 * Serves the meal-card pages of an MVC site. It lists cards, creates and edits a card, stores a
 * webcam photo, looks a card up by barcode and records meal punches. Most page actions first check
 * Session["userid"], which LoginController sets, and otherwise return a text message with a login
 * link. The JSON variants return an empty list instead. Card reads and writes go through the EmpDb
 * field, while punch inserts and the type list open their own SqlConnection from the
 * "ITDBEntities" connection string. Creating a card needs a call order: SaveCapture must run
 * first, so that its file name is waiting in TempData["Message"] when CreateCard is posted.
 */
using HRSoftware.Models;
using HRSoftware.dbconn;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Security.Cryptography;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services;


namespace HRSoftware.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One EmpDb per controller instance; every EmpDb method opens and closes its own
        /// connection, so no connection is held between calls.
        /// </summary>
        EmpDb adminDB = new EmpDb();


        /// <summary>
        /// Renders one row per record from the SP_VWDNBMST procedure via GetFormList. Without a
        /// session it returns plain content with a link to /Login/Index rather than an HTTP
        /// redirect.
        /// </summary>
        public ActionResult dashboard()
        {
            if (Session["userid"] != null)
            {
                List<dashboardmodel> items = new List<dashboardmodel>();
                items = adminDB.GetFormList().ToList();
                return View(items);
            }
            else
            {
                return Content("Your session expired. <a href='/Login/Index' >Click here</a> to login");
            }
        }

        /// <summary>
        /// Returns the same rows as dashboard, as JSON. AllowGet is required because MVC refuses to
        /// send JSON in answer to a GET otherwise. Without a session it returns an empty array, the
        /// same shape an empty table gives.
        /// </summary>
        [HttpGet]
        public JsonResult _dashboard()
        {

            List<dashboardmodel> items = new List<dashboardmodel>();
            if (Session["userid"] != null)
            {
                items = adminDB.GetFormList().ToList();
            }

            return Json(items, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult CreateCard()
        {
            if (Session["userid"] != null)
            {

                return View();
            }
            else
            {
                return Content("Your session expired. <a href='/Login/Index' >Click here</a> to login");
            }




        }


        /// <summary>
        /// The form has two submit buttons, and only the clicked one posts a non-empty value, which
        /// picks the branch; Cancel is checked before Save.
        /// </summary>
        [HttpPost]
        public ActionResult CreateCard(dashboardmodel dnbmodel, string SaveQuick, string CancelQuick)
        {
            if (!string.IsNullOrEmpty(CancelQuick))
            {
                dnbmodel.empcode = "";
                dnbmodel.empname = "";
                dnbmodel.designation = "";
                dnbmodel.department = "";
                // The returned script shows an alert and reloads the blank form, so the browser
                // never renders a view for this post.
                return Content("<script language='javascript' type='text/javascript'>alert('Data Cleared');window.location.href='/Home/CreateCard';</script>");
            }

            // The checks stop at the first failure, so only one message shows at a time, in this
            // order: missing code, missing name, missing photo.
            if (!string.IsNullOrEmpty(SaveQuick))
            {
                if (string.IsNullOrEmpty(dnbmodel.empcode))
                {
                    ModelState.AddModelError("empcode", "Please Enter Employe Card");
                }
                else if (string.IsNullOrEmpty(dnbmodel.empname))
                {
                    ModelState.AddModelError("empname", "Please Enter Employe Name");
                }
                else if (TempData["Message"] == null)
                {
                    ViewBag.Message = "Please Upload Image";
                }
                else
                {
                    // Only the bare file name is stored; SaveCapture wrote the image under
                    // ~/Captures, and ViewMstEmpDtl adds that folder back when reading.
                    dnbmodel.imgpth = (string)TempData["Message"];
                    dnbmodel.sts = "Active";                    
                    adminDB.CreateEditCard(dnbmodel);
                    dnbmodel.empname = "";
                    dnbmodel.designation = "";
                    dnbmodel.department = "";
                    // The employee code is URL-encoded into YourDataKey, so codes with spaces or
                    // '&' reach RptCardPrint.aspx intact.
                    return Content("<script language='javascript' type='text/javascript'>alert('Data Saved Successfully');window.location.href='/RptCardPrint.aspx?YourDataKey=" + HttpUtility.UrlEncode(dnbmodel.empcode) + "';</script>");
                }
            }
            // Reached when neither button value arrived or a check failed; it re-renders the form
            // with the posted values and any ModelState errors.
            return View(dnbmodel);

        }

        /// <summary>
        /// Returns JSON whose empcnt is how many master rows already use the code. For example, 0
        /// means the code is free and 1 or more means it is taken. This action does not check the
        /// session.
        /// </summary>
        public JsonResult ChkDupEmpNo(string id)
        {
            dashboardmodel dnbdtls = new dashboardmodel();
            dnbdtls = adminDB.CheckDupEmpCode(id);
            return Json(dnbdtls, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Expects a data URL such as "data:image/jpeg;base64,AAAA". The text after the first comma
        /// is Base64-decoded and written as raw bytes. A string with no comma throws
        /// IndexOutOfRangeException, and bad Base64 throws FormatException.
        /// </summary>
        [HttpPost]
        public ContentResult SaveCapture(string data)
        {
            if (data != null)
            {

                // The name uses day, month, two-digit year and 12-hour time to the second, with
                // hyphens so it is a valid file name. Two captures in the same second map to the
                // same path, and WriteAllBytes overwrites the first.
                string fileName = DateTime.Now.ToString("dd-MM-yy hh-mm-ss");

                Byte[] bitmapData = Convert.FromBase64String(data.Split(',')[1]);
                string path = Server.MapPath(string.Format("~/Captures/{0}.jpg", fileName));
                System.IO.File.WriteAllBytes(path, bitmapData);
                // TempData carries the name into the following request, which is the CreateCard
                // post that attaches it to the card.
                TempData["Message"] = fileName + ".jpg";
            }
            // Returns "true" whether or not any data was sent.
            return Content("true");
        }



        /// <summary>
        /// Looks up a scanned code in the card master. An unknown code yields a model whose string
        /// fields are null rather than an error.
        /// </summary>
        public JsonResult ReadBarcode(string id)
        {
            dashboardmodel dnbdtls = new dashboardmodel();
            dnbdtls = adminDB.GetBarCodeDtl(id);
            return Json(dnbdtls, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// empno comes from the query string and is passed unchanged to the DNBEMPDTL procedure;
        /// each returned punch row becomes one model.
        /// </summary>
        [HttpGet]
        public ActionResult MealDetails(string empno)
        {
            if (Session["userid"] != null)
            {
                List<dashboardmodel> items = new List<dashboardmodel>();
                items = adminDB.GetPuncInformation(empno).ToList();
                return View(items);
            }
            else
            {
                return Content("Your session expired. <a href='/Login/Index' >Click here</a> to login");
            }

        }

        /// <summary>
        /// JSON form of MealDetails; it returns an empty array when there is no session.
        /// </summary>
        public JsonResult _MealDetails(string empno)
        {
            List<dashboardmodel> items = new List<dashboardmodel>();
            if (Session["userid"] != null)
            {
                items = adminDB.GetPuncInformation(empno).ToList();
            }
            return Json(items, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads one card for editing, with imgpth already prefixed by ~/Captures/. An unknown code
        /// gives an empty model whose trnno is 0.
        /// </summary>
        [HttpGet]
        public ActionResult EditEmp(string empno)
        {
            if (Session["userid"] != null)
            {
                dashboardmodel empdtls = new dashboardmodel();
                empdtls = adminDB.ViewMstEmpDtl(empno);
                return View(empdtls);
            }
            else
            {
                return Content("Your session expired. <a href='/Login/Index' >Click here</a> to login");
            }

        }

        /// <summary>
        /// Runs the same code and name checks as CreateCard but has no photo check or Cancel
        /// branch. imgpth, sts and trnno are whatever the form posts back, and they go to
        /// sp_addedit_DNBMst as they are.
        /// </summary>
        [HttpPost]
        public ActionResult EditEmp(dashboardmodel dnbmodel, string SaveQuick)
        {
            if (!string.IsNullOrEmpty(SaveQuick))
            {
                if (string.IsNullOrEmpty(dnbmodel.empcode))
                {
                    ModelState.AddModelError("empcode", "Please Enter Employe Card");
                }
                else if (string.IsNullOrEmpty(dnbmodel.empname))
                {
                    ModelState.AddModelError("empname", "Please Enter Employe Name");
                }
                else
                {
                    adminDB.CreateEditCard(dnbmodel);
                    dnbmodel.empname = "";
                    dnbmodel.designation = "";
                    dnbmodel.department = "";
                    return Content("<script language='javascript' type='text/javascript'>alert('Data Saved Successfully');window.location.href='/RptCardPrint.aspx?YourDataKey=" + HttpUtility.UrlEncode(dnbmodel.empcode) + "';</script>");
                }
            }
            return View(dnbmodel);

        }

        /// <summary>
        /// Inserts one punch row into DNBTRAN without naming columns, so the seven values must
        /// follow the table's column order. It reports "Record Saved " only when exactly one row is
        /// affected.
        /// </summary>
        [HttpPost]
        public JsonResult AddStockItem(string empcode, string punchdt, string typ, string crtid)
        {

            string res = "";

            SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString());
            SqlCommand cmd = new SqlCommand("insert into asset..DNBTRAN values (@empcode,@typ,@punchdt,@crtdt,@crtid,@updtdt,@updtid)", dbcon);

            cmd.Parameters.AddWithValue("@empcode", empcode);
            cmd.Parameters.AddWithValue("@typ", typ);
            cmd.Parameters.AddWithValue("@punchdt", punchdt);
            // Both timestamps come from the web server's clock, whereas insertdata and
            // AddBarcodePunch use the database's getdate().
            cmd.Parameters.AddWithValue("@crtdt", DateTime.Now);
            cmd.Parameters.AddWithValue("@crtid", crtid);
            cmd.Parameters.AddWithValue("@updtdt", DateTime.Now);
            cmd.Parameters.AddWithValue("@updtid", crtid);

            dbcon.Open();
            int i = cmd.ExecuteNonQuery();
            dbcon.Close();
            if (i == 1)
            {
                res = "Record Saved ";
            }
            else
            {
                res = "Error Occured";
            }

            return Json(res, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Builds dropdown items from DNBTYP, with id as the value and descc as the text, in
        /// whatever order the server returns rows.
        /// </summary>
        private static List<SelectListItem> populateTyp()
        {
            List<SelectListItem> typList = new List<SelectListItem>();


            using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
            {
                string strQuery = "select id,descc from asset..DNBTYP";
                using (SqlCommand cmd = new SqlCommand(strQuery))
                {
                    cmd.Connection = dbcon;
                    dbcon.Open();
                    using (SqlDataReader sdr = cmd.ExecuteReader())
                    {
                        while (sdr.Read())
                        {
                            typList.Add(new SelectListItem
                            {
                                Text = sdr["descc"].ToString(),
                                Value = sdr["id"].ToString()
                            });
                        }
                        dbcon.Close();
                    }
                    return typList;
                }
            }
        }

        /// <summary>
        /// Names the target columns explicitly and sends typ as text. Null strings become ""
        /// because AddWithValue with a null value leaves the parameter unsent and the insert fails.
        /// It returns "true" or "false" as strings.
        /// </summary>
        [WebMethod]
        public static string insertdata(string empno, int typ, string crtid, string punchdt)
        {

            string res = "";

            SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString());
            SqlCommand cmd = new SqlCommand(" insert into asset..DNBTRAN (empno,typ,punchdt,crtdt,crtid,updtdt,updtid) VALUES (@empno,@typ,@punchdt,getdate(),@crtid,getdate(),@crtid)", dbcon);
            cmd.Parameters.AddWithValue("@empno", empno ?? "");
            cmd.Parameters.AddWithValue("@typ", typ.ToString());
            cmd.Parameters.AddWithValue("@punchdt", punchdt ?? "");
            cmd.Parameters.AddWithValue("@crtid", crtid ?? "");


                    dbcon.Open();
                    int i = cmd.ExecuteNonQuery();
                    dbcon.Close();
                    if (i == 1)
                    {
                        res = "true";
                    }
                    else
                    {
                        res = "false";
                    }
            return res;

        }

        /// <summary>
        /// Fills only typlist, for the punch-type dropdown; unlike the other pages, this action
        /// does not check the session.
        /// </summary>
        [HttpGet]
        public ActionResult PunchDetail()
        {
            dashboardmodel punch = new dashboardmodel();
            punch.typlist = populateTyp();

            return View(punch);

        }

    }
}
