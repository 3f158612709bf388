/*
 * Turns server login feedback into a display message by case-insensitive substring checks in a
 * fixed order, so the first match wins. An "invalid email" match returns the raw feedback, and
 * anything unmatched returns an empty string.
 */
using SyroTec.Common;
using System;

namespace MelbeMex
{
    public class LoginFeedbackHelper
    {
        public static string processLoginFeedback(string feedback)
        {
            string fb = feedback.ToLower();
            if (fb.Contains("account locked")) return Functions.GetString("AcctLocked");
            else if (fb.Contains("license expired")) return Functions.GetString("resLoginLicense");
            else if (fb.Contains("mfa code")) return Functions.GetString("resMFACode");
            else if (fb.Contains("invalid email")) return feedback;
            else
                return string.Empty;
        }
    }
}
