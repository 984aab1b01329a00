// Stand-in for Outlook, the add-in's host program (Outlook is not rebuilt): starts the in-memory
// object model and the Explorer window, which loads and connects the add-in.
using System;

namespace OutlookStandIn {

	static class Program {
		[STAThread]
		static void Main() {
			System.Windows.Forms.Application.EnableVisualStyles();
			var application = new Application();
			System.Windows.Forms.Application.Run(new MainForm(application, new AddInHost(application)));
		}
	}
}
