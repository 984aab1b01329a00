/*
 * Disposable dialog contract with a plain modal show and a variant that takes a parent window
 * handle and a ref Flag.
 */
using System;
using System.Windows.Forms;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IAuthCodeDialog : IDisposable
	{
		DialogResult ShowDialog();
		DialogResult ShowCustomModalDialog(IntPtr parentHandle, ref Flag dialogShown);
	}
}
