/*
 * Declares a callback that takes one tree node and returns nothing.
 */
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.CustomControls
{
	public delegate void TreeNodeEventHandler(TreeNode node);
}
