/*
 * Resizes fonts by horizontal DPI and walks nested containers recursively. Only ContainerControl
 * children are changed, never the starting container or plain controls.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Utils
{
	public static class ExtensionMethods
	{
		public static void UpdateFont(this Control control, float dpiX)
		{
			Font font = control.Font;
			// Size is 11*72/dpiX in the font's own unit, for example 8.25 at 96 DPI and 5.5 at 144
			// DPI, while name and style are kept.
			control.Font = new Font(font.Name, 11*72f/dpiX, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
		}

		public static void UpdateContainers(this ContainerControl containerControl)
		{
			foreach (var control in containerControl.Controls)
			{
				if (control is ContainerControl && control != containerControl)
				{
					ContainerControl childContainer = control as ContainerControl;
					// DPI comes from the parent's graphics, and the Graphics object is disposed
					// right after the font update.
					using (Graphics graphics = containerControl.CreateGraphics())
						UpdateFont(childContainer, graphics.DpiX);

					UpdateContainers(childContainer);
				}
			}
		}
	}
}
