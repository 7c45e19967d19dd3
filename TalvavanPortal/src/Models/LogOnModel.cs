/*
 * Binds the sign-in form: Supervisor is required, and HomeController sends its UserName with
 * Password to UserLogIn.
 */
using System.ComponentModel.DataAnnotations;
using TalvavanPortal.TalvavanServiceReference;

namespace TalvavanPortal.Models
{
    public class LogOnModel
    {
        [Required]
        [Display(Name = "Supervisor:")]
        public Agent Supervisor { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Password:")]
        public string Password { get; set; }
        
        [Display(Name = "Remember me")]
        public bool RememberMe { get; set; }
    }
}
