/*
 * Records, plays, edits and saves a mono wave dictation through the Windows MCI waveaudio device,
 * by copying parameter structs into unmanaged memory and calling mciSendCommand. Most public
 * methods forward to a private Internal counterpart. That counterpart usually checks m_status,
 * copies the matching struct into a fresh block, sends the command on m_deviceID, frees the block
 * and then updates m_status. Initialize opens the device and moves the status out of sndUninit,
 * which most other operations check first. Setup then fixes the recording format, and the
 * remaining operations act on the open device until Close or Dispose releases it. MCI errors go to
 * ThrowException overloads that close the device, show a message box and log the error, and
 * several callers then set the status to sndUninit; only the overload taking an Exception actually
 * throws.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using SyroTec ;
using SyroTec.Common ;
using SyroTec.Utils ;

using System.Runtime.InteropServices;


namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// A class that provides dictation functionality
    /// This class also provides Initialization and Resource Clean up methods
    /// </summary>
    public sealed class Dictate
    {
        /// <summary>
        /// Capacity of the StringBuilder that GetError hands to mciGetErrorString.
        /// </summary>
        const int BufferLength = 256;

        /// <summary>
        /// Current state shared by every operation; the Is* properties are derived from it, and
        /// most operations that fail set it to sndUninit.
        /// </summary>
        SyroTec.Settings.settings.SndStatus m_status;

        /// <summary>
        /// Window handle copied into dwCallback of the set, record and play parameters; it takes
        /// effect only if SetNotifyHandle runs before those calls.
        /// </summary>
        IntPtr m_handle = IntPtr.Zero;

        /// <summary>
        /// Parameter structs are kept as fields and reused across calls; each command copies one
        /// into a new unmanaged block, and only the open and status structs are copied back after
        /// the call.
        /// </summary>
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_GENERIC_PARMS m_parmsGeneric;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_OPEN_PARMS m_parmsOpen;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_PARMS m_parmsSet;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_RECORD_PARMS m_parmsRecord;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_SAVE_PARMS m_parmsSave;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_PARMS m_parmsStat;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_PLAY_PARMS m_parmsPlay;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_SEEK_PARMS m_parmSeek;
        SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_DELETE_PARMS m_parmDelete;

        /// <summary>
        /// Device id returned by MCI_OPEN; every later command targets it.
        /// </summary>
        uint m_deviceID;
        /// <summary>
        /// Result of the most recent MCI call, 0 meaning success; ThrowException overwrites it with
        /// the result of its own MCI_CLOSE.
        /// </summary>
        uint m_err;

        /// <summary>
        /// Path of a shortened temporary save file created by InternalSave; InternalClose deletes
        /// it if set, and each successful open resets it to empty.
        /// </summary>
        string stempFile;

        #region properties

        /// <summary>
        /// Get SoundStatus
        /// </summary>
        public SyroTec.Settings.settings.SndStatus Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Indicates whether user is recording or playing the sound
        /// </summary>
        public bool IsWorking
        {
            get 
            { 
                // True only for active recording or playback; the paused states are reported by
                // IsPaused instead.
                return (m_status == SyroTec.Settings.settings.SndStatus.sndRecording  ||
                        m_status == SyroTec.Settings.settings.SndStatus.sndPlaying); 
            }
        }

        /// <summary>
        /// Indicates whether user is paused during recording or Paued during Playing sound
        /// </summary>
        public bool IsPaused
        {
            get 
            { 
                return (m_status == SyroTec.Settings.settings.SndStatus.sndPausedPlaying ||
                        m_status == SyroTec.Settings.settings.SndStatus.sndPausedRecording); 
            }
        }

        /// <summary>
        /// Indicates whether the object is initialized and ready to work
        /// </summary>
        public bool IsInitialized
        {
            // Every status except sndUninit counts as initialized, including the playing,
            // recording and paused states.
            get { return m_status != SyroTec.Settings.settings.SndStatus.sndUninit; }
        }

        /// <summary>
        /// Indicates whether the object is in normal status,
        /// which means it can have method calls without exceptions
        /// </summary>
        public bool IsNormal
        {
            // Save requires exactly this status, so a recording or playback has to be stopped
            // before saving.
            get { return m_status == SyroTec.Settings.settings.SndStatus.sndNormal; }
        }

        /// <summary>
        /// Get the length of sound
        /// </summary>
        public int Length
        {
            // Each read sends an MCI_STATUS query to the device, so code that reads Length several
            // times queries it several times.
            get { return InternalGetLength(); }
        }

        /// <summary>
        /// Get the current position of sound
        /// </summary>
        public int Position
        {
            // Queried from the device on each read through MCI_STATUS_POSITION.
            get { return InternalGetPosition(); }
        }

        #endregion properties
      
        #region methods

        /// <summary>
        /// Initialize a SoundRecorder object
        /// </summary>
        public bool Initialize()
        {
            // Passes an empty element name, so MCI_OPEN is sent without naming an existing file.
            return Initialize(string.Empty);
        }

        /// <summary>
        /// Initialize a SoundRecorder object with a specific sound file name
        /// </summary>
        /// <param name="fileName">the file name of lexture</param>
        public bool Initialize(string fileName)
        {
            return InternalInitialize(fileName);
        }

        /// <summary>
        /// Setup the SoundRecorder
        /// </summary>
        public bool Setup()
        {
            // Needs a successful Initialize first, since it sends MCI_SET to the device id that
            // the open returned.
            return InternalSetup();
        }

        /// <summary>
        /// Start the SoundRecorder recording
        /// </summary>
        /// <param name="position"></param>
        public bool Start(int position)
        {
            // Records from the given position, clamped to Length; a negative position throws
            // ArgumentOutOfRangeException.
            return InternalStart(position);
        }

        /// <summary>
        /// Deletes audio starting at the given position, after that position is clamped to the
        /// range 0 to Length.
        /// </summary>
        public bool Delete(int position)
        {
            return InternalDelete(position);

        }

        /// <summary>
        /// Start to play the sound
        /// </summary>
        /// <param name="state">
        /// the particular <see cref="SoundStatus"/> during the lecture playing
        /// </param>
        public void Play(SyroTec.Settings.settings.SndStatus state)
        {
            // Plays from position 0, so the state argument only matters when the recording is
            // empty.
            Play(0, state);
        }

        /// <summary>
        /// Play the sound at the starting position
        /// </summary>
        /// <param name="state">
        /// the particular state during the lecture playing
        /// </param>
        public void Play( int startposition, SyroTec.Settings.settings.SndStatus state)
        {
            InternalPlay(startposition, state);
        }

        /// <summary>
        /// Set position of the sound with a specific time
        /// </summary>
        /// <param name="milliSec">the particular time</param>
        public void SetPosition(int milliSec)
        {
            InternalSetPosition( milliSec);
        }

        /// <summary>
        /// Pause the current operation temproraly
        /// </summary>
        /// <param name="state">
        /// the particular state during the pausing
        /// </param>
        public void Pause(SyroTec.Settings.settings.SndStatus state)
        {
            InternalPause(state);
        }

        /// <summary>
        /// Resume temporaly halted operation
        /// </summary>
        public void Resume()
        {
            InternalResume();
        }

        /// <summary>
        /// Stop current operation immediately and back to normal status
        /// </summary>
        public void Stop()
        {
            InternalStop();
        }

        /// <summary>
        /// Save lecutre to a file
        /// </summary>
        /// <param name="fileName">the file name of lecture</param>
        public void Save(string fileName)
        {
            InternalSave(fileName);
        }

        /// <summary>
        /// Close the SoundRecorder
        /// </summary>
        public void Close()
        {
            InternalClose();
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            // Dispose just runs Close, so calling it on an already closed object does nothing,
            // because InternalClose returns early when uninitialized.
            Close();
        }
        #endregion methods
        
        //relevant to mci system
        public void SetNotifyHandle(IntPtr handle)
        {
            // The handle is only read when Setup, Start or Play build their parameters, so setting
            // it later does not affect a command already sent.
            m_handle = handle;
        }

        #region internal methods

        /// <summary>
        /// Opens the waveaudio device, optionally on a named file, and stores the device id; on
        /// failure it only shows a message box and returns false, leaving m_status as it was.
        /// </summary>
        bool InternalInitialize(string filename)
        {
            //audio device opening parameters for the mci system
            m_parmsOpen.wDeviceID = 0;
            // Both strings are ANSI copies in unmanaged memory that must stay alive until
            // mciSendCommand returns, so they are freed only after the call.
            m_parmsOpen.lpstrDeviceType = Marshal.StringToHGlobalAnsi("waveaudio");
            m_parmsOpen.lpstrElementName = Marshal.StringToHGlobalAnsi(filename);

            IntPtr ptrOpen = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_OPEN_PARMS)));
            Marshal.StructureToPtr(m_parmsOpen, ptrOpen, false);

            // Device id 0 is used because no device is open yet; MCI_OPEN_TYPE and
            // MCI_OPEN_ELEMENT tell MCI to read both the device type and the element name strings.
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(0, SyroTec.Utils.mciSendCommandNativeMethods.MCI_OPEN, SyroTec.Utils.mciSendCommandNativeMethods.MCI_OPEN_TYPE | SyroTec.Utils.mciSendCommandNativeMethods.MCI_OPEN_ELEMENT, ptrOpen);

            // The struct is copied back because MCI writes the new device id into the unmanaged
            // block.
            m_parmsOpen = (SyroTec.Utils.mciSendCommandNativeMethods.MCI_OPEN_PARMS)Marshal.PtrToStructure(ptrOpen, typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_OPEN_PARMS));

            Marshal.FreeHGlobal(ptrOpen);
            Marshal.FreeHGlobal(m_parmsOpen.lpstrDeviceType);
            Marshal.FreeHGlobal(m_parmsOpen.lpstrElementName);
            if ( m_err != 0)
            {
                System.Windows.MessageBox.Show("Error in device initialization(MCI_OPEN), error code:" + m_err.ToString(), 
                    "Dictate 77", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }

            // Only a successful open moves the status to normal, which clears the sndUninit state
            // that IsInitialized tests.
            m_deviceID = (uint)m_parmsOpen.wDeviceID;
            m_status = SyroTec.Settings.settings.SndStatus.sndNormal;
            stempFile = string.Empty;
            return true;
        }

        bool InternalSetup()
        {
            // ThrowException(string) closes the device, shows a message and logs, but does not
            // throw, so execution continues past checks like this one.
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
            }

            //sets the audio pcm high quality wave format
            m_parmsSet.dwCallback = m_handle;
            // Format tag 1 is PCM; block align is 1 channel × 16 bits / 8 = 2 bytes, and average
            // bytes per second is 22050 samples × 2 bytes = 44100.
            m_parmsSet.wFormatTag = 1;
            m_parmsSet.wBitsPerSample = 16;
            m_parmsSet.nChannels = 1;
            m_parmsSet.nSamplesPerSec = 22050;
            m_parmsSet.nAvgBytesPerSec = 44100;
            m_parmsSet.nBlockAlign = 2;

            IntPtr ptrSet = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_PARMS)));
            Marshal.StructureToPtr(m_parmsSet, ptrSet, false);

            // MCI_WAIT makes the call return only after the format is applied, and each
            // MCI_WAVE_SET_* flag tells MCI which field of the struct to use.
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_SET,
                            SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAIT |
                            SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_FORMATTAG |
                            SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_SAMPLESPERSEC |
                            SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_AVGBYTESPERSEC |
                            SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_CHANNELS |
                            SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_BITSPERSAMPLE |
                            SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_SET_BLOCKALIGN,
                            ptrSet);

            Marshal.FreeHGlobal(ptrSet);
            if (m_err != 0)
            {
                ThrowException( m_err, "MCI_SET");
                // ThrowException has already closed the device.
                m_status = SyroTec.Settings.settings.SndStatus.sndUninit;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Starts the recording of dictation at particulat postion
        /// </summary>
        /// <param name="position">Start Time</param>
        /// <returns>if false then throws an exception</returns>
        bool InternalStart( int position )
        {
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
            }

            if (position < 0)
            {
                ThrowException(new ArgumentOutOfRangeException("length", "Length cannot be less than zero."));
            }

            // Clamps to the current length; for example, with Length 5000 a request of 8000
            // becomes 5000, so recording starts at the end.
            position = position > Length ? Length : position;
            // A positive position records from there with dwTo set to Length, while position 0
            // sends 0 for both fields and starts at the beginning.
            if (position > 0)         
            {
                m_parmsRecord.dwFrom = (uint)(position);
                m_parmsRecord.dwTo = (uint)(Length);
            }
            else
            {
                m_parmsRecord.dwFrom = 0;
                m_parmsRecord.dwTo = 0;
            }

            m_parmsRecord.dwCallback = m_handle;

            IntPtr ptrRecord = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_RECORD_PARMS)));
            Marshal.StructureToPtr(m_parmsRecord, ptrRecord, false);

            // MCI_RECORD_OVERWRITE makes the new audio replace existing audio from dwFrom onward
            // instead of being inserted.
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_RECORD,
                SyroTec.Utils.mciSendCommandNativeMethods.MCI_FROM | SyroTec.Utils.mciSendCommandNativeMethods.MCI_RECORD_OVERWRITE, ptrRecord);
           
            Marshal.FreeHGlobal(ptrRecord);
            if (m_err != 0)
            {
                ThrowException(m_err, "MCI_RECORD");
                // ThrowException has already closed the device.
                m_status = SyroTec.Settings.settings.SndStatus.sndUninit;
                return false;
            }

            // The status becomes sndRecording, which IsWorking reports and which Pause, Stop and
            // Close act on.
            m_status = SyroTec.Settings.settings.SndStatus.sndRecording;
            return true;
        }

        /// <summary>
        /// Pauses the start of dictation
        /// </summary>
        /// <param name="state"></param>
        void InternalPause( SyroTec.Settings.settings.SndStatus state)
        {
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
            }

            // At or past the end of playback there is nothing to pause. No command is sent and the
            // status is kept. A recording that appends at the end is still paused.
            if (state != SyroTec.Settings.settings.SndStatus.sndPausedRecording && Position >= Length)
            {
                return;
            }

            // MCI_NOTIFY without MCI_WAIT lets the pause command return without waiting for it to
            // complete.
            IntPtr ptrGeneric = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_GENERIC_PARMS)));
            Marshal.StructureToPtr(m_parmsGeneric, ptrGeneric, false);
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_PAUSE, SyroTec.Utils.mciSendCommandNativeMethods.MCI_NOTIFY, ptrGeneric);

            Marshal.FreeHGlobal(ptrGeneric);
            if (m_err != 0)
            {
                ThrowException(m_err, "MCI_PAUSE");
                m_status = SyroTec.Settings.settings.SndStatus.sndUninit;
                return;
            }
            // The caller's state is stored as given, so passing sndPausedPlaying or
            // sndPausedRecording decides what Resume later restores.
            m_status = state;
        }


        /// <summary>
        /// Resumes of dictation via pause
        /// </summary>
        void InternalResume()
        {
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
                return;
            }

            IntPtr ptrGeneric = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_GENERIC_PARMS)));
            Marshal.StructureToPtr(m_parmsGeneric, ptrGeneric, false);
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_RESUME, SyroTec.Utils.mciSendCommandNativeMethods.MCI_NOTIFY, ptrGeneric);
            Marshal.FreeHGlobal(ptrGeneric);
            if (m_err != 0)
            {
                ThrowException(m_err, "MCI_RESUME");
                m_status = SyroTec.Settings.settings.SndStatus.sndUninit;
                return;
            }
            // Only sndPausedPlaying maps back to sndPlaying; any other status, such as
            // sndPausedRecording, becomes sndRecording.
            m_status = m_status == SyroTec.Settings.settings.SndStatus.sndPausedPlaying ? SyroTec.Settings.settings.SndStatus.sndPlaying : SyroTec.Settings.settings.SndStatus.sndRecording;
        }


        /// <summary>
        /// Stops the dictation 
        /// </summary>
        void InternalStop()
        {
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
                return;
            }

            IntPtr ptrGeneric = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_GENERIC_PARMS)));
            Marshal.StructureToPtr(m_parmsGeneric, ptrGeneric, false);
            // MCI_WAIT makes the stop finish before the status is set back to normal.
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_STOP, SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAIT, ptrGeneric);
            

            Marshal.FreeHGlobal(ptrGeneric);
            if (m_err != 0)
            {
                // A failed stop closes the device and removes any temporary save file. The status
                // is set to normal first so that the close does not stop again, and the close
                // leaves it uninitialized.
                m_status = SyroTec.Settings.settings.SndStatus.sndNormal;
                InternalClose();
                return;
            }

            // Normal status lets Save run and lets Close skip a second stop.
            m_status = SyroTec.Settings.settings.SndStatus.sndNormal;
        }

        void InternalSave(string fileName)
        {
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
            }

            // Only sndNormal passes this check; any other initialized status shows the message and
            // returns without saving.
            if (!IsNormal)
            {
                ThrowException("Invalid operation. Check Status for more details.");
                return;
            }

            // The file name is marshaled as an ANSI string and freed after the call, together with
            // the struct block.
            m_parmsSave.lpfilename = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr ptrSave = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_SAVE_PARMS)));
            Marshal.StructureToPtr(m_parmsSave, ptrSave, false);
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_SAVE,
                SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAIT | SyroTec.Utils.mciSendCommandNativeMethods.MCI_SAVE_FILE, ptrSave);

            Marshal.FreeHGlobal(ptrSave);
            Marshal.FreeHGlobal(m_parmsSave.lpfilename);
            if (m_err != 0)
            {
                // On error code 304 with a name of 125 or more characters, the recording is saved
                // under a shorter name and then copied to the requested one. For example, a
                // 130-character name gives its first 120 characters plus ".wma", 124 characters in
                // all, which is below 125, so the nested InternalSave does not take this branch
                // again.
                if (m_err == 304 && fileName.Length >= 125)
                {
                    // stempFile keeps this path so that InternalClose deletes the temporary copy
                    // later.
                    stempFile = fileName.Substring(0, 120) + ".wma"; ;

                    try
                    {
                        // Any earlier file with the short name is removed first, so the save
                        // writes a fresh one.
                        if (System.IO.File.Exists(stempFile))
                        {
                            System.IO.File.Delete(stempFile);
                        }

                        InternalSave(stempFile);

                        // File.Copy without an overwrite flag throws if fileName already exists;
                        // that failure and any other failure here reach the catch and are only
                        // shown, not rethrown.
                        System.IO.File.Copy(stempFile, fileName);
                    } 
                    catch 
                    {
                       
                        System.Windows.MessageBox.Show("Could Not Save Dictation file", "Unable to Save Dictation 262",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                }
                else
                {
                    ThrowException(m_err, "MCI_SAVE");
                }
                return;
            }
            // The status had to be normal to get here, so this keeps it at sndNormal.
            m_status = SyroTec.Settings.settings.SndStatus.sndNormal;
        }

        /// <summary>
        /// Gets the length of the wav file
        /// </summary>
        /// <returns></returns>
        int InternalGetLength()
        {
            // Queries MCI_STATUS_LENGTH and copies the struct back after the call, because MCI
            // writes the answer into dwReturn; on failure ThrowException has closed the device and
            // 0 is returned.
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
            }

            // The shared m_parmsStat is reused, so dwItem is set on every call before marshaling.
            m_parmsStat.dwItem = SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_LENGTH;

            IntPtr ptrStat = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_PARMS)));
            Marshal.StructureToPtr(m_parmsStat, ptrStat, false);
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS,
                SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_ITEM, ptrStat);
            m_parmsStat = (SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_PARMS)Marshal.PtrToStructure(ptrStat, typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_PARMS));
            Marshal.FreeHGlobal(ptrStat);
            if ( m_err != 0)
            {
                ThrowException(m_err, "MCI_STATUS");
                return 0;
            }

            // dwReturn is cast to int; lengths and positions are in the device's time format,
            // which this class never sets.
            return (int)m_parmsStat.dwReturn;
        }

        int InternalGetPosition()
        {
            // Works like InternalGetLength but asks for MCI_STATUS_POSITION, again returning 0
            // after a failed query.
            if (!IsInitialized)
            {
                ThrowException("Uninitialized.");
            }

            m_parmsStat.dwItem = SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_POSITION;

            IntPtr ptrStat = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_PARMS)));
            Marshal.StructureToPtr(m_parmsStat, ptrStat, false);
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS, 
                SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_ITEM, ptrStat);
            m_parmsStat = (SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_PARMS)
                Marshal.PtrToStructure(ptrStat, typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_STATUS_PARMS));
            Marshal.FreeHGlobal(ptrStat);
            if ( m_err != 0)
            {
                ThrowException(m_err, "MCI_STATUS");
                return 0;
            }
            return (int)m_parmsStat.dwReturn;
        }


        /// <summary>
        /// Close the dictation component
        /// </summary>
        void InternalClose()
        {
            // Closing an uninitialized object does nothing, so Close and Dispose can be called
            // repeatedly.
            if (!IsInitialized)
            {
                return;
            }

            // An active or paused operation is stopped first through Stop, so MCI_CLOSE is sent to
            // an idle device.
            if (IsWorking || IsPaused)
            {
                Stop();
            }

            IntPtr ptrGeneric = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_GENERIC_PARMS)));
            Marshal.StructureToPtr(m_parmsGeneric, ptrGeneric, false);
            // MCI_CLOSE releases m_deviceID; an error is reported, but the temporary file cleanup
            // and the status reset below still run.
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_CLOSE, 0, ptrGeneric);

            Marshal.FreeHGlobal(ptrGeneric);
            if ( m_err != 0)
            {
                ThrowException(m_err, "MCI_CLOSE");
            }

            //clean out the temp wav files that can be deleted
            if (!string.IsNullOrEmpty(stempFile))
            {
                // A failure to delete the temporary file is only shown to the user together with
                // its path.
                try
                {
                    if (System.IO.File.Exists(stempFile))
                    {
                        System.IO.File.Delete(stempFile);
                    }
                }catch(Exception )
                {
                    System.Windows.MessageBox.Show("Unable to remove temporary dictation file, please remove manually\r\n" + stempFile, "Cannot Remove File",
                              System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            }

            // After this, Initialize must run again before any other operation passes its
            // IsInitialized check.
            m_status = SyroTec.Settings.settings.SndStatus.sndUninit;
        }

        /// <summary>
        /// Deletes a portion of the wav file 
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        bool InternalDelete(int position)
        {
            // Clamps into 0 to Length; for example, with Length 3000 a value of -10 becomes 0 and
            // 4000 becomes 3000. MCI_NOTIFY lets the delete command return without waiting.
            m_parmDelete.dwFrom = (uint)(position > Length ? Length : (position < 0 ? 0 : position));

            IntPtr ptrDelete = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_WAVE_DELETE_PARMS)));
            Marshal.StructureToPtr(m_parmDelete, ptrDelete, false);
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_DELETE,
                SyroTec.Utils.mciSendCommandNativeMethods.MCI_NOTIFY | SyroTec.Utils.mciSendCommandNativeMethods.MCI_FROM, ptrDelete);
           
            Marshal.FreeHGlobal(ptrDelete);

            if (m_err != 0)
            {
                ThrowException(m_err, "MCI_DELETE");
                return false;
            }
            return true;
        }


        void InternalPlay( int startPosition, SyroTec.Settings.settings.SndStatus state)
        {
            // An uninitialized object plays nothing here and shows no message.
            if (!IsInitialized)
            {
                return;
            }

            // Negative starts become 0. At or past the end, a state of sndPlaying restarts from 0
            // and any other state starts at Length. For example, with Length 4000, Play(4500,
            // sndPlaying) plays from 0 and Play(4500, sndPausedPlaying) plays from 4000.
            if (startPosition < 0)
            {
                startPosition = 0;
            }
            else if (startPosition >= Length)
            {
                if (state == SyroTec.Settings.settings.SndStatus.sndPlaying)
                {
                    startPosition = 0;
                }
                else
                {
                    startPosition = Length;
                }
            }

            m_parmsPlay.dwCallback = m_handle; 
            m_parmsPlay.dwFrom = (uint)startPosition;

            IntPtr ptrPlay = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_PLAY_PARMS)));
            Marshal.StructureToPtr(m_parmsPlay, ptrPlay, false);
            // Only MCI_FROM is passed, so playback runs from dwFrom to the end, and without
            // MCI_WAIT the call returns while the audio plays.
            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_PLAY, SyroTec.Utils.mciSendCommandNativeMethods.MCI_FROM, ptrPlay);

            Marshal.FreeHGlobal(ptrPlay);
            if (m_err != 0)
            {
                ThrowException(m_err, "MCI_PLAY");
                m_status = SyroTec.Settings.settings.SndStatus.sndUninit;
                return;
            }

            // The state argument only affects the clamping above; a successful play always sets
            // the status to sndPlaying.
            m_status = SyroTec.Settings.settings.SndStatus.sndPlaying;
        }

        void InternalSetPosition(int milliSec )
        {
            if (milliSec < 0)
            {
                milliSec = 0;
            }

            // Clamps into 0 to Length; for example, 9000 with Length 6000 seeks to 6000.
            m_parmSeek.dwTo = (uint)(milliSec > Length ? Length : milliSec);
           
            IntPtr ptrSeek = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_SEEK_PARMS)));
            Marshal.StructureToPtr(m_parmSeek, ptrSeek, false);
            // A local err is used, so the seek result is not stored in m_err.
            uint err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_SEEK, 
                SyroTec.Utils.mciSendCommandNativeMethods.MCI_TO, ptrSeek);
            
            if (err != 0)
            {
                ThrowException(err, "MCI_SEEK");
            }
            Marshal.FreeHGlobal(ptrSeek);
        }

        /// <summary>
        /// Throw an error exception via mci with the error code
        /// </summary>
        /// <param name="errCode"></param>
        /// <param name="from"></param>
        void ThrowException(uint errCode, string from)
        {
            // Looks up the MCI text for the code and passes it on with the code and the command
            // name.
            ThrowException(GetError(errCode), errCode, from);
        }
        /// <summary>
        /// Throws and Error via mci with the msg
        /// </summary>
        /// <param name="msg"></param>
        void ThrowException(string msg)
        {
            // Code 0 marks the message as having no MCI command part.
            ThrowException(msg, 0, "");
        }
        /// <summary>
        /// Close the device, display the error and log it
        /// </summary>
        void ThrowException(string msg, uint errCode, string from)
        {
            // Closes m_deviceID first, so after any of these reports the device must be reopened
            // with Initialize; m_status itself is left for the caller to set.
            IntPtr ptrGeneric = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SyroTec.Utils.mciSendCommandNativeMethods.MCI_GENERIC_PARMS)));
            Marshal.StructureToPtr(m_parmsGeneric, ptrGeneric, false);

            m_err = SyroTec.Utils.mciSendCommandNativeMethods.mciSendCommand(m_deviceID, SyroTec.Utils.mciSendCommandNativeMethods.MCI_CLOSE, 0, ptrGeneric);
            Marshal.FreeHGlobal(ptrGeneric);

            // For example, msg "Uninitialized." with errCode 0 gives the resource text, a space
            // and "Uninitialized."; a nonzero code appends the command name, a colon and the code,
            // with no space before them.
            string message = SyroTec.Common.Functions.GetString("resDictationErr") + " " + 
                msg + ((errCode == 0) ? "" : (from + ":" + ((int)errCode).ToString()));

            System.Windows.MessageBox.Show(message, SyroTec.Common.Functions.GetString("resDictationErr") + " 427",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);

            // The message is logged as a new Exception object; nothing is thrown here.
            Logger.Instance.WriteException("Dication ", new Exception(message));
        }

        /// <summary>
        /// Record and log the exception and throw it up
        /// </summary>
        /// <param name="ex"></param>
        static void ThrowException(Exception ex)
        {
            // This is the only overload that throws: it logs the given exception and rethrows it
            // to the caller.
            Logger.Instance.WriteException("Dication ", ex);
            throw ex;
        }

        /// <summary>
        /// Convert a MCI return value to readable string message for error report
        /// </summary>
        /// <param name="errCode">return value of MCI function</param>
        /// <returns>a readable string message</returns>
        static string GetError(uint errCode)
        {
            StringBuilder buffer = new StringBuilder(BufferLength);
            // mciGetErrorString fills the buffer with the text for the code; the length 256
            // matches BufferLength.
            SyroTec.Utils.mciSendCommandNativeMethods.mciGetErrorString(errCode, buffer, 256);
            return buffer.ToString();
        }

        #endregion internal methods

    }
}
