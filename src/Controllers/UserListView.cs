/*
 * Extends the table base with a settable list of users.
 */
using Shared.Model;
using System.Collections.Generic;
using System.Web;

namespace MinoVex.Controllers
{
    public class UserListView : TableBase
    {
        /// <summary>
        /// Starts null; the constructor leaves it unset.
        /// </summary>
        public List<User> Users { get; set; }

        public UserListView()
            : base()
        {

        }
    }
}
