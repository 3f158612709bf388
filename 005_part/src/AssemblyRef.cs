/// <summary>
/// Holds compile-time string constants for an assembly's name, product and description, visible
/// only inside this assembly.
/// </summary>
internal class AssemblyRef
		{
			// Internal only constants

			internal const string AssemblyName = @"LordeDex.DragDrop.v21.1";

			internal const string AssemblyProduct = @"Infragistics Ultimate";

			internal const string AssemblyDescriptionBase = @"DragDrop Library for WPF";
		}
