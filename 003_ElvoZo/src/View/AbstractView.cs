using System.Windows.Forms;

namespace ElvoZo.View
{
	/// <summary>
	/// The base of every view that Helper.CreateView makes, shown in the main window or in Second.
	/// </summary>
	public abstract class AbstractView : UserControl
	{
	}
}
