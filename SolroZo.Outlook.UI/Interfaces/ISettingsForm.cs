/*
 * Disposable settings form contract whose only member is a modal ShowDialog.
 */
using System;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ISettingsForm : IDisposable
	{
		DialogResult ShowDialog();
	}
}
