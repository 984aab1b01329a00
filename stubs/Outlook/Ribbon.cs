// Stand-in for Office's ribbon (part of the stand-in host, Outlook is not rebuilt): turns the
// add-in's customUI XML into tool strip groups (button, splitButton, menu, separator) and calls
// the named callbacks (getLabel, getImage, getEnabled, getSupertip, getSize, getVisible,
// onAction, onLoad, repurposed commands) on the add-in by reflection. Invalidate re-reads them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace OutlookStandIn {

	public class RibbonControl : IRibbonControl {
		public RibbonControl(string id, object context, string tag) {
			Id = id;
			Context = context;
			Tag = tag;
		}

		public string Id { get; }
		/// <summary>The window (Explorer or Inspector) the control sits in.</summary>
		public object Context { get; }
		public string Tag { get; }
	}

	/// <summary>One ribbon ID's customUI: the IRibbonUI the add-in gets in onLoad covers every window built from it.</summary>
	public class Ribbon : IRibbonUI {
		readonly AddInHost _host;
		readonly XElement _ui;
		readonly List<Built> _built = new List<Built>();

		class Built {
			public XElement Element;
			public ToolStripItem Item;
			public RibbonControl Control;
			public Control Owner;
			public GroupBox Box;
		}

		public Ribbon(AddInHost host, string xml) {
			_host = host;
			_ui = XElement.Parse(xml);
			string onLoad = (string)_ui.Attribute("onLoad");
			if (onLoad != null)
				_host.Call(onLoad, new object[] { this });
		}

		public void Invalidate() => Refresh(null);

		public void InvalidateControl(string ControlID) => Refresh(ControlID);

		void Refresh(string id) {
			List<Built> list;
			lock (_built) {
				_built.RemoveAll(b => b.Owner.IsDisposed);
				list = _built.Where(b => id == null || b.Control.Id == id).ToList();
			}
			foreach (var built in list) {
				if (built.Owner.InvokeRequired)
					built.Owner.BeginInvoke((Action)(() => Read(built)));
				else
					Read(built);
			}
		}

		/// <summary>
		/// Runs a built-in command the add-in repurposes (&lt;command idMso=... onAction=...&gt;).
		/// Returns true when the built-in action is to run (not repurposed, or cancelDefault left false).
		/// </summary>
		public bool RunCommand(string idMso, object context) {
			var command = Descendants("command").FirstOrDefault(c => (string)c.Attribute("idMso") == idMso);
			string onAction = (string)command?.Attribute("onAction");
			if (onAction == null)
				return true;
			var args = new object[] { new RibbonControl(idMso, context, null), false };
			_host.Call(onAction, args);
			return !(bool)args[1];
		}

		/// <summary>Builds the groups of the ribbon's tabs for one window; contextual tabs are left out (no inline responses here).</summary>
		public IEnumerable<GroupBox> BuildGroups(Control owner, object context) {
			var tabs = _ui.Elements().FirstOrDefault(e => e.Name.LocalName == "ribbon")?.Elements().FirstOrDefault(e => e.Name.LocalName == "tabs");
			if (tabs == null)
				yield break;
			foreach (var group in tabs.Elements().SelectMany(t => t.Elements()).Where(e => e.Name.LocalName == "group")) {
				var strip = NewStrip();
				var box = new GroupBox { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(2), Name = (string)group.Attribute("id") };
				box.Controls.Add(strip);
				Track(group, new ToolStripLabel(), owner, context, box);
				foreach (var element in group.Elements())
					strip.Items.Add(BuildItem(element, owner, context));
				yield return box;
			}
		}

		public static ToolStrip NewStrip() => new ToolStrip {
			Dock = DockStyle.None, Location = new Point(4, 18), GripStyle = ToolStripGripStyle.Hidden, AutoSize = true,
			RenderMode = ToolStripRenderMode.System, CanOverflow = false, ImageScalingSize = new Size(32, 32),
		};

		ToolStripItem BuildItem(XElement element, Control owner, object context) {
			ToolStripItem item;
			switch (element.Name.LocalName) {
				case "separator":
				case "menuSeparator":
					return new ToolStripSeparator();
				case "splitButton":
					var split = new ToolStripSplitButton();
					var button = element.Elements().FirstOrDefault(e => e.Name.LocalName != "menu");
					var menu = element.Elements().FirstOrDefault(e => e.Name.LocalName == "menu");
					if (button != null) {
						Track(button, split, owner, context);
						split.ButtonClick += (s, e) => Action(button, owner, context);
					}
					if (menu != null) {
						foreach (var child in menu.Elements())
							split.DropDownItems.Add(BuildItem(child, owner, context));
					}
					item = split;
					break;
				case "menu":
					var dropDown = new ToolStripDropDownButton();
					foreach (var child in element.Elements())
						dropDown.DropDownItems.Add(BuildItem(child, owner, context));
					item = dropDown;
					break;
				default:
					item = new ToolStripButton();
					item.Click += (s, e) => Action(element, owner, context);
					break;
			}
			Track(element, item, owner, context);
			return item;
		}

		void Action(XElement element, Control owner, object context) {
			string onAction = (string)element.Attribute("onAction");
			if (onAction != null)
				_host.Call(onAction, new object[] { new RibbonControl((string)element.Attribute("id"), context, (string)element.Attribute("tag")) });
		}

		void Track(XElement element, ToolStripItem item, Control owner, object context, GroupBox box = null) {
			var built = new Built {
				Element = element, Item = item, Owner = owner, Box = box,
				Control = new RibbonControl((string)element.Attribute("id"), context, (string)element.Attribute("tag")),
			};
			item.Name = built.Control.Id;
			lock (_built) _built.Add(built);
			Read(built);
		}

		/// <summary>
		/// Reads the control's static attributes and get* callbacks. A splitButton and its inner
		/// button share one item: the button gives label, tip and image, the splitButton the state.
		/// </summary>
		void Read(Built b) {
			var item = b.Item;
			if (b.Element.Parent?.Name.LocalName != "splitButton") {
				item.Enabled = Flag(b, "getEnabled", "enabled");
				item.Visible = Flag(b, "getVisible", "visible");
			}
			if (b.Element.Name.LocalName == "splitButton")
				return;
			item.Text = (string)(Get(b, "getLabel") ?? (string)b.Element.Attribute("label") ?? string.Empty);
			item.ToolTipText = (string)(Get(b, "getSupertip") ?? Get(b, "getScreentip") ?? (string)b.Element.Attribute("supertip") ?? (string)b.Element.Attribute("screentip"));
			if (b.Box != null)
				b.Box.Text = item.Text;
			if (item is ToolStripLabel || item is ToolStripSeparator)
				return;
			bool large = Convert.ToInt32(Get(b, "getSize") ?? ((string)(b.Element.Parent?.Name.LocalName == "splitButton" ? b.Element.Parent : b.Element).Attribute("size") == "large" ? 1 : 0)) == 1;
			int size = large ? 32 : 16;
			var image = Get(b, "getImage") as Image;
			item.Image?.Dispose();
			item.Image = new Bitmap(size, size);
			if (image != null)
				using (var g = Graphics.FromImage(item.Image))
					g.DrawImage(image, 0, 0, size, size);
			item.ImageScaling = ToolStripItemImageScaling.None;
			item.TextImageRelation = large ? TextImageRelation.ImageAboveText : TextImageRelation.ImageBeforeText;
			item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
		}

		object Get(Built b, string attribute) {
			string callback = (string)b.Element.Attribute(attribute);
			return callback == null ? null : _host.Call(callback, new object[] { b.Control });
		}

		bool Flag(Built b, string callbackAttribute, string attribute) {
			object value = Get(b, callbackAttribute);
			if (value is bool flag)
				return flag;
			return (string)b.Element.Attribute(attribute) != "false";
		}

		IEnumerable<XElement> Descendants(string localName) => _ui.Descendants().Where(e => e.Name.LocalName == localName);

		/// <summary>The tool strip item built for a control id in a window (for tests and the host).</summary>
		public ToolStripItem Find(Control owner, string id) {
			lock (_built) return _built.FirstOrDefault(b => b.Owner == owner && b.Control.Id == id)?.Item;
		}
	}
}
