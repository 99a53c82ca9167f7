/*
 * Node of the channel graph: input and output table names with revisions, a layout depth, and the
 * grid cell where each output table was drawn.
 */
using System.Collections.Generic;

namespace MultiClassDBA.ChannelBuilder {

	public class ChannelGraphNode {
		public string name;
		public List<string> inTables;
		public int inTableRev;
		public List<string> outTables;
		public int outTableRev;
		public int depth;
		public Dictionary<string, int[]> outTablePosition;
		
		public ChannelGraphNode(string name) {
			this.name = name;
			this.outTablePosition = new Dictionary<string, int[]>();
			this.inTables = new List<string>();
			this.outTables = new List<string>();
		}
		
		/// <summary>
		/// Uses the identity hash of the inTables list, not its contents.
		/// </summary>
		public override int GetHashCode() {
			return name.GetHashCode() + inTableRev.GetHashCode() + inTables.GetHashCode();
		}
	}
}
