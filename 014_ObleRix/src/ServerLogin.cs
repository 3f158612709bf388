using System;
using SyroTec.Settings;
using SyroTec.Utils;

namespace ObleRix
{
    /// <summary>
    /// Signs in to the server through the product's native client and, on success, keeps the
    /// session and account in settings for the windows that follow.
    /// </summary>
    public class ServerLogin
    {
        public enum LoginError
        {
            ok,
            fail,
            invalidLicense
        }

        /// <summary>
        /// A refused login whose server feedback tells of an expired licence gives invalidLicense;
        /// any other failure, a port that is not a number included, gives fail.
        /// </summary>
        public static LoginError Login(string username, string password, string server, string port)
        {
            int iPort;
            if (!int.TryParse(port, out iPort))
                return LoginError.fail;

            string feedback = string.Empty;
            JalmetixQRC.Handle handle = JalmetixQRC.LoginWithFeedback(username, password, server, iPort, ref feedback, 5, 1);
            if (handle == null)
            {
                if (!string.IsNullOrEmpty(feedback) && feedback.ToLower().Contains("license expired"))
                    return LoginError.invalidLicense;
                return LoginError.fail;
            }

            settings.UserName = username;
            settings.PassWord = password;
            settings.PicomServerURL = server;
            settings.PicomServerPort = iPort;
            settings.Hhandle = handle;
            settings.OWNER = new JalmetixQRC_Account(handle, username).owner;
            return LoginError.ok;
        }
    }
}
