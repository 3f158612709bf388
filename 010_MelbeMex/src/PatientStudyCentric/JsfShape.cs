using System;
using System.Windows;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// A shape drawn on one frame of an image sequence; each kind of shape gives its own points
    /// and grab markers.
    /// </summary>
    public abstract class JsfShape : IJsfShape
    {
        public abstract Point GetOrigin();

        public abstract Point GetEnd();

        public abstract String GetJsfImageName();

        public abstract void AddGrabMarker(FrameworkElement shp, Point Origin, Boolean addPolyline);
    }
}
