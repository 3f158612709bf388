/*
 * Wraps two native server calls, one that uploads a study file under a new name and one that
 * creates a PDF in a study folder, and turns their integer results into user-facing messages. Each
 * method first checks the shared server handle from Settings.settings with
 * JalmetixQRC.ValidatePqrHandle. When that check fails, it returns a lost-connection message
 * without calling the server. Zero or positive results give "Success", known negative codes give a
 * specific message, and codes with no message give an empty string, so an empty result does not
 * mean success.
 */
using System;
using System.Linq;
using JalmetixQRC = SyroTec.Utils.JalmetixQRC;
using ExternFunctions = SyroTec.Utils.JalmetixQRC.ExternFunctions;
using calvavexPIF_OBJECTHEADER = SyroTec.Utils.JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER;

namespace SyroTec.Common
{
    static public class JalmetixQRCMsg
    {
        /// <summary>
        /// The header struct is passed by reference, so the native call works on the caller's copy;
        /// the callback and user-data pointers are forwarded unchanged.
        /// </summary>
        public static string UploadStudyFileWithNewName(string lpfilename, string lpnewname, bool boverwriteifexists, string lpowner, 
                                                        string lpinstanceuid, int istudydate, string lpnewfilename, ref calvavexPIF_OBJECTHEADER lppobheader, 
                                                        IntPtr lpcallback, IntPtr lpuserdata)
        {
            string returnvalue = String.Empty;

            if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle, null))
            {
                returnvalue = "Connection to server is lost";
                return returnvalue;
            }

            // Passes the raw native handle from GetHandle rather than the settings wrapper.
            int iuploadvalue = ExternFunctions.pqr_UploadStudyFileWithNewName(Settings.settings.Hhandle.GetHandle, lpfilename, lpnewname, boverwriteifexists, lpowner,
                                                                            lpinstanceuid, istudydate, lpnewfilename, ref lppobheader,
                                                                            lpcallback, lpuserdata);

            // Codes not listed here, such as -8 or -999, leave returnvalue empty.
            if (iuploadvalue >= 0)
                returnvalue = "Success";
            else if (iuploadvalue == -1)
                returnvalue = "Unable to open file";
            else if (iuploadvalue == -2)
                returnvalue = "The file size is over 4 gigs.  This version does not support files that large.";
            else if (iuploadvalue == -3)
                returnvalue = "Unable to allocate buffer to load file.";
            else if (iuploadvalue == -4)
                returnvalue = "Unable to send packet header.";
            else if (iuploadvalue == -5)
                returnvalue = "Unable to send open file request.";
            else if (iuploadvalue == -6)
            {
                // -6 has two readings: a lock message for the online account type when lpnewname
                // starts with "3330000", otherwise an empty study folder.
                if (Settings.settings.Account_Type == (int)Functions.USERTYPE.USERTYPE_ONLINETYBIST && lpnewname.StartsWith("3330000"))
                    returnvalue = "Report might be locked by other user.";
                else
                    returnvalue = "The Study folder is empty.";

            }
            else if (iuploadvalue == -7)
                returnvalue = "The file could not be created on the server.";
            else if (iuploadvalue == -1000)
                returnvalue = "callback function returned FALSE.";

            return returnvalue;

        }

        /// <summary>
        /// Uses the same handle check as the upload, and the header is again passed by reference to
        /// the native call.
        /// </summary>
        public static string CreateStudyFileAsPDF(string lpszSourceName, string lpszDestinationName, ref calvavexPIF_OBJECTHEADER lppobheader)
        {
            string returnvalue = String.Empty;

            if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle, null))
            {
                returnvalue = "Connection to server is lost";
                return returnvalue;
            }

            int icreatevalue = ExternFunctions.pqr_CreateStudyFileAsPDF(Settings.settings.Hhandle.GetHandle, lpszSourceName, lpszDestinationName,
                                                                        ref lppobheader);

            // This is a separate if from the chain below; a non-negative result matches none of
            // the negative branches, so "Success" stands. -100 has its own message, -99 through
            // -13 share "Server side error.", and -2 and -3 have no branch and return empty.
            if (icreatevalue >= 0)
                returnvalue = "Success";

            // Codes below -111 match no branch and return an empty string.
            if (icreatevalue == -1)
                returnvalue = "Unable to open file";
            else if (icreatevalue == -4)
                returnvalue = "Unable to send packet header.";
            else if (icreatevalue == -5)
                returnvalue = "Unable to send open file request.";
            else if (icreatevalue == -6)
                returnvalue = "Already a PDF by the name in the study folder.";
            else if (icreatevalue == -7)
                returnvalue = "The file could not be created on the server.";
            else if (icreatevalue == -8)
                returnvalue = "Unable to send Packet Header for data transmission.";
            else if (icreatevalue == -9)
                returnvalue = "Unable to read from input file during transmission.";
            else if (icreatevalue == -10)
                returnvalue = "Unable to send data to server.";
            else if (icreatevalue == -11)
                returnvalue = "Error creating destination PDF file in TurnAround mode.";
            else if (icreatevalue == -12)
                returnvalue = "Error during receivng data for the PDF.";
            else if (icreatevalue == -100)
                returnvalue = "JALMETIX Server doesn't support PDF Creation engine.";
            else if ((icreatevalue > -100 && icreatevalue < -12))
                returnvalue = "Server side error.";
            else if (icreatevalue == -101)
                returnvalue = "Error finding Study Folder Path.";
            else if (icreatevalue == -102)
                returnvalue = "ObjectiD already exists, but Pobheader's OverWrite flag is FALSE.";
            else if (icreatevalue == -103)
                returnvalue = "Error constructing a temp file name. Possibly too many previous errors.";
            else if (icreatevalue == -104)
                returnvalue = "Error Creating a Temp File to receive data from client.";
            else if (icreatevalue == -105)
                returnvalue = "Error in receiving Packet Header to receive file data from client";
            else if (icreatevalue == -106)
                returnvalue = "Error during receiving file data from client";
            else if (icreatevalue == -107)
                returnvalue = "Error writing data to temp file during receiving file data form client";
            else if (icreatevalue == -108)
                returnvalue = "Error in executing internal CreatePDF process.";
            else if (icreatevalue == -109)
                returnvalue = "Error in opening PDF file to send back to client in Turnaround mode";
            else if (icreatevalue == -110)
                returnvalue = "Error in opening existing POB File to add PDF object into Study folder";
            else if (icreatevalue == -111)
                returnvalue = "Error in Creating POB file to add PDF object into Study Folder";

            return returnvalue;
        }
    }
}
