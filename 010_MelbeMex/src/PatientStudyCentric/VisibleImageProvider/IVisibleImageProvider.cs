namespace MelbeMex.PatientStudyCentric.VisibleImageProvider
{
    using System.Collections.Generic;


    /// <summary>
    /// This interface allows for operating on remote files at a remote device.
    /// 
    /// It is modelled as a facade that allows for 
    /// either production code or unit test code to talk to the same external object.
    /// </summary>
    public interface IVisibleImageProvider
    {
        bool PingTestPhysicalDevice();

        /// <summary>
        /// The out flag is always assigned on normal return, so check it together with the returned
        /// list.
        /// </summary>
        List<StillImageFileName> GetImageFileNames(out bool dateTimeProblem);

        List<StillImageFileName> PollForNewestImages();

        /// <summary>
        /// Success comes back as a bool that callers must check.
        /// </summary>
        bool SaveRemoteImageToLocalFile(StillImageFileName remoteImage, string FQLocalFile);

        bool RemoveRemoteImageFile(StillImageFileName remoteImage);

        bool RemoveLocalFile(StillImageFileName localImage);
    }
}
