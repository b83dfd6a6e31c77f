/*
 * Holds one employee's dashboard record and the filters around it: staff code and name,
 * designation and department, a date range kept as dd/MM/yyyy text, lunch, breakfast and dinner
 * text, status, image path, punch times and a type. Staff code, name and both dates are required,
 * and each date must also match a day/month/year pattern. The create and update user fields fill
 * themselves from the session user name when an instance is built.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace HRSoftware.Models
{
    public class dashboardmodel
    {
        [Display(Name = "TRN No.")]
        public int trnno { get; set; }
        [Display(Name = "Employee Code Duplicate")]
        public int empcnt { get; set; }
        [Required(ErrorMessage = "Please Enter Staff Code")]
        [Display(Name = "Staff Code")]
        public string empcode { get; set; }
        [Required(ErrorMessage = "Please Enter Staff Name")]
        [Display(Name = "Name")]
        public string empname { get; set; }
        [Display(Name = "Designation")]
        public string designation { get; set; }
        [Display(Name = "Department")]
        public string department { get; set; }
        /// <summary>
        /// The pattern takes days 00 to 31, months 01 to 12 and years 1900 to 2099 with slashes, so
        /// 15/08/2021 matches while 15-08-2021 fails.
        /// </summary>
        [Display(Name = "From Date: ")]
        [Required(ErrorMessage = "From Date is required, Enter in dd/MM/yyyy format. ")]
        [RegularExpression(@"(((0|1)[0-9]|2[0-9]|3[0-1])\/(0[1-9]|1[0-2])\/((19|20)\d\d))$", ErrorMessage = "Invalid date format, Enter in dd/MM/yyyy format .")]
        public string fromdt { get; set; }

        [Display(Name = "To Date: ")]
        [Required(ErrorMessage = "To Date is required, Enter in dd/MM/yyyy format. ")]
        [RegularExpression(@"(((0|1)[0-9]|2[0-9]|3[0-1])\/(0[1-9]|1[0-2])\/((19|20)\d\d))$", ErrorMessage = "Invalid date format, Enter in dd/MM/yyyy format .")]
        public string todt { get; set; }
        [Display(Name = "Lunch")]
        public string lunch { get; set; }
        [Display(Name = "Breakfast")]
        public string breakfast { get; set; }
        [Display(Name = "Dinner")]
        public string dinner { get; set; }
        [Display(Name = "Status")]
        public string sts { get; set; }

        [Display(Name = "Image Path")]
        public string imgpth { get; set; }
        [Display(Name = "Punch DateTime ")]
        [DataType(DataType.Date)]
        public DateTime punchtm { get; set; }
        [Display(Name = "Punch Date")]
        [DataType(DataType.Date)]
        public DateTime punchdt { get; set; }
        [Display(Name = "Type")]
        public string typ { get; set; }
        public List<SelectListItem> typlist { get; set; }
        /// <summary>
        /// Read at construction, so an instance must be built inside a request: HttpContext.Current
        /// is null otherwise, and reading Session from it throws; a missing session name gives an
        /// empty string.
        /// </summary>
        [Display(Name = "Create User")]
        public string crtid { get; set; } = HttpContext.Current.Session["username"] == null ? string.Empty : HttpContext.Current.Session["username"].ToString();
        /// <summary>
        /// Takes the same session name as crtid, so both start equal.
        /// </summary>
        [Display(Name = "Update User")]
        public string updtid { get; set; } = HttpContext.Current.Session["username"] == null ? string.Empty : HttpContext.Current.Session["username"].ToString();
    }
}
