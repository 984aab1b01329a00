/*
 * Disposable wizard contract that can be shown against a parent window handle or as a modal
 * dialog.
 */
using System;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ISetupWizardForm : IDisposable
	{
		void Show(IntPtr parentWindowHandle);
		DialogResult ShowDialog();
	}
}
