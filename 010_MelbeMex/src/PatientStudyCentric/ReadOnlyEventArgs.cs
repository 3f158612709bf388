/*
 * Event arguments that carry a checked flag and an associated object.
 */
using System;

namespace MelbeMex.PatientStudyCentric
{
	public class ReadOnlyEventArgs : EventArgs
	{
		public bool isChecked;

		/// <summary>
		/// Typed as object, so handlers must cast it themselves.
		/// </summary>
		public object entryobject;
	}
}
