/*
 * Disposable dialog contract with a custom show method and a DontShowAgain flag to read
 * afterwards.
 */
using System;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IAttachmentNoticeDialog : IDisposable
	{
		bool DontShowAgain { get; }
		DialogResult ShowCustomDialog();
	}
}
