/*
 * Holds one image sequence of a study for playback: its header data, size, frame duration, time
 * offset, drawn shapes and cached image. The main constructor copies the header, derives the
 * aspect ratio, shrinks thumbnails to a fixed width and raises short durations. The second
 * constructor also keeps the server name. The time offset methods move a working offset around a
 * saved original, and Dispose releases the bitmap's stream.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using SyroTec;

using static SyroTec.Utils.JalmetixQRC.Structs;

namespace MelbeMex.PatientStudyCentric
{


    public class JsfImage : IDisposable
    {
        internal ImageSequenceHeader imageSequenceHeader;

        /// <summary>
        /// The largest width a thumbnail keeps; wider thumbnails are scaled down to it.
        /// </summary>
        private static int maxThumb = 97;
        private string JsfName;
        public string RealJsfName;
        private BitmapImage bimg;

        public int indexOffset;
        private int xdim;
        private int ydim;
        private int duration;
        private bool isThumb;

        public float aspectRatio;

        public int timeOffset;
        public int timeOffsetOriginal;

        public List<JsfShape> myShapes;

        private string cacheFileName;
        private int imageLength;
        private byte[] imgData;

        /// <summary>
        /// Leaves every field at its default value, so myShapes stays null.
        /// </summary>
        public JsfImage()
        {

        }

        public JsfImage(ImageSequenceHeader header, string name, string realNameOnServer, int indexoffset, int x, int y, int dur,  bool thumb) : 
            this(header, name, indexoffset, x, y, dur, thumb)
        {
            RealJsfName = realNameOnServer;
            if (!string.IsNullOrEmpty(RealJsfName))
                            Logger.Instance.WriteToLogInformation("JsfImage: " + RealJsfName);
                else
                            Logger.Instance.WriteToLogInformation("JsfImage C'tor");
        }

        public JsfImage(ImageSequenceHeader header, string name, int indexoffset, int x, int y, int dur, bool thumb)
        {
            // Only the nine listed fields are copied into a new header; any other header field
            // keeps its default.
            imageSequenceHeader = new ImageSequenceHeader()
            {
                iHeartRate = header.iHeartRate,
                iImageDate = header.iImageDate,
                iImageTime = header.iImageTime,
                iNumImages = header.iNumImages,
                iStage = header.iStage,
                iView = header.iView,
                szAccNo = header.szAccNo,
                szDescription = header.szDescription,
                szStudyInstanceUID = header.szStudyInstanceUID
            };

            Logger.Instance.WriteToLogVerbose("JsfImage " + name + " : " + header.szDescription + " : " + header.iHeartRate + " : " + header.iImageDate + " : " + header.iImageTime + " : " + header.iStage + " : " + header.iView + " : " + dur + " : " + thumb);
               
            JsfName = name;
            indexOffset = indexoffset;
            xdim = x;
            ydim = y;
            try {
              aspectRatio = (float) xdim / (float) ydim;
            } catch {
                aspectRatio = 1.33f;
            }
            isThumb = thumb;
             
            try {
                // Example: a 640 by 480 thumbnail has a ratio of 1.333, so it becomes 97 wide and
                // (int)(97 / 1.333) = 72 high. Thumbnails 97 wide or narrower keep their size.
                if (isThumb) {
                 if (xdim > maxThumb) {
                   xdim = maxThumb;
                   ydim = (int)(maxThumb / aspectRatio);
                 }
             }
            }catch {
                ydim = (int)(maxThumb / 1.33f);
                xdim = maxThumb;
            }

            // Durations from 2 to 29 are raised to 30, so 10 becomes 30. A duration of 1, zero,
            // negative values and 30 or more pass through unchanged.
            if (dur > 1 && dur < 30) 
            {
                duration = 30;
            }
            else 
            {
                duration = dur;
            }
            myShapes = new List<JsfShape>();
        }

        public void AddShape(JsfShape shape) 
        {
            myShapes.Add(shape);
        }

        /// <summary>
        /// Yields from the live list, so adding a shape while iterating throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<JsfShape> MyShapes() 
        {
            foreach (JsfShape myShape in myShapes)
            {
                yield return myShape;
            }
        }

        public int ImageLength { get => imageLength; set => imageLength = value; }
        public string CacheFileName { get => cacheFileName; set => cacheFileName = value; }
        public BitmapImage img { get => bimg; set => bimg = value; }
        public byte[] ImageData { get => imgData; set => imgData = value; }
        public string JName { get => JsfName; }
        public int XDim { get => xdim; set => xdim = value; }
        public int YDim { get => ydim; set => ydim = value; }
        public int Duration { get => duration; set => duration = value; }
        /// <summary>
        /// True only when both stage and view in the copied header are above zero.
        /// </summary>
        public bool isStress { get => imageSequenceHeader.iStage > 0 && imageSequenceHeader.iView > 0; }
        public string StressDescription { get => imageSequenceHeader.szDescription; }
        public void ResetTimeOffset() => timeOffset = timeOffsetOriginal;

        /// <summary>
        /// Sets both the working and the saved offset; ResetTimeOffset later restores the working
        /// value from the saved one.
        /// </summary>
        public void SetTimeOffset(int millis) => timeOffset = timeOffsetOriginal = millis;

        public int TimeOffset { get => timeOffset; }

        public void IncreaseTimeOffset(int millis) => timeOffset = timeOffset + millis;

        /// <summary>
        /// A result below zero is set to 33 rather than held at zero, so 20 minus 40 gives 33.
        /// </summary>
        public void DecreaseTimeOffset(int millis)
        {
            timeOffset = timeOffset - millis;
            if (timeOffset < 0)
            {
                timeOffset = 33;
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Runs only once. With disposing true it closes and disposes the bitmap's source stream if
        /// there is one, then drops the bitmap reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && bimg != null && bimg.StreamSource != null)
                {
                    bimg.StreamSource.Close();
                    bimg.StreamSource.Dispose();
                }
                bimg = null;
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
