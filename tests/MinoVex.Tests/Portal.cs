/*
 * Test helpers: HTTP clients for the running portal (pages over http, the API over https with the
 * key), direct database access for arranging rows, and the SMTP sink's mailbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MySql.Data.MySqlClient;

namespace MinoVex.Tests
{
    public static class Portal
    {
        public const string Site = "http://127.0.0.1/";
        public const string ApiSite = "https://127.0.0.1/";
        public const string ApiKey = "<api-key>";
        public const string AdminEmail = "admin@minovex.local", AdminPassword = "Admin123!";
        public const string CoachEmail = "coach@minovex.local", CoachPassword = "Coach123!";
        public const string CoachId = "coach-0001", AdminId = "admin-0001";

        /// <summary>
        /// The MINOVEX_RUN environment variable wins; otherwise the run folder is taken as three
        /// levels above the test binaries' folder plus ".run". Both the certificate and the mail
        /// folder are read from here.
        /// </summary>
        static readonly string RunDir = Environment.GetEnvironmentVariable("MINOVEX_RUN")
            ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".run"));

        /// <summary>
        /// Loaded once, on first use of Portal; if cert.pem cannot be read the type initializer
        /// throws and every Portal member fails with it.
        /// </summary>
        static readonly X509Certificate2 Certificate = new X509Certificate2(Path.Combine(RunDir, "cert.pem"));

        public static HttpClient Client(string baseAddress = Site)
        {
            // Redirects are not followed, so a login's 302 reaches SignIn and tests can assert
            // Found themselves; each client gets its own cookie container, so signed-in sessions
            // never mix.
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            // The start makes a self-signed certificate: trust exactly that one.
            handler.ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
                cert != null && cert.GetCertHashString() == Certificate.GetCertHashString();
            // Relative paths such as "Routine/List" resolve against the base address, which ends
            // in a slash so the path is appended rather than replacing a segment.
            return new HttpClient(handler) { BaseAddress = new Uri(baseAddress), Timeout = TimeSpan.FromMinutes(3) };
        }

        public static HttpResponseMessage Post(this HttpClient client, string url, params string[] form)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // Reads name/value pairs; the bound i + 1 < form.Length drops a trailing unpaired
            // name, so Post(url, "a", "1", "b") sends only a=1. Repeated names are kept in order,
            // which the RoutineItems.Index fields rely on.
            for (int i = 0; i + 1 < form.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            // Waits on the response so every test can stay synchronous; the same holds for Get,
            // Text and Send.
            return client.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
        }

        public static HttpResponseMessage Get(this HttpClient client, string url)
        {
            return client.GetAsync(url).Result;
        }

        public static string Text(this HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public static HttpClient SignIn(string email, string password)
        {
            var client = Client();
            var response = client.Post("Account/Login", "email", email, "password", password);
            // A successful login answers 302 Found; since redirects are off, any other status,
            // such as 200 with the form shown again, is taken as a refused sign-in.
            if (response.StatusCode != HttpStatusCode.Found)
                throw new InvalidOperationException("Sign-in failed for " + email);
            return client;
        }

        public static HttpClient Admin() { return SignIn(AdminEmail, AdminPassword); }

        public static HttpClient Coach() { return SignIn(CoachEmail, CoachPassword); }

        public static HttpClient Api()
        {
            var client = Client(ApiSite);
            // TryAddWithoutValidation lets the custom "apiKey" scheme through without the header
            // parser checking the value; the header then goes on every request of this client.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "apiKey " + ApiKey);
            return client;
        }

        public static HttpResponseMessage Send(this HttpClient client, HttpMethod method, string url, string json)
        {
            // Sends a raw JSON body with a UTF-8 application/json content type, for any HTTP verb
            // the caller passes.
            var request = new HttpRequestMessage(method, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            return client.SendAsync(request).Result;
        }

        /// <summary>A fresh id with a readable prefix.</summary>
        public static string NewId(string prefix)
        {
            // "N" gives 32 hex digits with no dashes; keeping 12 leaves 48 random-looking bits, so
            // NewId("user") yields "user-" plus 12 hex digits, 17 characters in all.
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>Every message the SMTP sink has received, as raw text.</summary>
        public static List<string> Mails()
        {
            var folder = Path.Combine(RunDir, "mail", "new");
            // Before any mail has arrived the folder may not exist; an empty list is returned
            // instead of an exception.
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder).Select(File.ReadAllText).ToList();
        }
    }

    public static class Db
    {
        const string ConnectionString = "server=127.0.0.1;port=3307;database=minovex;uid=minovex;pwd=minovex;SslMode=None;CharSet=utf8mb4;commandinterceptors=MinoVex.Stubs.MariaDbCollationInterceptor,MinoVex";

        static MySqlCommand Command(MySqlConnection connection, string sql, object[] parameters)
        {
            // Parameters are named by position, @p0 for the first; a null argument is bound as
            // DBNull so SQL NULL is stored, as AddActivity does for activities without a routine
            // item.
            var command = new MySqlCommand(sql, connection);
            for (int i = 0; i < parameters.Length; i++)
                command.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>Runs sql with @p0, @p1, ... bound to the parameters.</summary>
        public static int Execute(string sql, params object[] parameters)
        {
            // Each call opens and disposes its own connection, so the helpers hold no shared state
            // and can be called in any order.
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                return Command(connection, sql, parameters).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                // ExecuteScalar gives the first column of the first row, or null when no row
                // matches, so callers comparing it with Assert.Equal fail on a missing row.
                return Command(connection, sql, parameters).ExecuteScalar();
            }
        }

        /// <summary>Adds a user; accessLevel 100 makes a coach, 1000 an admin.</summary>
        public static string AddUser(string email = null, int accessLevel = 0, string password = "Secret123!", bool enabled = true, string gender = "Male", DateTime? dob = null)
        {
            // The id is reused as LastName and, by default, in the email, so a user shows up in
            // the portal as "Test " plus its id.
            var id = Portal.NewId("user");
            Execute("INSERT INTO Users (Id, FirstName, LastName, Email, Password, Gender, DOB, IsCoach, isEnabled, AccessLevel, DateCreated, DateModified) " +
                    "VALUES (@p0, 'Test', @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))",
                id, id, email ?? id + "@example.test", password, gender, dob ?? new DateTime(1990, 6, 1), accessLevel == 100, enabled, accessLevel);
            return id;
        }

        public static void AssignCoach(string coachId, string userId)
        {
            // Links a user to a coach; routine assignment in the portal is only accepted for users
            // linked this way.
            Execute("INSERT INTO CoachAssigns (Id, CoachId, UserId, DateCreated, DateModified) VALUES (@p0, @p1, @p2, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))",
                Portal.NewId("ca"), coachId, userId);
        }
    }
}
