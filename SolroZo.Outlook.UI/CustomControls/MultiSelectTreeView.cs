using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.CustomControls
{
	/// <summary>
	/// TreeView with Ctrl/Shift multi-selection. The base single selection is never used: the
	/// selected nodes live in SelectedNodes, are painted with SelectionBackColor and, with
	/// CheckBoxes on, are exactly the checked nodes. Ticking a box selects the node and clearing
	/// it deselects the node.
	/// </summary>
	public class MultiSelectTreeView : TreeView
	{
		private readonly NodesCollection _selectedNodes;
		private Color _selectionBackColor = SystemColors.Highlight;
		/// <summary>
		/// Start of a Shift range. It moves with every click or key that is not a Shift range.
		/// </summary>
		private TreeNode _anchorNode;
		/// <summary>
		/// The node the keyboard moves from: the last node clicked, ticked or reached by a key.
		/// </summary>
		private TreeNode _focusNode;
		/// <summary>
		/// Set while the tree itself writes a node's Checked, so OnAfterCheck can tell that from a
		/// tick by the user.
		/// </summary>
		private bool _syncingCheck;
		/// <summary>
		/// The action reported in AfterSelect and AfterDeselect for the change being applied.
		/// </summary>
		private TreeViewAction _action = TreeViewAction.Unknown;

		/// <summary>
		/// Raised after a node's check box changed, whether the user ticked it or the selection
		/// changed it. Hides the base event so handlers get the generic delegate.
		/// </summary>
		public new event EventHandler<TreeViewEventArgs> AfterCheck;

		/// <summary>
		/// Raised after a node left the selection.
		/// </summary>
		public event TreeViewEventHandler AfterDeselect;

		public MultiSelectTreeView()
		{
			_selectedNodes = new NodesCollection(this);
			_selectedNodes.TreeNodeAdded += node => OnSelectionToggled(new MultiSelectTreeviewToggleEventArgs(node, true));
			_selectedNodes.TreeNodeRemoved += node => OnSelectionToggled(new MultiSelectTreeviewToggleEventArgs(node, false));
		}

		/// <summary>
		/// How many nodes may be selected and which may be selected together. A stricter mode set
		/// later applies from the next selection on.
		/// </summary>
		public TreeViewSelectionMode SelectionMode { get; set; }

		/// <summary>
		/// Background of selected nodes. Setting it repaints the nodes already selected.
		/// </summary>
		public Color SelectionBackColor
		{
			get { return _selectionBackColor; }
			set
			{
				_selectionBackColor = value;
				foreach (TreeNode node in _selectedNodes.ToTreeNodes())
				{
					node.BackColor = value;
				}
			}
		}

		/// <summary>
		/// The selected nodes in the order they were selected.
		/// </summary>
		public NodesCollection SelectedNodes
		{
			get { return _selectedNodes; }
		}

		/// <summary>
		/// True when the node is still part of this tree. A node whose parent was refilled or
		/// whose tree was cleared is no longer found in its parent's collection.
		/// </summary>
		internal bool HoldsNode(TreeNode node)
		{
			for (; node != null; node = node.Parent)
			{
				TreeNodeCollection siblings = node.Parent == null ? Nodes : node.Parent.Nodes;
				if (!siblings.Contains(node)) return false;
			}

			return true;
		}

		/// <summary>
		/// Applies a selection change: highlight, check box, then AfterSelect or AfterDeselect.
		/// Nodes that already left the tree only lose their highlight.
		/// </summary>
		protected virtual void OnSelectionToggled(MultiSelectTreeviewToggleEventArgs args)
		{
			TreeNode node = args.Node;
			node.BackColor = args.Selected ? _selectionBackColor : Color.Empty;
			node.ForeColor = args.Selected ? SystemColors.HighlightText : Color.Empty;

			if (!HoldsNode(node)) return;

			if (CheckBoxes && node.Checked != args.Selected)
			{
				_syncingCheck = true;
				try
				{
					node.Checked = args.Selected;
				}
				finally
				{
					_syncingCheck = false;
				}
			}

			if (args.Selected)
			{
				base.OnAfterSelect(new TreeViewEventArgs(node, _action));
			}
			else
			{
				OnAfterDeselect(new TreeViewEventArgs(node, _action));
			}
		}

		protected virtual void OnAfterDeselect(TreeViewEventArgs args)
		{
			TreeViewEventHandler handler = AfterDeselect;
			if (handler != null) handler(this, args);
		}

		/// <summary>
		/// The native selection is always refused; BeforeSelect handlers still see the request.
		/// </summary>
		protected override void OnBeforeSelect(TreeViewCancelEventArgs args)
		{
			base.OnBeforeSelect(args);
			args.Cancel = true;
		}

		/// <summary>
		/// AfterCheck handlers run first; a tick by the user then selects or deselects the node,
		/// which raises AfterSelect or AfterDeselect.
		/// </summary>
		protected override void OnAfterCheck(TreeViewEventArgs args)
		{
			base.OnAfterCheck(args);

			EventHandler<TreeViewEventArgs> handler = AfterCheck;
			if (handler != null) handler(this, args);

			if (_syncingCheck) return;

			RunAs(args.Action == TreeViewAction.Unknown ? TreeViewAction.ByMouse : args.Action, () =>
			{
				if (args.Node.Checked)
				{
					if (!_selectedNodes.Contains(args.Node)) AddToSelection(args.Node);
				}
				else
				{
					_selectedNodes.Remove(args.Node);
				}

				_anchorNode = args.Node;
				_focusNode = args.Node;
			});
		}

		/// <summary>
		/// A left click on a node's label or icon selects it: alone, toggled with Ctrl, or as a
		/// range from the anchor with Shift. Clicks on the check box or the expand glyph are left to
		/// the base tree.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs args)
		{
			if (args.Button == MouseButtons.Left)
			{
				TreeViewHitTestInfo hit = HitTest(args.Location);
				if (hit.Node != null &&
				    (hit.Location == TreeViewHitTestLocations.Label || hit.Location == TreeViewHitTestLocations.Image))
				{
					RunAs(TreeViewAction.ByMouse, () => SelectByUser(hit.Node, ModifierKeys));
				}
			}

			base.OnMouseDown(args);
		}

		/// <summary>
		/// Up, Down, Home and End move the selection (Shift extends it as a range), Left and Right
		/// collapse, expand or step to the parent or first child, and Space toggles the current
		/// node. Handled keys do not reach the native tree, which has no selection to move.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs args)
		{
			base.OnKeyDown(args);
			if (args.Handled || Nodes.Count == 0) return;

			TreeNode current = _focusNode != null && HoldsNode(_focusNode) ? _focusNode : null;
			TreeNode target = null;

			switch (args.KeyCode)
			{
				case Keys.Up:
					target = current == null ? Nodes[0] : current.PrevVisibleNode;
					break;
				case Keys.Down:
					target = current == null ? Nodes[0] : current.NextVisibleNode;
					break;
				case Keys.Home:
					target = Nodes[0];
					break;
				case Keys.End:
					target = Nodes[0];
					while (target.NextVisibleNode != null) target = target.NextVisibleNode;
					break;
				case Keys.Left:
					if (current == null) target = Nodes[0];
					else if (current.IsExpanded) current.Collapse();
					else target = current.Parent;
					break;
				case Keys.Right:
					if (current == null) target = Nodes[0];
					else if (!current.IsExpanded && current.Nodes.Count > 0) current.Expand();
					else if (current.IsExpanded && current.Nodes.Count > 0) target = current.Nodes[0];
					break;
				case Keys.Space:
					if (current != null)
					{
						RunAs(TreeViewAction.ByKeyboard, () => SelectByUser(current, Keys.Control));
					}
					break;
				default:
					return;
			}

			if (target != null)
			{
				Keys modifiers = args.Shift ? Keys.Shift : Keys.None;
				RunAs(TreeViewAction.ByKeyboard, () => SelectByUser(target, modifiers));
				target.EnsureVisible();
			}

			args.Handled = true;
			args.SuppressKeyPress = true;
		}

		/// <summary>
		/// Ctrl toggles the node, Shift selects the visible nodes from the anchor to it, and no
		/// modifier makes it the only selected node. SingleSelect ignores both modifiers. A plain
		/// click on a node already selected alone changes nothing and raises nothing.
		/// </summary>
		private void SelectByUser(TreeNode node, Keys modifiers)
		{
			bool multi = SelectionMode != TreeViewSelectionMode.SingleSelect;

			if (multi && (modifiers & Keys.Control) == Keys.Control)
			{
				if (_selectedNodes.Contains(node)) _selectedNodes.Remove(node);
				else AddToSelection(node);
				_anchorNode = node;
			}
			else if (multi && (modifiers & Keys.Shift) == Keys.Shift && _anchorNode != null && HoldsNode(_anchorNode))
			{
				SelectRange(_anchorNode, node);
			}
			else
			{
				foreach (TreeNode other in _selectedNodes.ToTreeNodes().Where(n => n != node))
				{
					_selectedNodes.Remove(other);
				}

				if (!_selectedNodes.Contains(node)) _selectedNodes.Add(node);
				_anchorNode = node;
			}

			_focusNode = node;
		}

		/// <summary>
		/// Adds the node after dropping the selected nodes that may not be selected together with
		/// it under SelectionMode.
		/// </summary>
		private void AddToSelection(TreeNode node)
		{
			foreach (TreeNode other in _selectedNodes.ToTreeNodes().Where(n => !CanShareSelection(n, node)))
			{
				_selectedNodes.Remove(other);
			}

			_selectedNodes.Add(node);
		}

		/// <summary>
		/// Replaces the selection with the visible nodes between the anchor and the node, both
		/// included, keeping only those allowed together with the node.
		/// </summary>
		private void SelectRange(TreeNode anchor, TreeNode node)
		{
			List<TreeNode> range = VisibleRange(anchor, node).Where(n => n == node || CanShareSelection(n, node)).ToList();

			foreach (TreeNode other in _selectedNodes.ToTreeNodes().Where(n => !range.Contains(n)))
			{
				_selectedNodes.Remove(other);
			}

			foreach (TreeNode member in range.Where(n => !_selectedNodes.Contains(n)))
			{
				_selectedNodes.Add(member);
			}
		}

		/// <summary>
		/// The visible nodes from one node to the other in display order, whichever comes first.
		/// </summary>
		private static List<TreeNode> VisibleRange(TreeNode from, TreeNode to)
		{
			var forward = new List<TreeNode>();
			for (TreeNode node = from; node != null; node = node.NextVisibleNode)
			{
				forward.Add(node);
				if (node == to) return forward;
			}

			var backward = new List<TreeNode>();
			for (TreeNode node = from; node != null; node = node.PrevVisibleNode)
			{
				backward.Insert(0, node);
				if (node == to) return backward;
			}

			return new List<TreeNode> { to };
		}

		private bool CanShareSelection(TreeNode selected, TreeNode node)
		{
			switch (SelectionMode)
			{
				case TreeViewSelectionMode.MultiSelect:
					return true;
				case TreeViewSelectionMode.MultiSelectSameRootBranch:
					return RootOf(selected) == RootOf(node);
				case TreeViewSelectionMode.MultiSelectSameLevel:
					return selected.Level == node.Level;
				case TreeViewSelectionMode.MultiSelectSameLevelAndRootBranch:
					return selected.Level == node.Level && RootOf(selected) == RootOf(node);
				case TreeViewSelectionMode.MultiSelectSameParent:
					return selected.Parent == node.Parent;
				default:
					return false;
			}
		}

		private static TreeNode RootOf(TreeNode node)
		{
			while (node.Parent != null) node = node.Parent;
			return node;
		}

		private void RunAs(TreeViewAction action, Action change)
		{
			TreeViewAction previous = _action;
			_action = action;
			try
			{
				change();
			}
			finally
			{
				_action = previous;
			}
		}
	}

	/// <summary>
	/// The selected nodes of a MultiSelectTreeView. Only the tree adds and removes nodes; Clear()
	/// deselects them all.
	/// </summary>
	public class NodesCollection : CollectionBase
	{
		private readonly MultiSelectTreeView _owner;
		private List<TreeNode> _clearing;

		internal event TreeNodeEventHandler TreeNodeAdded;
		internal event TreeNodeEventHandler TreeNodeRemoved;

		internal NodesCollection(MultiSelectTreeView owner)
		{
			_owner = owner;
		}

		internal void Add(TreeNode node)
		{
			List.Add(node);
		}

		internal void Remove(TreeNode node)
		{
			if (List.Contains(node)) List.Remove(node);
		}

		internal bool Contains(TreeNode node)
		{
			return List.Contains(node);
		}

		/// <summary>
		/// A snapshot of the selected nodes. Nodes that have left the tree, because their parent
		/// was refilled or the tree cleared, can no longer be seen or unticked, so they are dropped
		/// here first.
		/// </summary>
		public IEnumerable<TreeNode> ToTreeNodes()
		{
			for (int i = InnerList.Count - 1; i >= 0; i--)
			{
				if (!_owner.HoldsNode((TreeNode)InnerList[i])) InnerList.RemoveAt(i);
			}

			return InnerList.Cast<TreeNode>().ToList();
		}

		protected override void OnValidate(object value)
		{
			if (!(value is TreeNode)) throw new ArgumentException("Only tree nodes can be selected.", "value");
		}

		protected override void OnInsertComplete(int index, object value)
		{
			if (TreeNodeAdded != null) TreeNodeAdded((TreeNode)value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			if (TreeNodeRemoved != null) TreeNodeRemoved((TreeNode)value);
		}

		protected override void OnClear()
		{
			_clearing = InnerList.Cast<TreeNode>().ToList();
		}

		protected override void OnClearComplete()
		{
			List<TreeNode> cleared = _clearing;
			_clearing = null;
			foreach (TreeNode node in cleared)
			{
				if (TreeNodeRemoved != null) TreeNodeRemoved(node);
			}
		}
	}
}
