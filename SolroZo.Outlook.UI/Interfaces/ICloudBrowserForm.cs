/*
 * Disposable browse form contract. SelectedNodes maps each chosen node representation to its share
 * settings and is read after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SolroZo.Outlook.Service.Representation;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ICloudBrowserForm : IDisposable
	{
		IDictionary<INodeRepresentation, INodeShareSettings> SelectedNodes { get; }

		DialogResult ShowDialog();
	}
}
