using System;
using Infragistics;

namespace Infragistics.Controls

{
	/// <summary>
	/// Provides information about refresh operation has been completed.
	/// </summary>
	[System.Runtime.CompilerServices.XamWidget]
	[System.Runtime.CompilerServices.UwpWidget]
	[System.Runtime.CompilerServices.WFWidget]
	[System.Runtime.CompilerServices.HybridJavaWidget]

	public class RefreshCompletedEventArgs : EventArgs
	{
		#region Public Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="RefreshCompletedEventArgs"/> class.
		/// </summary>
		public RefreshCompletedEventArgs()
			: base()
		{
			
		}
		#endregion // Public Constructor
	}
}
