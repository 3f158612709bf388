/*
 * Fills the cached profile lists from the native profile option list, noting which Jalmetix
 * launchers are present and at which option index. The private constructor runs Load once, and
 * Load may be called again later. Load first calls Reset, so the lists and flags describe only the
 * latest read. It walks the native entries by index and copies each one into a managed struct. It
 * skips entries that have an object type or are of type 8, sends types 128 and 256 to the order
 * list, and sends every other type to the study list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

using SyroTec;
using Settings = SyroTec.Settings;
using SyroTec.Common;
using SyroTec.Utils;

using static SyroTec.Utils.JalmetixQRC.Structs;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// Process-wide cache of the viewer launch profiles, split into study and order entries, with
    /// flags and option indices for the Jalmetix entries found among them.
    /// </summary>
    public sealed class ProfileINI
    {
        /// <summary>
        /// OptID is the entry's index i in the native option list at the time of the read.
        /// </summary>
        public class ProfileData
        {
            public string Description = string.Empty;
            public string EntryName = string.Empty;
            public int OptID;
            /// <summary>
            /// Null when the native modality string is empty; otherwise its comma-separated parts,
            /// trimmed, so "CT, MR" becomes ["CT","MR"].
            /// </summary>
            public string[] Modality = null;
            public uint ObjectType;
        }

        /// <summary>
        /// Volatile so that the first, unlocked read in Instance sees the latest assigned
        /// reference.
        /// </summary>
        private static volatile ProfileINI instance = null;
        private static readonly object m_padlock = new object();

        public List<ProfileData> StudyProfile;

        public List<ProfileData> OrderProfile;

        /// <summary>
        /// Load sets these flags, names and indices. When several entries match, the later index
        /// overwrites the earlier one. The study SRI match records only a flag, with no index.
        /// </summary>
        public bool isJalmetixSRIExist = false;
        public bool isJalmetixSRIExist_Order = false;
        public bool isJalmetixDocExist_Order = false;
        public bool isJalmetixFilerExist = false;
        public bool isJalmetixFilerExist_Order = false;

        public string JalmetixFilerName = string.Empty;
        public string JalmetixFilerName_Order = string.Empty;
        public string JalmetixDocName_Order = string.Empty;

        /// <summary>
        /// A value of -1 means the last Load found no matching entry.
        /// </summary>
        public int JalmetixFilerOpID = -1;
        public int JalmetixFilerOpID_Order = -1;
        public int JalmetixSRIOpID_Order = -1;
        public int JalmetixDocOpID_Order = -1;

        ProfileINI()
        {
            StudyProfile = new List<ProfileData>();
            OrderProfile = new List<ProfileData>();
            Load();
        }

        /// <summary>
        /// Clears all results so that a repeated Load does not append to the entries from the
        /// previous read.
        /// </summary>
        private void Reset()
        {
            StudyProfile.Clear();
            OrderProfile.Clear();
            isJalmetixSRIExist = false;
            isJalmetixSRIExist_Order = false;
            isJalmetixDocExist_Order = false;
            isJalmetixFilerExist = false;
            isJalmetixFilerExist_Order = false;
            JalmetixFilerName = string.Empty;
            JalmetixFilerName_Order = string.Empty;
            JalmetixDocName_Order = string.Empty;

            JalmetixFilerOpID = -1;
            JalmetixFilerOpID_Order = -1;
            JalmetixSRIOpID_Order = -1;
            JalmetixDocOpID_Order = -1;
        }

        /// <summary>
        /// Returns false when the handle check fails or the native call gives no option block.
        /// Otherwise it returns true, including after an exception, which is shown to the user and
        /// logged rather than rethrown.
        /// </summary>
        public bool Load()
        {
            Reset();

            try
            {
                if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
                {
                    return false;
                }

                IntPtr data = JalmetixQRC.ExternFunctions.pqr_LoadProfileOptions();
                if (data == IntPtr.Zero)
                {
                    return false;
                }

                // One unmanaged buffer the size of the entry struct is reused for every entry and
                // freed after the loop.
                int structSize = Marshal.SizeOf(typeof(pqrPQR_CLIENT_CONFIG_ENTRY));
                IntPtr tmpBuffer = Marshal.AllocHGlobal(structSize);

                int numProfiles = JalmetixQRC.ExternFunctions.pqr_GetNumProfileOptions(data);
                for (int i = 0; i < numProfiles; ++i)
                {
                    // Null entries are skipped, but OptID still uses the native index i, so the
                    // stored indices can have gaps.
                    IntPtr ptr = JalmetixQRC.ExternFunctions.pqr_AccessProfileOption(data, i);
                    if (ptr == IntPtr.Zero)
                    {
                        continue;
                    }

                    JalmetixQRC.ExternFunctions.CopyMemory(tmpBuffer, ptr, structSize);

                    pqrPQR_CLIENT_CONFIG_ENTRY profile = (pqrPQR_CLIENT_CONFIG_ENTRY)Marshal.PtrToStructure(tmpBuffer, typeof(pqrPQR_CLIENT_CONFIG_ENTRY));
                    // Only entries whose object type text before the first NUL is empty are kept;
                    // entries of type 8 are then dropped as well.
                    if (profile.szObjectType.Split('\0')[0] == "")
                    {
                        if (profile.dwType != 8u)
                        {
                            string cmdLine = profile.szShellExec;

                            var temp = new ProfileData
                            {
                                OptID = i,
                                Description = profile.szDescription.Trim(),
                                EntryName = profile.szEntryName.Trim(),
                                Modality = profile.szStudyModality.Equals(string.Empty) ? null : profile.szStudyModality.Split(',').Select(v => v.Trim()).ToArray(),
                                ObjectType = profile.dwType,
                            };
                            // Types 128 and 256 go to the order list with their own flags, names
                            // and indices. Example: entry 3, of type 256, whose shell command
                            // contains "JalmetixDOC", sets isJalmetixDocExist_Order and
                            // JalmetixDocOpID_Order = 3.
                            if (profile.dwType != 128u &&
                                profile.dwType != 256u)
                            {
                                if (profile.szEntryName.Trim().Contains("JalmetixSRI"))
                                {
                                    isJalmetixSRIExist = true;
                                }

                                if (cmdLine.Contains("JalmetixFiler"))
                                {
                                    isJalmetixFilerExist = true;
                                    JalmetixFilerOpID = i;
                                    JalmetixFilerName = profile.szDescription.Trim();
                                }

                                StudyProfile.Add(temp);
                            }
                            else
                            {
                                if (profile.szEntryName.Trim().Contains("JalmetixSRI"))
                                {
                                    isJalmetixSRIExist_Order = true;
                                    JalmetixSRIOpID_Order = i;
                                }

                                if (cmdLine.Contains("JalmetixFiler"))
                                {
                                    isJalmetixFilerExist_Order = true;
                                    JalmetixFilerOpID_Order = i;
                                    JalmetixFilerName_Order = profile.szDescription.Trim();
                                }
                                if (cmdLine.Contains("JalmetixDOC"))
                                {
                                    isJalmetixDocExist_Order = true;
                                    JalmetixDocOpID_Order = i;
                                    JalmetixDocName_Order = profile.szDescription.Trim();
                                }
                                OrderProfile.Add(temp);
                            }
                        }
                    }
                }
                // The native block is freed only after every entry pointer taken from it has been
                // copied.
                Marshal.FreeHGlobal(tmpBuffer);
                JalmetixQRC.ExternFunctions.pqr_FreeProfileOptions(data);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Functions.GetString("resSettingsProfileError") + ex.Message);
                Logger.Instance.WriteException("Settings from INI File", ex);
            }
            return true;
        }

        /// <summary>
        /// Built lazily on first read, under the lock. The setter replaces the instance without
        /// locking, and assigning null makes the next read build and load a fresh one.
        /// </summary>
        public static ProfileINI Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (m_padlock)
                    {
                        if (instance == null)
                        {
                            instance = new ProfileINI();
                        }
                    }
                }
                return instance;
            }

            set => instance = value;
        }
    }
}
