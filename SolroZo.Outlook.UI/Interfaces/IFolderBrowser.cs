/*
 * Disposable folder picker contract that exposes the chosen upload folder and its root id.
 */
using System;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IFolderBrowser : IDisposable
	{
		string UploadFolder { get; }
		long UploadRootId { get; }

		DialogResult ShowDialog();
	}
}
