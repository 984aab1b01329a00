/*
 * Sorts tree nodes so that those with child nodes come before leaf nodes, then by Text within each
 * group. Arguments that are not TreeNodes compare as equal.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Utils
{
	public class TreeNodeTypeAndTextComparer : IComparer
	{
		public int Compare(Object x, Object y)
		{
			TreeNode tx = x as TreeNode;
			TreeNode ty = y as TreeNode;

			if (tx == null || ty == null)
			{
				return 0;
			}

			// A node counts as a parent only if its Nodes collection is non-empty at the moment it
			// is compared.
			if (tx.Nodes.Count > 0 &&
			    ty.Nodes.Count == 0)
			{
				return -1;
			}

			if (tx.Nodes.Count == 0 &&
			    ty.Nodes.Count > 0)
			{
				return 1;
			}

			return string.Compare(tx.Text, ty.Text);
		}
	}
}
