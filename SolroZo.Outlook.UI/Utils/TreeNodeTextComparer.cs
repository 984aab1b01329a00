/*
 * Orders tree nodes by Text using culture-sensitive string.Compare. If either argument is not a
 * TreeNode, the two are reported as equal.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.Utils
{
	public class TreeNodeTextComparer : IComparer
	{
		public int Compare(Object x, Object y)
		{
			TreeNode tx = x as TreeNode;
			TreeNode ty = y as TreeNode;

			if (tx == null || ty == null)
			{
				return 0;
			}

			return string.Compare(tx.Text, ty.Text);
		}

	}
}
