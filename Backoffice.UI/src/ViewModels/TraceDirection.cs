/*
 * Enumerates the two directions a trace can take.
 */
namespace Backoffice.UI.ViewModels
{
	public enum TraceDirection
	{
		/// <summary>
		/// Backward is zero, so it is the default value.
		/// </summary>
		Backward,
		Forward
	}
}
