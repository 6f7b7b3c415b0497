/*
 * Exercises the portal's entry points as an outside client: an administrator reaching the
 * dashboard, sign-in refusals for a wrong password and for a disabled account, an unsigned page
 * request, and API calls with and without the right site and key. Responses are checked by status
 * code, the Location header or text in the returned HTML.
 */
using System.Net;
using Xunit;

namespace MinoVex.Tests
{
    public class StartTests
    {
        [Fact]
        public void SignInWithTheRightPasswordReachesTheDashboard()
        {
            var admin = Portal.Admin();
            var page = admin.Get("Home/Index");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("Ada Admin", page.Text());
        }

        [Fact]
        public void WrongPasswordAndDisabledAccountAreRefused()
        {
            var wrong = Portal.Client().Post("Account/Login", "email", Portal.AdminEmail, "password", "nope");
            // A refused sign-in answers 200 with the form and a message, not the 302 that a
            // successful login gives.
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
            Assert.Contains("Wrong e-mail or password", wrong.Text());

            var email = Portal.NewId("disabled") + "@example.test";
            // The account is created with the same password that is then posted, so only its
            // disabled state can cause the refusal.
            Db.AddUser(email, 100, "Secret123!", enabled: false);
            var disabled = Portal.Client().Post("Account/Login", "email", email, "password", "Secret123!");
            Assert.Contains("disabled", disabled.Text());
        }

        [Fact]
        public void UnsignedPageRequestGoesToLogin()
        {
            var response = Portal.Client().Get("User/Index");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Contains("/Account/Login", response.Headers.Location.ToString());
        }

        [Fact]
        public void ApiNeedsHttpsAndTheKey()
        {
            Assert.Equal(HttpStatusCode.OK, Portal.Api().Get("api/Firmware?versionNumber=1").StatusCode);

            var http = Portal.Client();
            http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "apiKey " + Portal.ApiKey);
            // The right key through the ordinary site client is refused with 403, while the API
            // site without the key gets 401 below.
            Assert.Equal(HttpStatusCode.Forbidden, http.Get("api/Firmware?versionNumber=1").StatusCode);

            Assert.Equal(HttpStatusCode.Unauthorized, Portal.Client(Portal.ApiSite).Get("api/Firmware?versionNumber=1").StatusCode);
        }
    }
}
