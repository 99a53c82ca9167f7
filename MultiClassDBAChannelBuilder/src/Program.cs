using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MultiClassDBA.ChannelBuilder {

	/// <summary>
	/// Shows the channel graph of the nodes given on the command line, one argument a node:
	/// name:inTable,inTable:outTable,outTable. A node reads what earlier nodes wrote.
	/// </summary>
	static class Program {

		[STAThread]
		static void Main(string[] args) {
			List<ChannelGraphNode> nodes = new List<ChannelGraphNode>();
			for (int i = 0; i < args.Length; i++) {
				string[] parts = args[i].Split(':');
				ChannelGraphNode node = new ChannelGraphNode(parts[0]);
				if (parts.Length > 1 && parts[1] != "") node.inTables.AddRange(parts[1].Split(','));
				if (parts.Length > 2 && parts[2] != "") node.outTables.AddRange(parts[2].Split(','));
				node.inTableRev = 2 * i;
				node.outTableRev = 2 * i + 1;
				nodes.Add(node);
			}
			Form form = new Form();
			form.Text = "Channel";
			form.Width = 1300;
			form.Height = 500;
			ChannelViewPanel panel = new ChannelViewPanel(nodes);
			panel.Dock = DockStyle.Fill;
			form.Controls.Add(panel);
			Application.Run(form);
		}
	}
}
