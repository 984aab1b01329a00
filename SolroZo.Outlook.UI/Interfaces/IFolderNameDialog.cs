/*
 * Disposable dialog contract that exposes the entered folder name, read after ShowDialog.
 */
using System;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IFolderNameDialog : IDisposable
	{
		string FolderName { get; }
		DialogResult ShowDialog();
	}
}
