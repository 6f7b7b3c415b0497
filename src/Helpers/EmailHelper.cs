/*
 * Builds complete HTML e-mail bodies as strings, one static method per kind of message, by joining
 * fixed markup around values taken from model objects and URLs the caller passes in. No method
 * sends mail or keeps state; each returns the finished document and the caller decides what to do
 * with it. User-entered text such as names, routine names, instructions and activity titles goes
 * through the private Encode helper before insertion, and numeric activity types go through
 * GetActivityType. The three ended summaries pick one sentence from the sizes of two user lists,
 * and the activity report appends one table row per activity in a loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MinoVex.Helpers
{
    /// <summary>
    /// Holds no fields and no state, and every member is static, so the methods need no setup and
    /// can be called in any order. Two page skeletons recur. The invite, notice and admin methods
    /// share one masthead and footer marked with class attributes. The completion, ended and report
    /// methods share a second skeleton that sets colors with bgcolor attributes and ends with a
    /// style block inside body. The markup is copied into each method rather than shared, so a
    /// layout change must be repeated in every method that carries that skeleton.
    /// </summary>
    public class EmailHelper
    {
        /// <summary>
        /// Wraps a caller-supplied fragment in the masthead layout and returns the whole document.
        /// The message string is placed into the body cell exactly as given, with no Encode call,
        /// so it is read as HTML: tags in it render, and a bare ampersand or angle bracket in it is
        /// parsed as markup rather than shown as text. There is no greeting, button or footer, so
        /// the fragment is the only content below the logo.
        /// </summary>
        public static string CreateAdminEmail(string message)
        {
            // Only the head and the first rows carry CRLF sequences; whitespace between tags does
            // not change rendering, so the mix has no visible effect. The body cell reuses the
            // masthead class but sets its own 30% left and right padding, leaving the middle 40%
            // of the width for the message. For example, in a 600px-wide reading pane each side
            // gets 180px of padding and the message wraps within 240px. A null message
            // concatenates as an empty string in C#, leaving an empty cell.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>\r\n" +
                              "<head>\r\n" +
                                "<meta name='viewport' content='width=device-width, initial-scale=1.0' />\r\n" +
                                "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />\r\n" +
                                "<!-- \r\n" +
                                "The style block is collapsed on page load to save you some scrolling.\r\n" +
                                "Postmark automatically inlines all CSS properties for maximum email client \r\n" +
                                "compatibility. You can just update styles here, and Postmark does the rest.\r\n" +
                                "-->\r\n" +
                                "</head>\r\n" +
                              "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>\r\n" +
                                "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>Use this link to reset your password. The link is only valid for 24 hours.</span>\r\n" +
                                "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>\r\n" +
                                  "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>\r\n" +
                                    "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>\r\n" +
                                      "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>\r\n" +
                                        "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>\r\n" +
                                          "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>\r\n" +
                                            "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>\r\n" +
                                              "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                            "</a>" +
                                          "</td>" +
                                        "</tr>" +
                                        "<!-- Email Body -->" +
                                        "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                          "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 0 30%;'>" +
                                            message +
                                          "</td>" +
                                        "</tr>" +
                                      "</table>" +
                                    "</td>" +
                                  "</tr>" +
                                "</table>" +
                              "</body>" +
                            "</html>";
        }

        /// <summary>
        /// Builds the invitation sent to an athlete who already has an account when a coach asks to
        /// connect. user is the recipient greeted in the heading and coach is named in the sentence
        /// below it. acceptUrl and rejectUrl become the targets of the Accept and Reject buttons
        /// and are inserted as given, so they must already be complete links. Both user and coach
        /// must be non-null, since their name properties are read directly.
        /// </summary>
        public static string CreateUserExistsInviteEmail(Shared.Model.User user, Shared.Model.User coach, string acceptUrl, string rejectUrl)
        {
            // The layout nests tables: a full-width gray wrapper, a centered content table holding
            // the masthead row with the logo link, a white body row containing a 570px inner table
            // whose single cell has 35px padding, and a footer row with a second 570px table.
            // Styles are written inline on every element; browsers ignore the nonstandard prefixed
            // properties and the head comment. Each name part is encoded on its own and joined by
            // one space. The CRLF between the two inline-block buttons renders as a single space,
            // so Accept and Reject appear side by side with a small gap.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>" +
                    "<head>" +
                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                    "<title>Set up a new password for MinoVex</title>" +
                    "<!-- " +
                    "The style block is collapsed on page load to save you some scrolling." +
                    "Postmark automatically inlines all CSS properties for maximum email client " +
                    "compatibility. You can just update styles here, and Postmark does the rest." +
                    "-->" +
                    "</head>" +
                    "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>" +
                    "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>You have been invited to connect with your coach on MinoVex.</span>" +
                    "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>" +
                        "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>" +
                                "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>" +
                                    "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                "</a>" +
                                "</td>" +
                            "</tr>" +
                            "<!-- Email Body -->" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>" +
                                "<table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>" +
                                    "<!-- Body content -->" +
                                    "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                    "<td class='content-cell' style='text-align: center;font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>" +
                                        "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: center'>Hi " + Encode(user.FirstName) + " " + Encode(user.LastName) + "</h1>"+
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Coach " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + " has requested to connect with you using the MinoVex app so you can receive custom fitness routines.</p>" +
                                                  "\r\n" +
                                        "<a href='" + acceptUrl + "' class='button button--green' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #FFF;background-color: #38A949;border-top: 10px solid #38A949;border-right: 18px solid #38A949;border-left: 18px solid #38A949;border-bottom: 10px solid #38A949;border-center: 18px solid #38A949;display: inline-block;text-decoration: none;border-radius: 3px;box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16);-webkit-text-size-adjust: none;margin-top: 14px;margin-bottom: 30px;'>Accept</a>" +
                                                  "\r\n" +
                                        "<a href='" + rejectUrl + "' class='button button--green' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #FFF;background-color: #D7363B;border-top: 10px solid #D7363B;border-right: 18px solid #D7363B;border-left: 18px solid #D7363B;border-bottom: 10px solid #D7363B;border-center: 18px solid #D7363B;display: inline-block;text-decoration: none;border-radius: 3px;box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16);-webkit-text-size-adjust: none;margin-top: 14px;margin-bottom: 30px;'>Reject</a>" +
                                                  "\r\n" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Thanks," +
                                        "<br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>"+
                                    "</td>"+
                                    "</tr>"+
                                "</table>"+
                                "</td>"+
                            "</tr>"+
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>"+
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                    "<tr>" +
                                      "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                        "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                      "</td>" +
                                    "</tr>" +
                                  "</table>" +
                                "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                    "</body>" +
                "</html>";
        }

        /// <summary>
        /// Builds the invitation for someone who has no account yet, so the recipient's first and
        /// last name arrive as plain strings rather than a user object, while coach is still a
        /// model object. The only action is one download button pointing at downloadUrl; the second
        /// paragraph tells the reader that accepting happens later inside the app. coach must be
        /// non-null, and firstName and lastName go through Encode before use.
        /// </summary>
        public static string CreateUserNotExistsInviteEmail(Shared.Model.User coach, string firstName, string lastName, string downloadUrl)
        {
            // Uses the same skeleton as the existing-user invite, differing only in where the
            // greeting comes from, the two body paragraphs and a single blue button in place of
            // the green and red pair. A change to the masthead, footer or widths has to be made in
            // this copy as well as in the other invite and notice methods, because nothing is
            // shared between them.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>" +
                    "<head>" +
                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                    "<title>Set up a new password for MinoVex</title>" +
                    "<!-- " +
                    "The style block is collapsed on page load to save you some scrolling." +
                    "Postmark automatically inlines all CSS properties for maximum email client " +
                    "compatibility. You can just update styles here, and Postmark does the rest." +
                    "-->" +
                    "</head>" +
                    "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>" +
                    "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>You have been invited to use the MinoVex App.</span>" +
                    "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>" +
                        "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>" +
                                "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>" +
                                    "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                "</a>" +
                                "</td>" +
                            "</tr>" +
                            "<!-- Email Body -->" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>" +
                                "<table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>" +
                                    "<!-- Body content -->" +
                                    "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                    "<td class='content-cell' style='text-align: center;font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>" +
                                        "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: center'>Hi " + Encode(firstName) + " " + Encode(lastName) + "</h1>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>You have been invited by Coach " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + " to use the MinoVex App. Please click the link below to download the app.</p>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>You will then be able to create your account and accept this invitation from within the app.</p>" +
                                        "<a href='" + downloadUrl + "' class='button button--green' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #FFF;background-color: #009CEF;border-top: 10px solid #009CEF;border-right: 18px solid #009CEF;border-left: 18px solid #009CEF;border-bottom: 10px solid #009CEF;border-center: 18px solid #009CEF;display: inline-block;text-decoration: none;border-radius: 3px;box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16);-webkit-text-size-adjust: none;margin-top: 14px;margin-bottom: 30px;'>Download the MinoVex App</a>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Thanks," +
                                        "<br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                    "<tr>" +
                                      "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                        "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                      "</td>" +
                                    "</tr>" +
                                  "</table>" +
                                "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                    "</body>" +
                "</html>";
        }

        /// <summary>
        /// Builds the reverse invitation, where an athlete asks a coach to take them on. The
        /// greeting addresses coach, and the sentence names user as the one who sent the request.
        /// acceptUrl and rejectUrl fill the Accept and Reject buttons. The pronouns in the sentence
        /// are derived from user.Gender before the markup is built, so user must be non-null and
        /// Gender must be non-null too, because Equals is called on that value.
        /// </summary>
        public static string CreateCoachInviteEmail(Shared.Model.User user, Shared.Model.User coach, string acceptUrl, string rejectUrl)
        {
            // his holds the possessive pronoun placed before the word coach. Both pronoun variables
            // start with the masculine forms, so any Gender value other than the exact match
            // tested below keeps them.
            string his = "his";
            // him holds the object pronoun used after for in the closing clause of the sentence.
            string him = "him";
            // String.Equals with one string argument compares ordinally and case-sensitively, so
            // only the exact text Female switches the pronouns. Values such as female, FEMALE,
            // Male, an empty string or any other text leave his and him in place.
            if (user.Gender.Equals("Female"))
            {
                // For Female both variables become her, so the sentence reads to be her coach so
                // you can create fitness routines for her to complete.
                his = "her";
                // English uses her in both positions, so the object form matches the possessive
                // form set on the line above.
                him = "her";
            }
            // Same skeleton as the other invites. The pronoun variables are joined in without
            // Encode; they only ever hold the fixed words set above. The Accept and Reject anchors
            // are concatenated with nothing between them, whereas the existing-user invite puts a
            // CRLF there, so here the two inline-block buttons are not separated by a rendered
            // space.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>" +
                    "<head>" +
                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                    "<title>Set up a new password for MinoVex</title>" +
                    "<!-- " +
                    "The style block is collapsed on page load to save you some scrolling." +
                    "Postmark automatically inlines all CSS properties for maximum email client " +
                    "compatibility. You can just update styles here, and Postmark does the rest." +
                    "-->" +
                    "</head>" +
                    "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>" +
                    "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>You have been invited to be a coach on MinoVex.</span>" +
                    "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>" +
                        "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>" +
                                "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>" +
                                    "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                "</a>" +
                                "</td>" +
                            "</tr>" +
                            "<!-- Email Body -->" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>" +
                                "<table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>" +
                                    "<!-- Body content -->" +
                                    "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                    "<td class='content-cell' style='text-align: center;font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>" +
                                        "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: center'>Hi " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + "</h1>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>You have been invited by " + Encode(user.FirstName) + " " + Encode(user.LastName) + " to be " + his + " coach so you can create fitness routines for "+him+" to complete</p>" +
                                        "<a href='" + acceptUrl + "' class='button button--green' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #FFF;background-color: #38A949;border-top: 10px solid #38A949;border-right: 18px solid #38A949;border-left: 18px solid #38A949;border-bottom: 10px solid #38A949;border-center: 18px solid #38A949;display: inline-block;text-decoration: none;border-radius: 3px;box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16);-webkit-text-size-adjust: none;margin-top: 14px;margin-bottom: 30px;'>Accept</a>" +
                                        "<a href='" + rejectUrl + "' class='button button--green' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #FFF;background-color: #D7363B;border-top: 10px solid #D7363B;border-right: 18px solid #D7363B;border-left: 18px solid #D7363B;border-bottom: 10px solid #D7363B;border-center: 18px solid #D7363B;display: inline-block;text-decoration: none;border-radius: 3px;box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16);-webkit-text-size-adjust: none;margin-top: 14px;margin-bottom: 30px;'>Reject</a>" +
                                                  "\r\n" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Thanks," +
                                        "<br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                    "<tr>" +
                                      "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                        "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                      "</td>" +
                                    "</tr>" +
                                  "</table>" +
                                "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                    "</body>" +
                "</html>";
        }

        /// <summary>
        /// Tells the person who sent an invitation that it was accepted. invitee is greeted in the
        /// heading and invited is named as the one who accepted. The parameter names are used as
        /// given: here invitee is the recipient, which is the reverse of CreateCanceledInviteEmail.
        /// Both users must be non-null. The mail has no buttons and no links apart from the logo
        /// and footer.
        /// </summary>
        public static string CreateAcceptedInviteEmail(Shared.Model.User invitee, Shared.Model.User invited)
        {
            // Same invite skeleton, but the content cell's style has no text-align, so centering
            // comes from the text-align set on the heading and on each paragraph. The body holds
            // only the greeting, one sentence and the sign-off.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>" +
                    "<head>" +
                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                    "<title>Set up a new password for MinoVex</title>" +
                    "<!-- " +
                    "The style block is collapsed on page load to save you some scrolling." +
                    "Postmark automatically inlines all CSS properties for maximum email client " +
                    "compatibility. You can just update styles here, and Postmark does the rest." +
                    "-->" +
                    "</head>" +
                    "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>" +
                    "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>Use this link to reset your password. The link is only valid for 24 hours.</span>" +
                    "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>" +
                        "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>" +
                                "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>" +
                                    "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                "</a>" +
                                "</td>" +
                            "</tr>" +
                            "<!-- Email Body -->" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>" +
                                "<table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>" +
                                    "<!-- Body content -->" +
                                    "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                    "<td class='content-cell' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>" +
                                        "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: center'>Hi " + Encode(invitee.FirstName) + " " + Encode(invitee.LastName) + "</h1>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>" + Encode(invited.FirstName) + " " + Encode(invited.LastName) + " has accepted your invitation to connect with you using the MinoVex app.</p>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Thanks," +
                                        "<br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                    "<tr>" +
                                      "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                        "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                      "</td>" +
                                    "</tr>" +
                                  "</table>" +
                                "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                    "</body>" +
                "</html>";
        }


        /// <summary>
        /// Mirrors the accepted notice with the verb changed: the sender of the invitation,
        /// invitee, is greeted, and invited is named as having rejected it. The roles match
        /// CreateAcceptedInviteEmail exactly, so the same pair of users can be passed to either
        /// method depending on the response.
        /// </summary>
        public static string CreateDeclinedInviteEmail(Shared.Model.User invitee, Shared.Model.User invited)
        {
            // The markup matches the accepted notice except for the word rejected and the
            // indentation of the C# source. Indentation of the source has no effect on the output,
            // since only the quoted literals are joined into the string.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>" +
                    "<head>" +
                        "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                        "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                        "<title>Set up a new password for MinoVex</title>" +
                        "<!-- " +
                        "The style block is collapsed on page load to save you some scrolling." +
                        "Postmark automatically inlines all CSS properties for maximum email client " +
                        "compatibility. You can just update styles here, and Postmark does the rest." +
                        "-->" +
                        "</head>" +
                    "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>" +
                        "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>Use this link to reset your password. The link is only valid for 24 hours.</span>" +
                        "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>" +
                        "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>" +
                                    "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>" +
                                    "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                    "</a>" +
                                "</td>" +
                                "</tr>" +
                                "<!-- Email Body -->" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>" +
                                    "<table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>" +
                                    "<!-- Body content -->" +
                                    "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                        "<td class='content-cell' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>" +
                                        "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: center'>Hi " + Encode(invitee.FirstName) + " " + Encode(invitee.LastName) + "</h1>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>" + Encode(invited.FirstName) + " " + Encode(invited.LastName) + " has rejected your invitation to connect with you using the MinoVex app.</p>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Thanks," +
                                            "<br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>" +
                                        "</td>" +
                                    "</tr>" +
                                    "</table>" +
                                "</td>" +
                                "</tr>" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                    "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                      "<tr>" +
                                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                          "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                        "</td>" +
                                      "</tr>" +
                                    "</table>" +
                                "</td>" +
                                "</tr>" +
                            "</table>" +
                            "</td>" +
                        "</tr>" +
                        "</table>" +
                    "</body>" +
                    "</html>";
        }

        /// <summary>
        /// Tells the person who was invited that the invitation was withdrawn. The roles are
        /// swapped relative to the accepted and declined notices: invited is greeted in the heading
        /// and invitee is named as the one who canceled. Passing the same arguments as for an
        /// acceptance therefore greets the other person. Both users must be non-null.
        /// </summary>
        public static string CreateCanceledInviteEmail(Shared.Model.User invitee, Shared.Model.User invited)
        {
            // Uses the invite skeleton with a text-only body. The heading reads from invited and
            // the sentence from invitee, so swapping the arguments swaps who is greeted and who is
            // named.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>" +
                      "<head>" +
                        "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                        "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                        "<title>Set up a new password for MinoVex</title>" +
                        "<!-- " +
                        "The style block is collapsed on page load to save you some scrolling." +
                        "Postmark automatically inlines all CSS properties for maximum email client " +
                        "compatibility. You can just update styles here, and Postmark does the rest." +
                        "-->" +
                        "</head>" +
                      "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>" +
                        "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>Use this link to reset your password. The link is only valid for 24 hours.</span>" +
                        "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>" +
                          "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                              "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                  "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>" +
                                    "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>" +
                                      "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                    "</a>" +
                                  "</td>" +
                                "</tr>" +
                                "<!-- Email Body -->" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                  "<td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>" +
                                    "<table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>" +
                                      "<!-- Body content -->" +
                                      "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                        "<td class='content-cell' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>" +
                                          "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: center'>Hi " + Encode(invited.FirstName) + " " + Encode(invited.LastName) + "</h1>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>" + Encode(invitee.FirstName) + " " + Encode(invitee.LastName) + " has canceled your invitation to connect with you using the MinoVex app.</p>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Thanks," +
                                            "<br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>" +
                                        "</td>" +
                                      "</tr>" +
                                    "</table>" +
                                  "</td>" +
                                "</tr>" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                  "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                    "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                      "<tr>" +
                                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                          "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                        "</td>" +
                                      "</tr>" +
                                    "</table>" +
                                  "</td>" +
                                "</tr>" +
                              "</table>" +
                            "</td>" +
                          "</tr>" +
                        "</table>" +
                      "</body>" +
                    "</html>";
        }

        /// <summary>
        /// Variant of the canceled notice for an invitation sent to someone with no account. The
        /// recipient's names come in as firstName and lastName strings, the same shape as the
        /// string parameters of CreateUserNotExistsInviteEmail, and invitee is the user who
        /// canceled. invitee must be non-null, since its name properties are read directly.
        /// </summary>
        public static string CreateCanceledInviteEmailNoUser(Shared.Model.User invitee, string firstName, string lastName)
        {
            // Same skeleton and wording as CreateCanceledInviteEmail; only the heading differs,
            // taking the two strings through Encode instead of reading a user object.
            return "<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>" +
                      "<head>" +
                        "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                        "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                        "<title>Set up a new password for MinoVex</title>" +
                        "<!-- " +
                        "The style block is collapsed on page load to save you some scrolling." +
                        "Postmark automatically inlines all CSS properties for maximum email client " +
                        "compatibility. You can just update styles here, and Postmark does the rest." +
                        "-->" +
                        "</head>" +
                      "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>" +
                        "<span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>Use this link to reset your password. The link is only valid for 24 hours.</span>" +
                        "<table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>" +
                          "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                            "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                              "<table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                  "<td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>" +
                                    "<a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>" +
                                      "<img src='https://storage.minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />" +
                                    "</a>" +
                                  "</td>" +
                                "</tr>" +
                                "<!-- Email Body -->" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                  "<td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>" +
                                    "<table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>" +
                                      "<!-- Body content -->" +
                                      "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                        "<td class='content-cell' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>" +
                                          "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: center'>Hi " + Encode(firstName) + " " + Encode(lastName) + "</h1>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>" + Encode(invitee.FirstName) + " " + Encode(invitee.LastName) + " has canceled your invitation to connect with you using the MinoVex app.</p>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: center;margin-top: 0;color: #74787E;font-size: 16px'>Thanks," +
                                            "<br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>" +
                                        "</td>" +
                                      "</tr>" +
                                    "</table>" +
                                  "</td>" +
                                "</tr>" +
                                "<tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                  "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>" +
                                    "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                      "<tr>" +
                                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                          "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                        "</td>" +
                                      "</tr>" +
                                    "</table>" +
                                  "</td>" +
                                "</tr>" +
                              "</table>" +
                            "</td>" +
                          "</tr>" +
                        "</table>" +
                      "</body>" +
                    "</html>";
        }

        /// <summary>
        /// Builds the notice a coach receives when an athlete completes an activity. user is the
        /// athlete and coach the recipient. The sentence takes the activity type and creation date
        /// from activity, the routine title from routine and the instruction text from routineItem,
        /// so all five objects must be non-null. activityurl appears twice: once as the button
        /// target and once as plain text under the sign-off for readers whose client does not
        /// follow the button.
        /// </summary>
        public static string CreateRoutineCompleteEmail(Shared.Model.User user, Shared.Model.User coach, Shared.Model.Activity activity, Shared.Model.Routine routine, Shared.Model.RoutineItem routineItem, string activityurl)
        {
            // Built on the second skeleton: background colors are set both with bgcolor attributes
            // and with inline styles, the logo comes from a different image forced to 300px wide,
            // and a style block restating the body rules closes the document inside body. The date
            // uses the format dd MMM yyyy under the current culture, so day 7 prints as 07, the
            // month as its abbreviated name in that culture, and the year as four digits. The
            // label from GetActivityType is inserted without Encode; every other piece of user
            // text is encoded.
            return "<html xmlns='http://www.w3.org/1999/xhtml'>" +
                      "<head>" +
                        "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                        "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                        "<title>An activity has been completed</title>" +
                      "</head>" +
                      "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; height: 100%; line-height: 1.4; color: #74787E; -webkit-text-size-adjust: none; background-color: #F2F4F6; margin: 0;' bgcolor='#F2F4F6'>" +
                        "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; background-color: #F2F4F6; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0' bgcolor='#F2F4F6'>" +
                          "<tr>" +
                            "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                              "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0'>" +
                                "<tr>" +
                                  "<td style='text-align: center; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 25px 0;' align='center'>" +
                                    "<a href='https://minovex.example' style='font-size: 16px; font-weight: bold; color: #bbbfc3; text-decoration: none; text-shadow: 0 1px 0 white; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                      "<img src='http://app.minovex.example/Content/Theme/Images/MinoVex.png' style='width:300px;'/>" +
                                    "</a>" +
                                  "</td>" +
                                "</tr>" +
                                "<tr>" +
                                  "<td width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; border-top-color: #EDEFF2; border-top-style: solid; border-top-width: 1px; border-bottom-style: solid; border-bottom-width: 1px; border-bottom-color: #EDEFF2; background-color: #FFFFFF; margin: 0; padding: 0;' bgcolor='#FFFFFF'>" +
                                    "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; background-color: #FFFFFF; margin: 0 auto; padding: 0;' bgcolor='#FFFFFF'>" +
                                      "<tr>" +
                                        "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                          "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 0; color: #2F3133; font-size: 19px; font-weight: bold; text-align: center;' align='center'>Hi " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + ",</h1>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>" + Encode(user.FirstName) + " " + Encode(user.LastName) + " has completed a <b style='color: #2F3133;'>" + GetActivityType(activity.Type) + "</b> activity as part of the routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> on the <b style='color: #2F3133;'>" + activity.DateCreated.ToString("dd MMM yyyy") + "</b> with the instruction of <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b></p>" +
                                          "<table align='center' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 30px auto; padding: 0;'>" +
                                            "<tr>" +
                                              "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                            "\r\n" +
                                                "<table width='100%' border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                  "<tr>" +
                                                    "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                      "<table border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                        "<tr>" +
                                                          "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                            "<a href='"+activityurl+"' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #FFF; width: 100% !important; display: inline-block; text-decoration: none; border-radius: 3px; box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16); -webkit-text-size-adjust: none; background-color: #009CEF; border-color: #009cef; border-style: solid; border-width: 10px 18px; text-align: center; font-size:16px;'>View Completed Activity</a>" +
                                                          "</td>" +
                                                        "</tr>" +
                                                      "</table>" +
                                                    "</td>" +
                                                  "</tr>" +
                                                "</table>" +
                                              "</td>" +
                                            "</tr>" +
                                          "</table>" +
                                          "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>Thanks," +
                                            "<br>The MinoVex Team</p>" +
                      "\r\n" +
                                      "<table style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 25px; padding-top: 25px; border-top-width: 1px; border-top-color: #EDEFF2; border-top-style: solid;'>" +
                                        "<tr>" +
                                          "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>If you’re having trouble with the button above, copy and paste the URL below into your web browser.</p>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>"+activityurl+"</p>" +
                                          "</td>" +
                                        "</tr>" +
                                      "</table>" +
                                    "</td>" +
                                  "</tr>" +
                                "</table>" +
                              "</td>" +
                            "</tr>" +
                            "<tr>" +
                              "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                  "<tr>" +
                                    "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                      "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                      "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                    "</td>" +
                                  "</tr>" +
                                "</table>" +
                              "</td>" +
                            "</tr>" +
                          "</table>" +
                        "</td>" +
                      "</tr>" +
                    "</table>" +
                    "<style type='text/css'>" +
                    "body {" +
                    "width: 100% !important;" +
                    "height: 100% !important;" +
                    "margin: 0 !important;" +
                    "line-height: 1.4 !important;" +
                    "background-color: #F2F4F6 !important;" +
                    "color: #74787E !important;" +
                    "-webkit-text-size-adjust: none !important;" +
                    "}" +
                    "</style>" +
                    "</body>" +
                    "</html>";
        }

        /// <summary>
        /// Builds the summary a coach gets when a routine ends, split into users who completed it
        /// and users who did not. The document is built in three steps: a fixed head ending with
        /// the greeting, one summary paragraph chosen from the two list sizes, and a fixed tail
        /// holding the View Routine button, the plain-text URL and the footer. The steps must stay
        /// in this order because each one appends to the end of message. Both lists, coach and
        /// routine must be non-null.
        /// </summary>
        public static string CreateRoutineEndedEmail(List<Shared.Model.User> finishedUsers, List<Shared.Model.User> notFinishedUsers, Shared.Model.User coach, Shared.Model.Routine routine, string routineurl)
        {
            // Holds the document from the start up to and including the greeting heading. The
            // body, tables, rows and cells it opens stay open until the tail appended after the
            // branch closes them, so this part and the tail have to be edited together.
            string message = "<html xmlns='http://www.w3.org/1999/xhtml'>" +
                                  "<head>" +
                                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                                    "<title>A routine has ended</title>" +
                                  "</head>" +
                                  "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; height: 100%; line-height: 1.4; color: #74787E; -webkit-text-size-adjust: none; background-color: #F2F4F6; margin: 0;' bgcolor='#F2F4F6'>" +
                                    "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; background-color: #F2F4F6; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0' bgcolor='#F2F4F6'>" +
                                      "<tr>" +
                                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                          "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0'>" +
                                            "<tr>" +
                                              "<td style='text-align: center; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 25px 0;' align='center'>" +
                                                "<a href='https://minovex.example' style='font-size: 16px; font-weight: bold; color: #bbbfc3; text-decoration: none; text-shadow: 0 1px 0 white; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                  "<img src='http://app.minovex.example/Content/Theme/Images/MinoVex.png' style='width:300px;'/>" +
                                                "</a>" +
                                              "</td>" +
                                            "</tr>" +
                                            "<tr>" +
                                              "<td width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; border-top-color: #EDEFF2; border-top-style: solid; border-top-width: 1px; border-bottom-style: solid; border-bottom-width: 1px; border-bottom-color: #EDEFF2; background-color: #FFFFFF; margin: 0; padding: 0;' bgcolor='#FFFFFF'>" +
                                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; background-color: #FFFFFF; margin: 0 auto; padding: 0;' bgcolor='#FFFFFF'>" +
                                                  "<tr>" +
                                                    "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                                      "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 0; color: #2F3133; font-size: 19px; font-weight: bold; text-align: center;' align='center'>Hi " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + ",</h1>";

            // The branches cover every pairing of zero, one and more than one across the two lists
            // except both empty. When both lists are empty no branch matches, nothing is appended,
            // and the email goes straight from the greeting to the button. Count() on a List reads
            // its stored count, so repeating the call in every test adds no enumeration. This
            // first branch handles more than one user on each side, for example 4 finished and 3
            // not finished.
            if (finishedUsers.Count() > 1 && notFinishedUsers.Count() > 1)
            {
                // For 4 and 3 the sentence reads: the routine has ended, there have been 4 users
                // who have completed the routine and 3 users who have not. The counts are integers
                // joined directly into the string; only the routine name passes through Encode.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, there have been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed the routine and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not.</p>";
            }
            else if (finishedUsers.Count() > 1 && notFinishedUsers.Count() == 1)
            {
                // Several finished and exactly one not finished, for example 5 and 1: the second
                // count is followed by the singular user who has not. Only counts are printed; the
                // one remaining user is not named, unlike the branches below where a list with one
                // user is paired with a list of zero or one.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, there has been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed the routine and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> user who has not.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() > 1)
            {
                // Exactly one finished and several not, for example 1 and 6: the singular form is
                // used for the finished side and the plural for the rest. Again only the counts
                // appear, not any names.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, there has been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> user who has completed the routine and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not.</p>";
            }
            else if (finishedUsers.Count() > 1 && notFinishedUsers.Count() == 0)
            {
                // Everyone finished and there is more than one of them, for example 3 and 0: the
                // sentence reports all 3 users and does not mention the empty list. With 1 and 0
                // this test fails because it needs more than one, and the single-user branch
                // further down takes over.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, all <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed the routine.</p>";
            }
            else if (finishedUsers.Count() == 0 && notFinishedUsers.Count() > 1)
            {
                // Nobody finished and more than one user did not, for example 0 and 5: the
                // sentence reports all 5 users as not having completed the routine. The finished
                // list is read only for its count.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, all <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not completed the routine.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() == 0)
            {
                // A single user finished and nobody is left outstanding, so that user's name
                // replaces the count. The branch condition guarantees the list holds exactly one
                // element, so FirstOrDefault returns that user on both reads; the same holds in
                // the two branches after this one.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, <b style='color: #2F3133;'>" + Encode(finishedUsers.FirstOrDefault().FirstName) + " " + Encode(finishedUsers.FirstOrDefault().LastName) + "</b> has completed the routine.</p>";
            }
            else if (finishedUsers.Count() == 0 && notFinishedUsers.Count() == 1)
            {
                // The single user who did not finish is named in place of a count, using the same
                // pattern of first and last name encoded separately and joined by a space.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, <b style='color: #2F3133;'>" + Encode(notFinishedUsers.FirstOrDefault().FirstName) + " " + Encode(notFinishedUsers.FirstOrDefault().LastName) + "</b> has not completed the routine.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() == 1)
            {
                // One user on each side: both are named, the finished one first and the
                // outstanding one second, each list read through FirstOrDefault because each holds
                // exactly one element.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The routine <b style='color: #2F3133;'>" + Encode(routine.Name) + "</b> has ended, <b style='color: #2F3133;'>" + Encode(finishedUsers.FirstOrDefault().FirstName) + " " + Encode(finishedUsers.FirstOrDefault().LastName) + "</b> has completed the routine and <b style='color: #2F3133;'>" + Encode(notFinishedUsers.FirstOrDefault().FirstName) + " " + Encode(notFinishedUsers.FirstOrDefault().LastName) + "</b> has not</p>";
            }

            // Appends the fixed tail. The button sits three tables deep inside a centered table
            // with a 30px margin above and below, and routineurl fills both the button's href and
            // the visible text under the sign-off. The closing tags here are written to match what
            // the head left open, then the footer row and the trailing body style block follow, so
            // the head, the chosen paragraph and this tail only fit together when they are kept in
            // step.
            message = message + "<table align='center' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;" +
                                                "box-sizing: border-box; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 30px " +
                                                "auto; padding: 0;'>" +
                                        "<tr>" +
                                            "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                            "\r\n" +
                                            "<table width='100%' border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                "<tr>" +
                                                "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                    "<table border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                    "<tr>" +
                                                        "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                        "<a href='"+ routineurl + "' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #FFF; width: 100% !important; display: inline-block; text-decoration: none; border-radius: 3px; box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16); -webkit-text-size-adjust: none; background-color: #009CEF; border-color: #009cef; border-style: solid; border-width: 10px 18px; text-align: center; font-size:16px;'>View Routine</a>" +
                                                        "</td>" +
                                                    "</tr>" +
                                                    "</table>" +
                                                "</td>" +
                                                "</tr>" +
                                            "</table>" +
                                            "</td>" +
                                        "</tr>" +
                                        "</table>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>Thanks," +
                                        "<br>The MinoVex Team</p>" +
                      "\r\n" +
                                        "<table style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 25px; padding-top: 25px; border-top-width: 1px; border-top-color: #EDEFF2; border-top-style: solid;'>" +
                                        "<tr>" +
                                            "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>If you’re having trouble with the button above, copy and paste the URL below into your web browser.</p>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>" + routineurl + "</p>" +
                                            "</td>" +
                                        "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "<tr>" +
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                    "<tr>" +
                                    "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                        "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                "<style type='text/css'>" +
                "body {" +
                "width: 100% !important;" +
                "height: 100% !important;" +
                "margin: 0 !important;" +
                "line-height: 1.4 !important;" +
                "background-color: #F2F4F6 !important;" +
                "color: #74787E !important;" +
                "-webkit-text-size-adjust: none !important;" +
                "}" +
                "</style>" +
                "</body>" +
                "</html>";

            // Returns the assembled string; nothing is cached, so each call rebuilds the whole
            // document from its arguments.
            return message;
        }

        /// <summary>
        /// Same three-part pattern as CreateRoutineEndedEmail, but for a single routine item: the
        /// summary names the item by its Instruction text and says activity where the routine
        /// version says routine. The button still reads View Routine and points at routineurl.
        /// finishedUsers, notFinishedUsers, coach and routineItem must be non-null.
        /// </summary>
        public static string CreateRoutineItemEndedEmail(List<Shared.Model.User> finishedUsers, List<Shared.Model.User> notFinishedUsers, Shared.Model.User coach, Shared.Model.RoutineItem routineItem, string routineurl)
        {
            // Head up to the greeting, matching the routine version apart from the title text. The
            // tags it leaves open are closed by the tail appended after the branch, so changes to
            // the nesting here need the matching change there.
            string message = "<html xmlns='http://www.w3.org/1999/xhtml'>" +
                                  "<head>" +
                                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                                    "<title>An activity has ended</title>" +
                                  "</head>" +
                                  "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; height: 100%; line-height: 1.4; color: #74787E; -webkit-text-size-adjust: none; background-color: #F2F4F6; margin: 0;' bgcolor='#F2F4F6'>" +
                                    "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; background-color: #F2F4F6; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0' bgcolor='#F2F4F6'>" +
                                      "<tr>" +
                                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                          "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0'>" +
                                            "<tr>" +
                                              "<td style='text-align: center; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 25px 0;' align='center'>" +
                                                "<a href='https://minovex.example' style='font-size: 16px; font-weight: bold; color: #bbbfc3; text-decoration: none; text-shadow: 0 1px 0 white; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                  "<img src='http://app.minovex.example/Content/Theme/Images/MinoVex.png' style='width:300px;'/>" +
                                                "</a>" +
                                              "</td>" +
                                            "</tr>" +
                                            "<tr>" +
                                              "<td width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; border-top-color: #EDEFF2; border-top-style: solid; border-top-width: 1px; border-bottom-style: solid; border-bottom-width: 1px; border-bottom-color: #EDEFF2; background-color: #FFFFFF; margin: 0; padding: 0;' bgcolor='#FFFFFF'>" +
                                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; background-color: #FFFFFF; margin: 0 auto; padding: 0;' bgcolor='#FFFFFF'>" +
                                                  "<tr>" +
                                                    "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                                      "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 0; color: #2F3133; font-size: 19px; font-weight: bold; text-align: center;' align='center'>Hi " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + ",</h1>";

            // Picks one summary sentence from the two list sizes, testing the pairings in the same
            // order as the routine version so the two methods stay parallel. When both lists are
            // empty no branch runs and no paragraph is added. This branch takes two or more on
            // each side, for example 2 and 2.
            if (finishedUsers.Count() > 1 && notFinishedUsers.Count() > 1)
            {
                // With 2 and 2 the encoded instruction appears in bold, followed by there have
                // been 2 users who have completed the activity and 2 users who have not. Because
                // the instruction goes through Encode, angle brackets or ampersands in it show as
                // typed.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, there have been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed the activity and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not.</p>";
            }
            else if (finishedUsers.Count() > 1 && notFinishedUsers.Count() == 1)
            {
                // Several finished with exactly one outstanding, for example 7 and 1: the text
                // ends with 1 user who has not, and the outstanding user is not named.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, there has been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed the activity and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> user who has not.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() > 1)
            {
                // Exactly one finished against several outstanding, for example 1 and 4: the
                // singular user who has completed is followed by 4 users who have not.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, there has been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> user who has completed the activity and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not.</p>";
            }
            else if (finishedUsers.Count() > 1 && notFinishedUsers.Count() == 0)
            {
                // All finished and more than one of them, for example 6 and 0: the text reports
                // all 6 users. A single finisher with an empty other list fails this test and
                // reaches the named branch below instead.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, all <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed the activity.</p>";
            }
            else if (finishedUsers.Count() == 0 && notFinishedUsers.Count() > 1)
            {
                // None finished and more than one outstanding, for example 0 and 3: the text
                // reports all 3 users as not having completed the activity.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, all <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not completed the activity.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() == 0)
            {
                // Exactly one finisher and nobody outstanding: the first element is read once for
                // each name part, and both reads return the same user because the list holds only
                // that one.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, <b style='color: #2F3133;'>" + Encode(finishedUsers.FirstOrDefault().FirstName) + " " + Encode(finishedUsers.FirstOrDefault().LastName) + "</b> has completed the activity.</p>";
            }
            else if (finishedUsers.Count() == 0 && notFinishedUsers.Count() == 1)
            {
                // Exactly one outstanding user and no finishers: that user's encoded first and
                // last name take the place of a count.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, <b style='color: #2F3133;'>" + Encode(notFinishedUsers.FirstOrDefault().FirstName) + " " + Encode(notFinishedUsers.FirstOrDefault().LastName) + "</b> has not completed the activity.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() == 1)
            {
                // One user on each side: both are named, the finisher first, each read through
                // FirstOrDefault from a list that holds exactly one element.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The activity <b style='color: #2F3133;'>" + Encode(routineItem.Instruction) + "</b> has ended, <b style='color: #2F3133;'>" + Encode(finishedUsers.FirstOrDefault().FirstName) + " " + Encode(finishedUsers.FirstOrDefault().LastName) + "</b> has completed the activity and <b style='color: #2F3133;'>" + Encode(notFinishedUsers.FirstOrDefault().FirstName) + " " + Encode(notFinishedUsers.FirstOrDefault().LastName) + "</b> has not</p>";
            }

            // Appends the same tail as the routine version: routineurl fills both the button and
            // the plain-text copy under the sign-off, and the closing tags match those the head
            // left open before the footer and trailing style block are added.
            message = message + "<table align='center' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;" +
                                                "box-sizing: border-box; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 30px " +
                                                "auto; padding: 0;'>" +
                                        "<tr>" +
                                            "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                            "\r\n" +
                                            "<table width='100%' border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                "<tr>" +
                                                "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                    "<table border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                    "<tr>" +
                                                        "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                        "<a href='" + routineurl + "' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #FFF; width: 100% !important; display: inline-block; text-decoration: none; border-radius: 3px; box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16); -webkit-text-size-adjust: none; background-color: #009CEF; border-color: #009cef; border-style: solid; border-width: 10px 18px; text-align: center; font-size:16px;'>View Routine</a>" +
                                                        "</td>" +
                                                    "</tr>" +
                                                    "</table>" +
                                                "</td>" +
                                                "</tr>" +
                                            "</table>" +
                                            "</td>" +
                                        "</tr>" +
                                        "</table>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>Thanks," +
                                        "<br>The MinoVex Team</p>" +
                      "\r\n" +
                                        "<table style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 25px; padding-top: 25px; border-top-width: 1px; border-top-color: #EDEFF2; border-top-style: solid;'>" +
                                        "<tr>" +
                                            "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>If you’re having trouble with the button above, copy and paste the URL below into your web browser.</p>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>" + routineurl + "</p>" +
                                            "</td>" +
                                        "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "<tr>" +
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                    "<tr>" +
                                    "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                        "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                "<style type='text/css'>" +
                "body {" +
                "width: 100% !important;" +
                "height: 100% !important;" +
                "margin: 0 !important;" +
                "line-height: 1.4 !important;" +
                "background-color: #F2F4F6 !important;" +
                "color: #74787E !important;" +
                "-webkit-text-size-adjust: none !important;" +
                "}" +
                "</style>" +
                "</body>" +
                "</html>";

            // Returns the assembled document; every call builds it afresh from its arguments.
            return message;
        }

        /// <summary>
        /// Same three-part pattern for the end of an exercise reminder. The sentences speak of the
        /// reminder and of completing an activity, and name no routine or instruction. The button
        /// reads View Routine and points at routineurl. finishedUsers, notFinishedUsers and coach
        /// must be non-null.
        /// </summary>
        public static string CreateReminderEndedEmail(List<Shared.Model.User> finishedUsers, List<Shared.Model.User> notFinishedUsers, Shared.Model.User coach, Shared.Model.RoutineItem routineItem, string routineurl)
        {
            // Head up to the greeting, identical in content to the routine item version including
            // its title. As in the other ended summaries, the tags opened here are closed only by
            // the tail appended after the branch.
            string message = "<html xmlns='http://www.w3.org/1999/xhtml'>" +
                                  "<head>" +
                                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                                    "<title>An activity has ended</title>" +
                                  "</head>" +
                                  "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; height: 100%; line-height: 1.4; color: #74787E; -webkit-text-size-adjust: none; background-color: #F2F4F6; margin: 0;' bgcolor='#F2F4F6'>" +
                                    "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; background-color: #F2F4F6; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0' bgcolor='#F2F4F6'>" +
                                      "<tr>" +
                                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                          "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0'>" +
                                            "<tr>" +
                                              "<td style='text-align: center; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 25px 0;' align='center'>" +
                                                "<a href='https://minovex.example' style='font-size: 16px; font-weight: bold; color: #bbbfc3; text-decoration: none; text-shadow: 0 1px 0 white; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                  "<img src='http://app.minovex.example/Content/Theme/Images/MinoVex.png' style='width:300px;'/>" +
                                                "</a>" +
                                              "</td>" +
                                            "</tr>" +
                                            "<tr>" +
                                              "<td width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; border-top-color: #EDEFF2; border-top-style: solid; border-top-width: 1px; border-bottom-style: solid; border-bottom-width: 1px; border-bottom-color: #EDEFF2; background-color: #FFFFFF; margin: 0; padding: 0;' bgcolor='#FFFFFF'>" +
                                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; background-color: #FFFFFF; margin: 0 auto; padding: 0;' bgcolor='#FFFFFF'>" +
                                                  "<tr>" +
                                                    "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                                      "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 0; color: #2F3133; font-size: 19px; font-weight: bold; text-align: center;' align='center'>Hi " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + ",</h1>";

            // Selects the summary sentence with the same pairing order as the other two ended
            // summaries; when both lists are empty nothing is appended and the greeting is
            // followed directly by the button. This branch takes more than one on each side, for
            // example 8 finished and 2 not.
            if (finishedUsers.Count() > 1 && notFinishedUsers.Count() > 1)
            {
                // For 8 and 2 the text reads: the exercise reminder you sent has ended, there have
                // been 8 users who have completed an activity and 2 users who have not. Only the
                // counts are inserted, so nothing here needs encoding.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, there have been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed an activity and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not.</p>";
            }
            else if (finishedUsers.Count() > 1 && notFinishedUsers.Count() == 1)
            {
                // Several finished and exactly one outstanding, for example 3 and 1: the last
                // clause switches to the singular 1 user who has not.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, there has been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed an activity and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> user who has not.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() > 1)
            {
                // Exactly one finished and several outstanding, for example 1 and 5: the first
                // clause uses the singular form and the second the plural.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, there has been <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> user who has completed an activity and <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not.</p>";
            }
            else if (finishedUsers.Count() > 1 && notFinishedUsers.Count() == 0)
            {
                // Everyone finished and more than one of them, for example 4 and 0: the text
                // reports all 4 users; the case of exactly one finisher is left to the named
                // branch below.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, all <b style='color: #2F3133;'>" + finishedUsers.Count() + "</b> users who have completed an activity.</p>";
            }
            else if (finishedUsers.Count() == 0 && notFinishedUsers.Count() > 1)
            {
                // Nobody finished and more than one outstanding, for example 0 and 2: the text
                // reports all 2 users as not having completed an activity.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, all <b style='color: #2F3133;'>" + notFinishedUsers.Count() + "</b> users who have not completed an activity.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() == 0)
            {
                // Exactly one finisher and no one outstanding: the finisher is named, both name
                // parts read from the single element of finishedUsers.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, <b style='color: #2F3133;'>" + Encode(finishedUsers.FirstOrDefault().FirstName) + " " + Encode(finishedUsers.FirstOrDefault().LastName) + "</b> has completed an activity.</p>";
            }
            else if (finishedUsers.Count() == 0 && notFinishedUsers.Count() == 1)
            {
                // Exactly one outstanding user and no finishers: that user is named, both name
                // parts read from the single element of notFinishedUsers.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, <b style='color: #2F3133;'>" + Encode(notFinishedUsers.FirstOrDefault().FirstName) + " " + Encode(notFinishedUsers.FirstOrDefault().LastName) + "</b> has not completed an activity.</p>";
            }
            else if (finishedUsers.Count() == 1 && notFinishedUsers.Count() == 1)
            {
                // One on each side: the finisher is named first and the outstanding user second,
                // each taken as the only element of its list.
                message = message + "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>The exercise reminder you sent has ended, <b style='color: #2F3133;'>" + Encode(finishedUsers.FirstOrDefault().FirstName) + " " + Encode(finishedUsers.FirstOrDefault().LastName) + "</b> has completed an activity and <b style='color: #2F3133;'>" + Encode(notFinishedUsers.FirstOrDefault().FirstName) + " " + Encode(notFinishedUsers.FirstOrDefault().LastName) + "</b> has not</p>";
            }

            // Appends the same tail as the other ended summaries, with routineurl used for the
            // button and for the plain-text copy, then closes the head's open tags and adds the
            // footer and trailing style block.
            message = message + "<table align='center' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;" +
                                                "box-sizing: border-box; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 30px " +
                                                "auto; padding: 0;'>" +
                                        "<tr>" +
                                            "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                            "\r\n" +
                                            "<table width='100%' border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                "<tr>" +
                                                "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                    "<table border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                    "<tr>" +
                                                        "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                                        "<a href='" + routineurl + "' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #FFF; width: 100% !important; display: inline-block; text-decoration: none; border-radius: 3px; box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16); -webkit-text-size-adjust: none; background-color: #009CEF; border-color: #009cef; border-style: solid; border-width: 10px 18px; text-align: center; font-size:16px;'>View Routine</a>" +
                                                        "</td>" +
                                                    "</tr>" +
                                                    "</table>" +
                                                "</td>" +
                                                "</tr>" +
                                            "</table>" +
                                            "</td>" +
                                        "</tr>" +
                                        "</table>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>Thanks," +
                                        "<br>The MinoVex Team</p>" +
                      "\r\n" +
                                        "<table style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 25px; padding-top: 25px; border-top-width: 1px; border-top-color: #EDEFF2; border-top-style: solid;'>" +
                                        "<tr>" +
                                            "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>If you’re having trouble with the button above, copy and paste the URL below into your web browser.</p>" +
                                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>" + routineurl + "</p>" +
                                            "</td>" +
                                        "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "<tr>" +
                                "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                                    "<tr>" +
                                    "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                        "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                                        "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                                    "</td>" +
                                    "</tr>" +
                                "</table>" +
                                "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                "<style type='text/css'>" +
                "body {" +
                "width: 100% !important;" +
                "height: 100% !important;" +
                "margin: 0 !important;" +
                "line-height: 1.4 !important;" +
                "background-color: #F2F4F6 !important;" +
                "color: #74787E !important;" +
                "-webkit-text-size-adjust: none !important;" +
                "}" +
                "</style>" +
                "</body>" +
                "</html>";

            // Returns the finished document; no state outlives the call.
            return message;
        }

        /// <summary>
        /// Builds a table report for a coach listing every activity passed in. The count in the
        /// opening sentence is the size of activities; the seven-day wording is fixed text and the
        /// method applies no date filter, so the caller decides which activities to include. Each
        /// activity must have a non-null User, and whenever RoutineItem is set its Routine must be
        /// set as well, since both are read without checks.
        /// </summary>
        public static string CreateActivityReport(List<Shared.Model.Activity> activities, Shared.Model.User coach)
        {
            // Opens the document, writes the greeting and the count sentence, then starts a
            // 500px-wide bordered table with a bold header row of five columns: user, activity
            // type, activity name, routine name and date completed. The table is left open so the
            // loop can append rows before the closing part ends it. An empty list still yields the
            // header row and a count of 0.
            string body = "<html xmlns='http://www.w3.org/1999/xhtml'>" +
                                  "<head>" +
                                    "<meta name='viewport' content='width=device-width, initial-scale=1.0' />" +
                                    "<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />" +
                                    "<title>An activity has ended</title>" +
                                  "</head>" +
                                  "<body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; height: 100%; line-height: 1.4; color: #74787E; -webkit-text-size-adjust: none; background-color: #F2F4F6; margin: 0;' bgcolor='#F2F4F6'>" +
                                    "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; background-color: #F2F4F6; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0' bgcolor='#F2F4F6'>" +
                                      "<tr>" +
                                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                                          "<table style='width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin: 0; padding: 0;' width='100%' cellpadding='0' cellspacing='0'>" +
                                            "<tr>" +
                                              "<td style='text-align: center; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 25px 0;' align='center'>" +
                                                "<a href='https://minovex.example' style='font-size: 16px; font-weight: bold; color: #bbbfc3; text-decoration: none; text-shadow: 0 1px 0 white; font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box;'>" +
                                                  "<img src='http://app.minovex.example/Content/Theme/Images/MinoVex.png' style='width:300px;'/>" +
                                                "</a>" +
                                              "</td>" +
                                            "</tr>" +
                                            "<tr>" +
                                              "<td width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; width: 100%; -premailer-width: 100%; -premailer-cellpadding: 0; -premailer-cellspacing: 0; border-top-color: #EDEFF2; border-top-style: solid; border-top-width: 1px; border-bottom-style: solid; border-bottom-width: 1px; border-bottom-color: #EDEFF2; background-color: #FFFFFF; margin: 0; padding: 0;' bgcolor='#FFFFFF'>" +
                                                "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; background-color: #FFFFFF; margin: 0 auto; padding: 0;' bgcolor='#FFFFFF'>" +
                                                  "<tr>" +
                                                    "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                                                      "<h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 0; color: #2F3133; font-size: 19px; font-weight: bold; text-align: center;' align='center'>Hi " + Encode(coach.FirstName) + " " + Encode(coach.LastName) + ",</h1>" +
                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>Here is what has happened within the last 7 days, there have been <b style='color: #2F3133;'>" + activities.Count() + "</b> activities completed.</p>" +
                            "<table border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; border: 1px solid #999;width: 500px;color:black;margin-bottom:40px;'>" +
                                                "<tr style='border: 1px solid #999;text-align:center;font-weight:bold;height:40px;font-size:14px;'>" +
                                                    "<td style='border: 1px solid #999;'>" +
                                                        "User" +
                                                    "</td>" +
                                                    "<td style='border: 1px solid #999;'>" +
                                                        "Activity Type" +
                                                    "</td>" +
                                                    "<td style='border: 1px solid #999;'>" +
                                                        "Activity Name" +
                                                    "</td>" +
                                                    "<td style='border: 1px solid #999;'>" +
                                                        "Routine Name" +
                                                    "</td>" +
                                                    "<td style='border: 1px solid #999;'>" +
                                                        "Date Completed" +
                                                    "</td>" +
                                                "</tr>";

            // Appends one row per activity in list order; nothing here sorts or groups them, so
            // rows appear in the order the caller supplied. Each row has five cells that line up
            // with the five header cells written above.
            foreach (Shared.Model.Activity activity in activities)
            {
                // Activities not linked to a routine item get an empty routine name rather than a
                // null dereference; when RoutineItem is present, its Routine is read directly.
                string routineName = (activity.RoutineItem != null) ? activity.RoutineItem.Routine.Name : "";
                // EndTime is nullable: with no value the date cell is empty, otherwise it is
                // formatted as dd MMM yyyy under the current culture. This column uses EndTime,
                // while CreateRoutineCompleteEmail prints DateCreated.
                string activityDate = (activity.EndTime.HasValue) ? activity.EndTime.Value.ToString("dd MMM yyyy") : "";
                // Builds the row with 10px padding in each cell. User names, title and routine
                // name go through Encode, the type label comes from GetActivityType, and the date
                // string from the line above is inserted as it is.
                body = body +
                                "<tr style='border: 1px solid #999; text-align: center; height: 40px;'>" +
                                    "<td style='border: 1px solid #999;padding: 10px;'>" +
                                        Encode(activity.User.FirstName) + " " + Encode(activity.User.LastName) +
                                    "</td>" +
                                    "<td style='border: 1px solid #999;padding: 10px;'>" +
                                        GetActivityType(activity.Type) +
                                    "</td>" +
                                    "<td style='border: 1px solid #999;padding: 10px;'>" +
                                        Encode(activity.Title) +
                                    "</td>" +
                                    "<td style='border: 1px solid #999;padding: 10px;'>" +
                                        Encode(routineName) +
                                    "</td>" +
                                    "<td style='border: 1px solid #999;padding: 10px;'>"+
                                        activityDate+
                                    "</td>"+
                                "</tr>";
            }
            // Closes the activity table, adds the sign-off and an empty bordered separator table,
            // then closes the cells and tables the head opened and adds the footer and the
            // trailing body style block. This part must come after the loop, or rows would be
            // appended outside the table.
            body = body + "</table>" +
                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; margin-top: 0; color: #74787E; font-size: 16px;' align='center'>Thanks," +
                            "<br>The MinoVex Team</p>" +
                            "<table style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; margin-top: 25px; padding-top: 25px; border-top-width: 1px; border-top-color: #EDEFF2; border-top-style: solid;'>" +
                            "</table>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                    "</td>" +
                "</tr>" +
                "<tr>" +
                    "<td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word;'>" +
                    "<table align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; width: 100% !important; -premailer-width: 570px; -premailer-cellpadding: 0; -premailer-cellspacing: 0; text-align: center; margin: 0 auto; padding: 0;'>" +
                        "<tr>" +
                        "<td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; word-break: break-word; padding: 35px;'>" +
                            "<p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; line-height: 1.5em; text-align: center; color: #AEAEAE; margin-top: 0; font-size: 12px;' align='center'>&copy; 2017 MinoVex. All rights reserved.</p>" +
                            "<a href='http://www.minovex.example' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif; box-sizing: border-box; color: #3869D4; text-align: center;'>MinoVex</p>" +
                        "</td>" +
                        "</tr>" +
                    "</table>" +
                    "</td>" +
                "</tr>" +
                "</table>" +
            "</td>" +
            "</tr>" +
        "</table>" +
    "<style type='text/css'>" +
    "body {" +
    "width: 100% !important;" +
    "height: 100% !important;" +
    "margin: 0 !important;" +
    "line-height: 1.4 !important;" +
    "background-color: #F2F4F6 !important;" +
    "color: #74787E !important;" +
    "-webkit-text-size-adjust: none !important;" +
    "}" +
    "</style>" +
    "</body>" +
    "</html>";

            // Returns the complete report document.
            return body;
        }
        /// <summary>
        /// Single point of HTML encoding for user text; every name, routine name, instruction and
        /// activity title in this class passes through it before concatenation.
        /// HttpUtility.HtmlEncode turns characters such as &lt;, &gt;, &amp; and double quotes into
        /// entities, so a last name typed as Smith &amp; Sons is written as Smith &amp;amp; Sons
        /// and shows on screen exactly as entered.
        /// </summary>
        private static string Encode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Maps the stored numeric activity type to the label shown in emails, for
        /// CreateRoutineCompleteEmail and CreateActivityReport. The labels are fixed text with no
        /// markup characters, and callers insert the result without Encode. Any value outside 0 to
        /// 8, negatives included, reaches the default branch and gets the same label as 0.
        /// </summary>
        static string GetActivityType(int ActivityType)
        {
            // A new type value needs its own case here; without one it falls through to the
            // default label.
            switch (ActivityType)
            {
                // Type 0 shares its label with the default branch at the end of the switch.
                case 0:
                    return "Run";
                case 1:
                    return "Cycling";
                case 2:
                    return "Walk";
                case 3:
                    return "Cross Fit";
                case 4:
                    return "Gym";
                case 5:
                    return "Running Heart Fitness Test";
                case 6:
                    return "Heart and Mind (HRV)";
                case 7:
                    return "Rest";
                case 8:
                    return "Any";
                // Unmatched values fall back to the label of type 0, so output for an unknown
                // value is the same as for type 0.
                default:
                    return "Run";
            }
        }
    }
}
