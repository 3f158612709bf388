using System;

namespace Infragistics.Controls
{
	/// <summary>
	/// Provides information about manipulation operation on series viewer.
	/// </summary>
	[System.Runtime.CompilerServices.XamWidget]
	[System.Runtime.CompilerServices.UwpWidget]
	[System.Runtime.CompilerServices.WFWidget]
	[System.Runtime.CompilerServices.HybridJavaWidget]

	public class SeriesViewerManipulationEventArgs : EventArgs
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets whether operation was due to "zoom" and/or "pan"
		/// </summary>
		public bool IsZoomPan { get; set; }

		/// <summary>
		/// Gets or sets whether operation was due to "drag zoom"
		/// </summary>
		public bool IsDragZoom { get; set; }
		
		#endregion
	}
}
