/*
 * Parses one INI section into a map from each server line's first semicolon-separated field to the
 * whole line. It also fills the description map and the selected server. Every key containing
 * "server" is used. A selectedserver entry names the chosen server. It is resolved only after the
 * loop, so its position in the section does not matter.
 */
using FenviBex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalsaTro.AppClass
{
    public class ServerInfoFromINI
    {
        public static Dictionary<string, string> GetServersFromINI(string filepath, string section, string selectServerName,ref string selectedserver,ref Dictionary<string,string> serverdesc)
        {
            Dictionary<string, string> arrKey = new Dictionary<string, string>();
            string[] str_keys = ReadWriteINIfile.ReadSection(section, filepath);
            string substr_keyvalue = "";
            string key = "";
            string str = "";
            string selectedServerName = "";
            foreach (string key0 in str_keys)
            {
                if (key0 != "")
                {
                    substr_keyvalue = key0.Trim().Replace("\0", "");
                    // An entry without '=' makes IndexOf return -1, and Substring then throws.
                    key = substr_keyvalue.Substring(0, substr_keyvalue.IndexOf("="));
                    str = substr_keyvalue.Substring(substr_keyvalue.IndexOf("=") + 1);
                    if (key.ToLower().Contains("server") || key.ToLower().Contains("serverinfo") || key.ToLower().Contains("selectedserver") )
                    {
                        string[] check = str.Split(';');
                        // The first line for a given leading field is kept, and later duplicates
                        // are ignored.
                        if (!arrKey.ContainsKey(check[0]))
                        {
                            arrKey.Add(check[0], str);
                            
                        }

                        // Maps the leading field to its INI key name and skips the selectedserver
                        // entry itself.
                        if (!serverdesc.ContainsKey(check[0]) && !key.ToLower().Contains("selectedserver"))
                        {
                            serverdesc.Add(check[0],key);
                        }
                        if (key.ToLower().Contains("selectedserver"))
                        {
                            selectedServerName = str.Trim();
                        }
                       
                    }
                }
                
            }
            // If no stored leading field matches the chosen name, selectedserver keeps the value
            // the caller passed in.
            if (arrKey.ContainsKey(selectedServerName))
            {
                string server = "";
                arrKey.TryGetValue(selectedServerName, out server);
                if (server != "")
                {
                    string[] check = server.Split(';');
                    selectedserver = check[0];
                }
                
            }
            return arrKey;
        }
    }
}
