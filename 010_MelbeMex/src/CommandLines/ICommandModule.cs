/*
 * Describes a command module's options as getter and setter pairs, each with a supports flag that
 * lets a caller ask whether the module accepts that option before setting it.
 */
using System;

namespace MelbeMex.CommandLines
{
    public interface ICommandModule
    {
        void setOwner(String s);
        String getOwner();
        Boolean supportsOwner();

        void setAccession(String s);
        String getAccession();
        Boolean supportsAccession();

        void setStudyKey(String s);
        String getStudyKey();
        Boolean supportsStudyKey();

        void setHost(String s);
        String getHost();
        Boolean supportsHost();

        /// <summary>
        /// Port is the only option held as an int rather than a string.
        /// </summary>
        void setPort(int po);
        int getPort();
        Boolean supportsPort();

        Boolean checksForRunning();
        Boolean IsRunningInstance();

        void setUser(String us);
        String getUser();
        Boolean supportsUser();

        void setPass(String pas);
        String getPass();
        Boolean supportsPassword();

        void setMRN(String mrn);
        String getMRN();
        Boolean supportsMRN();
    }
}
