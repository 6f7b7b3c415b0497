/*
 * Accepts an email only when MailAddress parses it and the parsed address equals the whole input,
 * so display-name forms fail and any parse exception yields false.
 */
using System.Net.Mail;
using System.Web;

namespace MinoVex.Helpers
{
    public static class Validation
    {
        public static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
