/*
 * A bindable login view model holding credentials and server connection fields; each scalar setter
 * raises a change notification only when the value differs. The constructor reads saved servers
 * from an INI file, filling the description dictionary by ref and the server-info map, then picks
 * the initial server and seeds dataitems from the description keys. Setting selectedserver looks
 * up that server's saved entry and copies its host, port, user, view and image stream host into
 * the matching properties, so bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelbeMex.AppClass;
using SyroTec.Common;
using SyroTec.Settings;

namespace MelbeMex
{
    [Serializable()]
    public class Login : BaseViewModel, IDisposable
    {
        private string m_username = string.Empty;
        private string m_password = string.Empty;
        private string m_port = string.Empty;
        private string m_ServerDesc = string.Empty;
        private string m_host = string.Empty;
        private string m_imageStreamHost = string.Empty;
        private int m_DefaultViewIndex = 0;
        private string m_selectedserver = string.Empty;
        /// <summary>
        /// Its keys become the dataitems list. It is created empty in the constructor so
        /// GetServersFromINI can fill it through ref.
        /// </summary>
        private Dictionary<string, string> m_serverdescDic = null;
        private Dictionary<string, string> m_serverinfo = null;
        private ObservableCollection<string> m_dataitems = null;
        private Dictionary<string, string> signinDic;
        /// <summary>
        /// Returns the shared settings list itself, so changes to that list show here and the
        /// reverse.
        /// </summary>
        public List<string> ViewList
        {
            get { return SyroTec.Settings.settings.MODULE_SELECCTION; }
        }

        public string username
        {
            get
            { return m_username; }

            set
            {
                if (m_username != value)
                {
                    m_username = value;
                    this.OnPropertyChanged("username");
                }
            }
        }

        public string password
        {
            get
            { return m_password; }

            set
            {
                if (m_password != value)
                {
                    m_password = value; this.OnPropertyChanged("password");
                }
            }
        }

        public string port
        {
            get
            { return m_port; }

            set
            {
                if (m_port != value)
                {
                    m_port = value;
                    this.OnPropertyChanged("port");
                }
            }
        }

        public string host
        {
            get
            { return m_host; }

            set
            { if (m_host != value)
                {
                    m_host = value;
                    this.OnPropertyChanged("host");
                }
            }
        }

        public string imageStreamHost
        {
            get
            { return m_imageStreamHost; }

            set
            {
                if (m_imageStreamHost != value)
                {
                    m_imageStreamHost = value;
                    this.OnPropertyChanged("imageStreamHost");
                }
            }
        }


        public int DefaultViewIndex
        {
            get
            { return m_DefaultViewIndex; }

            set
            {
                if (m_DefaultViewIndex != value)
                {
                    m_DefaultViewIndex = value;
                    this.OnPropertyChanged("DefaultViewIndex");
                }
            }
        }
        public string serverdesc
        {
            get
            { return m_ServerDesc; }

            set
            {
                if (m_ServerDesc != value)
                {
                    m_ServerDesc = value;
                    this.OnPropertyChanged("serverdesc");
                }
            }
        }
        public Dictionary<string, string> serverdescDic
        {
            get { return m_serverdescDic; }
            // Rebuilds dataitems before notifying. It expects a non-null value and a non-null
            // dataitems, and after Dispose the latter is null.
            set
            {
                m_serverdescDic = value;
                this.RefreshDataItems();
                this.OnPropertyChanged("serverdescDic");
            }
        }
        /// <summary>
        /// Clears the current collection, so anything still bound to it sees it emptied. It then
        /// replaces the collection through the dataitems setter with a new one built from the
        /// dictionary keys, which raises the dataitems change.
        /// </summary>
        public void RefreshDataItems()
        {
            dataitems.Clear();
            dataitems = new ObservableCollection<string>(m_serverdescDic.Keys);
        }
        /// <summary>
        /// Maps a server name to its saved semicolon-joined entry, which the selectedserver setter
        /// parses.
        /// </summary>
        public Dictionary<string, string> serverinfo
        {
            get { return m_serverinfo; }
        }

        public string selectedserver
        {
            get
            {
                return m_selectedserver;
            }
            set
            {
                m_selectedserver = value;
                // A saved server fills the fields the login and the server setup read from its
                // entry, desc;host;port;user;view[;imgStreamHost].
                string entry;
                if (value != null && m_serverinfo != null && m_serverinfo.TryGetValue(value, out entry))
                {
                    string[] infos = entry.Split(new char[] { ';' }, 6);
                    int view;
                    serverdesc = value;
                    host = infos.Length > 1 ? infos[1] : string.Empty;
                    port = infos.Length > 2 ? infos[2] : string.Empty;
                    username = infos.Length > 3 ? infos[3] : string.Empty;
                    DefaultViewIndex = infos.Length > 4 && int.TryParse(infos[4], out view) ? view : 0;
                    imageStreamHost = infos.Length > 5 ? infos[5] : string.Empty;
                }
                this.OnPropertyChanged("selectedserver");
            }
        }

        public ObservableCollection<string> dataitems
        {
            get { return m_dataitems; }
            set
            {
                m_dataitems = value;
                this.OnPropertyChanged("dataitems");
            }
        }
        /// <summary>
        /// The order matters here: the dictionary must exist before it is passed by ref, and
        /// dataitems is built only after it is filled. The selected server is written straight to
        /// the field, bypassing the setter, so host, port and user are not filled from its entry
        /// here.
        /// </summary>
        public Login(string m_INIpath)
        {
            this.m_username = string.Empty;
            this.m_password = string.Empty;
            this.m_port = string.Empty;
            this.m_ServerDesc = string.Empty;
            this.m_DefaultViewIndex = 0;
            this.m_serverdescDic = new Dictionary<string, string>();
            this.m_serverinfo = ServerInfoFromINI.GetServersFromINI(m_INIpath, ref m_serverdescDic);
            this.m_selectedserver = ServerInfoFromINI.GetSelectedServers(this.m_serverinfo);

            // Writes to the global settings object, not to this instance.
            SyroTec.Settings.settings.ServerInfo = ServerInfoFromINI.GetSignedServersFromINI(true);
            this.m_dataitems = new ObservableCollection<string>(this.m_serverdescDic.Keys);
        }

        /// <summary>
        /// Only drops references. Setting serverdescDic or calling RefreshDataItems afterwards
        /// would fail on the null collection.
        /// </summary>
        public void Dispose()
        {
            m_serverdescDic = null;
            m_dataitems = null;
            m_serverinfo = null;
        }
    }
}
