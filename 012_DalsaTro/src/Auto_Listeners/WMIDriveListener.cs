/*
 * Watches WMI for USB disk drives being attached and removed, and for media changes in optical
 * drives, and reports each as a drive name through delegate fields. On attach, DriveInserted walks
 * from the physical disk to its partitions and then to its logical disks, records the disk's
 * DeviceID against the first drive letter it finds, and raises driveActivated. Removal is detected
 * indirectly: any USB controller-device deletion runs DriveRemoved, which looks for a recorded
 * disk that WMI no longer lists and raises driveDeactivated for it. Optical changes set or clear
 * the shared DataTempFolder setting before raising cdInserted or cdRemoved. Dispose stops and
 * releases every watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedLibraries;

namespace DalsaTro.Auto_Listeners
{
    /// <summary>
    /// This is a Windows Management Instrumentation class used to detect and listen to any new inserted/invoked drives that mounted in the system.
    /// </summary>
    class WMIDriveListener : IDisposable
    {
        /// <summary>
        /// These delegates receive a drive letter such as "E:". They are called from the
        /// ManagementEventWatcher callback, which runs on a separate thread, not on the thread that
        /// created this listener.
        /// </summary>
        public System.Action<string> driveActivated, driveDeactivated;

        private ManagementEventWatcher weqCreateEvent;
        /// <summary>
        /// While this query is non-null, CreateNewDriveListener treats the insert watcher as
        /// already started. StopUSB sets it back to null so the watcher can be created again.
        /// </summary>
        private WqlEventQuery weqInsert;
        private ManagementEventWatcher weqRemoveEvent;
        private WqlEventQuery weqRemoved;
        /// <summary>
        /// These delegates receive the optical drive's DeviceID, for example "D:".
        /// </summary>
        public System.Action<string> cdInserted, cdRemoved;

        private ManagementEventWatcher weqCDChangedEvent;
        private WqlEventQuery weqCDChanged;

        /// <summary>
        /// Maps a physical disk DeviceID to the drive letter reported for it. It is null until
        /// StartUSB runs, and it is read and changed only from the watcher callbacks.
        /// </summary>
        private Dictionary<string, string> insertedDrives;

        /// <summary>
        /// The flags pick which watchers start. With both false, nothing is watched until StartUSB
        /// or StartOptical is called.
        /// </summary>
        public WMIDriveListener(bool createUSBListeners, bool createCDListener)
        {
            if (createUSBListeners)
                StartUSB();
            if (createCDListener)
                StartOptical();

        }

        public void StartUSB()
        {
            // The dictionary must exist before the watchers can fire. Each call replaces it with
            // an empty one, so disks recorded earlier are forgotten.
            CreateDriveList();
            CreateNewDriveListener();
            CreateRemovedListener();
        }

        public void StopOptical()
        {
            // Stopping first and then unhooking ensures no further CDChanged calls arrive. Setting
            // the query to null afterwards allows StartOptical to run again.
            if (weqCDChangedEvent != null)
            {
                weqCDChangedEvent.Stop();
                weqCDChangedEvent.EventArrived -= CDChanged;
                weqCDChangedEvent.Dispose();
                weqCDChangedEvent = null;
            }
            weqCDChanged = null;
        }

        public void StopUSB()
        {
            // insertedDrives is left untouched here. The next StartUSB replaces it anyway.
            if (weqCreateEvent != null)
            {
                weqCreateEvent.Stop();
                weqCreateEvent.EventArrived -= DriveInserted;
                weqCreateEvent.Dispose();
                weqCreateEvent = null;
            }
            weqInsert = null;

            if (weqRemoveEvent != null)
            {
                weqRemoveEvent.Stop();
                weqRemoveEvent.EventArrived -= DriveRemoved;
                weqRemoveEvent.Dispose();
                weqRemoveEvent = null;
            }
            weqRemoved = null;
        }

        /// <summary>
        /// Create an empty list to keep track of the inserted drives.
        /// </summary>
        private void CreateDriveList()
        {
            insertedDrives = new Dictionary<string, string>();
        }
      
        /// <summary>
        /// Create a new drive listener to catch any newly inserted drive.
        /// </summary>
        private void CreateNewDriveListener()
        {
            // The method returns early if a query already exists, so repeated starts do not create
            // a second watcher.
            if (weqInsert != null) return;

            ManagementScope msScope = new ManagementScope("root\\CIMV2");
            // The insertion, removal and optical watchers all use this same scope setup, with
            // privileges enabled and impersonation.
            msScope.Options.EnablePrivileges = true;
            msScope.Options.Impersonation = ImpersonationLevel.Impersonate;

            try
            {
                weqInsert = new WqlEventQuery();
                weqInsert.EventClassName = "__InstanceCreationEvent";
                // WMI polls for new instances every 5 seconds, so an insertion can be reported up
                // to about that long after it happens.
                weqInsert.WithinInterval = new TimeSpan(0, 0, 5);
                weqInsert.Condition = @"TargetInstance ISA 'Win32_DiskDrive'";

                weqCreateEvent = new ManagementEventWatcher(msScope, weqInsert);
                weqCreateEvent.EventArrived += new EventArrivedEventHandler(DriveInserted);
                weqCreateEvent.Start();
            }
            catch (Exception)
            {
                if (weqCreateEvent != null)
                {
                    weqCreateEvent.Stop();
                    weqCreateEvent.EventArrived -= DriveInserted;
                    weqCreateEvent.Dispose();
                    weqCreateEvent = null;
                }
            }
        }

        /// <summary>
        /// Create a removed drive listener to catch any removed drive.
        /// </summary>
        private void CreateRemovedListener()
        {
            if (weqRemoved != null) return;

            ManagementScope msScope = new ManagementScope("root\\CIMV2");
            msScope.Options.EnablePrivileges = true;
            msScope.Options.Impersonation = ImpersonationLevel.Impersonate;

            try
            {
                weqRemoved = new WqlEventQuery();
                weqRemoved.EventClassName = "__InstanceDeletionEvent";
                weqRemoved.WithinInterval = new TimeSpan(0, 0, 15);
                // This matches the removal of any USB device, not only disks, and polls every 15
                // seconds. DriveRemoved then works out which recorded disk, if any, has gone.
                weqRemoved.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";

                weqRemoveEvent = new ManagementEventWatcher(msScope, weqRemoved);
                weqRemoveEvent.EventArrived += new EventArrivedEventHandler(DriveRemoved);
                weqRemoveEvent.Start();
            }
            catch (Exception)
            {
                if (weqRemoveEvent != null)
                {
                    weqRemoveEvent.Stop();
                    weqRemoveEvent.EventArrived -= DriveRemoved;
                    weqRemoveEvent.Dispose();
                    weqRemoveEvent = null;
                }
            }
        }

        /// <summary>
        /// This function is used to get the name of the inserted drive and trigger the event to notify that the driver has been inserted in the system.
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        public void DriveInserted(object Sender, EventArrivedEventArgs e)
        {
            var evt = e.NewEvent["TargetInstance"] as ManagementBaseObject;           

            if (evt == null) return;

            // Only disks whose InterfaceType is "USB" are tracked. Internal disks that are
            // attached are ignored.
            if (evt["InterfaceType"].ToString() == "USB")
            {
                var device = evt["DeviceID"].ToString();
                var name = evt["Name"].ToString();

                // This is the first hop, from the disk to its partitions. The doubled braces are
                // escaped braces inside the interpolated string.
                var Searcher = new ManagementObjectSearcher($@"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{device}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition");                                           

                foreach (ManagementObject queryObj in Searcher.Get())
                {
                    string selectedPartition = queryObj["DeviceID"]?.ToString();
                    // This is the second hop, from each partition to the logical disk that holds
                    // its drive letter.
                    var objASSOCIATORS = new ManagementObjectSearcher($@"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{selectedPartition}'}} WHERE AssocClass=Win32_LogicalDiskToPartition");

                    foreach (ManagementObject asc in objASSOCIATORS.Get())
                    {
                        string driveLetter = asc["Name"]?.ToString();

                        // Because the key is the disk's DeviceID, only the first letter found is
                        // kept. For example, a disk with partitions mounted as E: and F: is
                        // recorded and reported as E: only.
                        if (!string.IsNullOrEmpty(driveLetter) && !insertedDrives.ContainsKey(device))
                        {
                            insertedDrives.Add(device, driveLetter);

                            driveActivated?.Invoke(driveLetter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function is used to get the name of the removed drive and trigger the event to notify that the driver has been removed from the system.
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        public void DriveRemoved(object Sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject targetInstance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            
            if (!(targetInstance is ManagementBaseObject)) return;
            // With no recorded disks there is nothing to match against, so removals of other USB
            // devices end here.
            if (insertedDrives.Count <= 0) return;

            string key=String.Empty, value= String.Empty;
            string keyTemp = String.Empty;

            // Each recorded disk is checked by asking WMI whether a Win32_DiskDrive with that
            // DeviceID still exists.
            foreach (KeyValuePair<string,string> drive in insertedDrives)
            {
                // Formatting for list search
                keyTemp = drive.Key.Replace("\\", "");
                // Backslashes and dots are stripped before the LIKE match; for example a DeviceID
                // written as \\.\PHYSICALDRIVE1 is searched as any DeviceID ending in PHYSICALDRIVE1.
                keyTemp = keyTemp.Replace(".", "");                
                var objDriveSearcher = new ManagementObjectSearcher($"select * from Win32_DiskDrive where DeviceID Like '%{keyTemp}'");
                var objHDQueryCollection = objDriveSearcher.Get();

                // No match means this disk is no longer present, so it is the one that was
                // removed.
                if (objHDQueryCollection.Count == 0)
                {
                    key = drive.Key;
                    value = drive.Value;
                    // Only one disk is handled per event. If two disks are removed within one
                    // polling interval, the second is reported only when a later removal event
                    // arrives.
                    break;
                    
                }
            }

            // An empty key means every recorded disk is still present, for example after a mouse
            // or another non-disk USB device was unplugged.
            if (!string.IsNullOrEmpty(key))
            {
                insertedDrives.Remove(key);
                // Subscribers receive the stored drive letter, not the disk DeviceID.
                driveDeactivated?.Invoke(value);
            }
        }

        public void StartOptical()
        {
            if (weqCDChanged != null) return;

            ManagementScope msScope = new ManagementScope("root\\CIMV2");
            msScope.Options.EnablePrivileges = true;
            msScope.Options.Impersonation = ImpersonationLevel.Impersonate;
            try
            {
                weqCDChanged = new WqlEventQuery();
                weqCDChanged.EventClassName = "__InstanceModificationEvent";
                weqCDChanged.WithinInterval = new TimeSpan(0, 0, 5);
                // In Win32_LogicalDisk, a DriveType of 5 denotes a compact disc drive. A
                // modification event fires when any property of that logical disk changes,
                // including when media is inserted or ejected.
                weqCDChanged.Condition = @"TargetInstance ISA 'Win32_LogicalDisk' and TargetInstance.DriveType = 5";

                weqCDChangedEvent = new ManagementEventWatcher(msScope, weqCDChanged);
                weqCDChangedEvent.EventArrived += new EventArrivedEventHandler(CDChanged);
                weqCDChangedEvent.Start();
            }
            catch (Exception)
            {
                if (weqCDChangedEvent != null)
                {
                    weqCDChangedEvent.Stop();
                    weqCDChangedEvent.EventArrived -= CDChanged;
                    weqCDChangedEvent.Dispose();
                    weqCDChangedEvent = null;
                }
            }
        }

        private void CDChanged(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject evt = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            string drive = (string)evt["DeviceID"];

            // A VolumeName is present only while a disc is loaded, so a null value is treated as
            // the disc having been removed.
            if (evt.Properties["VolumeName"].Value?.ToString() != null)
            {
                // The shared setting is updated before subscribers are called, so they can read
                // the new folder straight away.
                ShareTypes.settings.DataTempFolder = drive;
                cdInserted?.Invoke(drive);
            }
            else
            {
                ShareTypes.settings.DataTempFolder = "";
                cdRemoved?.Invoke(drive);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only Dispose(true) stops the watchers, and disposedValue makes any later call a no-op.
        /// The public delegate fields are not cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    StopUSB();
                    StopOptical();
                }


                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
