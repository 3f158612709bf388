using System;
using MelbeMex.AppClass;

namespace MelbeMex.CommandLines
{
    /// <summary>
    /// The values of one command line. Every command takes the login values (user, pass, host,
    /// port); the study values a command takes are said by its supports* members.
    /// </summary>
    public abstract class CommandModuleBase : ICommandModule
    {
        private String owner = string.Empty;
        private String accession = string.Empty;
        private String studyKey = string.Empty;
        private String host = string.Empty;
        private int port;
        private String user = string.Empty;
        private String pass = string.Empty;
        private String mrn = string.Empty;
        private readonly Boolean checkRunning;

        /// <param name="checkRunning">the command goes to a dashboard already running for the user, when there is one</param>
        protected CommandModuleBase(Boolean checkRunning)
        {
            this.checkRunning = checkRunning;
        }

        public void setOwner(String s) { owner = s; }
        public String getOwner() { return owner; }
        public virtual Boolean supportsOwner() { return false; }

        public void setAccession(String s) { accession = s; }
        public String getAccession() { return accession; }
        public virtual Boolean supportsAccession() { return false; }

        public void setStudyKey(String s) { studyKey = s; }
        public String getStudyKey() { return studyKey; }
        public virtual Boolean supportsStudyKey() { return false; }

        public void setHost(String s) { host = s; }
        public String getHost() { return host; }
        public Boolean supportsHost() { return true; }

        public void setPort(int po) { port = po; }
        public int getPort() { return port; }
        public Boolean supportsPort() { return true; }

        public Boolean checksForRunning() { return checkRunning; }

        /// <summary>
        /// True when another dashboard runs signed in as this user on this host.
        /// </summary>
        public Boolean IsRunningInstance()
        {
            return ServerInfoFromINI.runningInstance(user, host);
        }

        public void setUser(String us) { user = us; }
        public String getUser() { return user; }
        public Boolean supportsUser() { return true; }

        public void setPass(String pas) { pass = pas; }
        public String getPass() { return pass; }
        public Boolean supportsPassword() { return true; }

        public void setMRN(String mrn) { this.mrn = mrn; }
        public String getMRN() { return mrn; }
        public virtual Boolean supportsMRN() { return false; }
    }
}
