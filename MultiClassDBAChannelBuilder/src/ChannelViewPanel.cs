/*
 * Lays out and paints nodes that are linked by the tables they read and write. Each paint raises
 * node depths until every consumer sits below its deepest matching producer. It then places depths
 * 0 to 4 in a grid where depth i takes column i*3 for inputs, i*3+1 for the node and i*3+2 for
 * outputs. The connections gathered between cells are drawn as lines beneath the labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace MultiClassDBA.ChannelBuilder {

	class ChannelViewPanel : Panel {
		
		List<ChannelGraphNode> nodes;
		/// <summary>
		/// Grid of labels indexed [column, row]; columnCount holds the next free row of each
		/// column.
		/// </summary>
		string[,] dispGrid;
		int[] columnCount;
		/// <summary>
		/// Keys and values are cells as {column, row}; int[] keys compare by reference, so a cell
		/// matches only through the same array, such as a producer's stored output position.
		/// </summary>
		Dictionary<int[],int[]> connections;
		Dictionary<ChannelGraphNode,int[]> nodePositions;
		
		public ChannelViewPanel (List<ChannelGraphNode> nodes) {
			this.nodePositions = new Dictionary<ChannelGraphNode,int[]>();
			this.connections = new Dictionary<int[],int[]>();
			this.dispGrid = new string[150,100];
			this.columnCount = new int[150];
			this.nodes = new List<ChannelGraphNode>();
			foreach (ChannelGraphNode node in nodes)
				this.nodes.Add(node);
			Paint += new PaintEventHandler(channel_paint);
		}

		private void channel_paint(object sender, PaintEventArgs e) {
			
			Graphics g = e.Graphics;
			
			dispGrid = new string[150,100];
			columnCount = new int[150];
			
			// Repeats until a full pass changes no depth. Example: A writes t, B reads t, both
			// start at depth 0, so B becomes 1. Depths persist on the nodes between paints.
			int change = 1;
			while (change != 0) {
				change = 0;
				foreach (ChannelGraphNode node in nodes) {
					foreach (string inTable in node.inTables) {
						foreach (ChannelGraphNode node2 in nodes) {
							// A producer counts only if its output revision is not newer than what
							// this node reads; the node sits below its deepest producer.
							if (node2.outTables.Contains(inTable) && node2.outTableRev <= node.inTableRev && node.depth <= node2.depth) {
								int oldDepth = node.depth;
								node.depth = node2.depth + 1;
								if (oldDepth != node.depth)
									change++;
							}
						}
					}
				}
			}
			
			foreach (ChannelGraphNode node in nodes)
				Console.WriteLine(node.name + ": " + node.depth);

			nodePositions = new Dictionary<ChannelGraphNode,int[]>();
			connections = new Dictionary<int[],int[]>();
			
			for (int i = 0; i < 5; i++) {
				foreach (ChannelGraphNode node in nodes) {
					if (node.depth == i) {
						int nodeStartRow = columnCount[i*3];
						foreach (string inTable in node.inTables) {
							bool iNotOuted = true;
							foreach (ChannelGraphNode node2 in nodes) {
								if (node2.outTables.Contains(inTable) && node2.outTableRev <= node.inTableRev) {
									iNotOuted = false;
									int[] inTablePosition = node2.outTablePosition[inTable];
									if (!connections.ContainsKey(inTablePosition))
										connections.Add(inTablePosition, null);
									
								}
							}
							// A table with no matching producer gets its own input cell, which is
							// linked to this node below.
							if (iNotOuted) {
								dispGrid[i*3,columnCount[i*3]] = inTable;
								connections.Add(new int[]{i*3, columnCount[i*3]}, null);
								columnCount[i*3]++;
							}
						}
						int nodeExitInRow = columnCount[i*3];
						// Centres the node between its first and next-free input rows: inputs on
						// rows 2 and 3 give (2+4)/2 = 3.
						dispGrid[i*3+1, (nodeStartRow + nodeExitInRow)/2] = "    " + node.name;
						columnCount[i*3+1]++;
						nodePositions.Add(node, new int[]{i*3+1, (nodeStartRow + nodeExitInRow)/2});
						
						// Walks a copy so that entries can be reassigned; each connection still
						// lacking a target ends at this node.
						Dictionary<int[],int[]> connClone = new Dictionary<int[] , int[]>();
						foreach (KeyValuePair<int[], int[]> kvp in connections)
							connClone.Add(kvp.Key, kvp.Value);
						foreach (int[] fromPos in connClone.Keys) {
							if (connections[fromPos] == null)
								connections[fromPos] = new int[]{i*3+1, (nodeStartRow + nodeExitInRow)/2};
						}
						
						// Outputs start no higher than the node's first input row.
						columnCount[i*3+2] = Math.Max(columnCount[i*3+2], nodeStartRow);
						foreach (String outTable in node.outTables) {
							bool oNotIned = true;
							
							if (oNotIned) {
								dispGrid[i*3+2, columnCount[i*3+2]] = outTable;
								if (!node.outTablePosition.ContainsKey(outTable))
									node.outTablePosition.Add(outTable, new int[]{i*3+2, columnCount[i*3+2]});
								else node.outTablePosition[outTable] = new int[]{i*3+2, columnCount[i*3+2]};
								connections.Add(new int[]{i*3+1, (nodeStartRow + nodeExitInRow)/2}, new int[]{i*3+2, columnCount[i*3+2]});
								columnCount[i*3+2]++;
							}
						}
						
						
						// Leaves a spare row in the input column before the next node.
						columnCount[i*3]+= 1;
					}
				}
			}
			
			foreach (KeyValuePair<int[], int[]> connection in connections) {
				int fromYOffset = 0;
				int toYOffset = 0;
				// Node cells sit 10 pixels lower, so line ends in a node column shift to match;
				// lines run from a label's right edge (x+120) to the next label's left edge
				// (x+10).
				if (connection.Key[0] % 3 == 1)
					fromYOffset = 10;
				if ((connection.Value[0] % 3) == 1)
					toYOffset = 10;
				g.DrawLine(Pens.Gray, 
				           new Point(120+connection.Key[0] * 140, 17+connection.Key[1]*25+fromYOffset),
				           new Point(10+connection.Value[0] * 140, 17+connection.Value[1]*25+toYOffset));
			}
			
			Font f = new Font("Verdana", 10);
			Brush back = new SolidBrush(Color.FromArgb(157, 255, 255, 255));
			// Only the first 15 columns and 15 rows are painted, and labels are cut to 14
			// characters.
			for (int i = 0; i < 15; i ++) {
				for (int j = 0; j < 15; j++) {
					Brush b = Brushes.Black;
					int yOffset = 0;
					if (i % 3 == 1) {
						yOffset = 10;
						b = Brushes.DarkBlue;
					}
					String toDisp = dispGrid[i,j];
					if (toDisp != null && toDisp.Length > 14)
						toDisp = toDisp.Substring(0, 14);
					if (toDisp != null)
						g.FillRectangle(back, new Rectangle(10+i*140, 10+j*25+yOffset, 110, 18));
					g.DrawString(toDisp, f, b, 10+i*140, 10+j*25+yOffset);
					
				}
			}
			f.Dispose();
			back.Dispose();
		}
	}
}
