/*
 * Carries the user name and password posted from a login form; both are required, and the password
 * field renders as a masked input.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace HRSoftware.Models
{
    public class LoginModel
    {
        [Display(Name = "Enter User Name: ")]
        [Required(ErrorMessage = "The User Name is required")]
        public string userid { get; set; }
        [Display(Name = "Enter Password: ")]
        [Required(ErrorMessage = "Please Enter Password")]
        [DataType(DataType.Password)]
        public string password { get; set; }
    }
}
