/*
 * Event data holding a tree node and whether it is now selected. Both values are set once in the
 * constructor and are read-only afterwards.
 */
using System;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI
{
	public class MultiSelectTreeviewToggleEventArgs : EventArgs
	{
		public MultiSelectTreeviewToggleEventArgs(TreeNode node, bool selected)
		{
			Node = node;
			Selected = selected;
		}

		public TreeNode Node { get; private set; }
		public bool Selected { get; private set; }
	}
}
