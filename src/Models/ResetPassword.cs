/*
 * Pairs a Succeeded flag with a User, with no behaviour.
 */
using Shared.Model;
using System.Web;

namespace MinoVex.Models
{
    public class ResetPassword
    {
        public bool Succeeded { get; set; }
        public User User { get; set; }
    }
}
