/*
 * Disposable wizard contract whose only member is a modal ShowDialog returning a DialogResult.
 */
using System;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ISecureSharePermissionsWizard : IDisposable
	{
		DialogResult ShowDialog();
	}
}
