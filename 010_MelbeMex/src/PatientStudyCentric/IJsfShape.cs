/*
 * Contract for a shape with origin and end points, an image name, and grab markers.
 */
using System;
using System.Windows;

namespace MelbeMex.PatientStudyCentric
{
    public interface IJsfShape
    {
        Point GetOrigin();
        Point GetEnd();
        String GetJsfImageName();
        void AddGrabMarker(FrameworkElement shp, Point Origin, Boolean addPolyline);
    }
}
