using System;
using System.Collections.Generic;

namespace GuavaData {
    /// <summary>
    /// Navigation path kept as a stack of frames. level counts the frames already reached during
    /// replay. Push counts the new frame as reached, while frames added by FromString start
    /// unreached.
    /// </summary>
    public class GSeed : List<GSeedFrame> {
        public string root;
        private int level;
        public string source;
        public string catalog;
        public GSeed(string root, string source, string catalog) {
            level = 0;
            this.root = root;
            this.source = source;
            this.catalog = catalog;
        }
        public string formPath {
            get
            {
                string sTemp = "";
                // Lists form names from bottom to top, so Main then Detail give "/Main/Detail".
                // The result is empty when there are no frames.
                ForEach(gs => sTemp += "/" + gs.form);                
                return sTemp;
            }
        }

        /// <summary>
        /// Push a frame onto the GSeed.
        /// </summary>
        /// <param name="gsf"></param>
        public void Push(GSeedFrame gsf) {
            this.Add(gsf);
            level++;
        }
        /// <summary>
        /// Returns the top frame without changing the level.
        /// </summary>
        /// <returns></returns>
        public GSeedFrame Peek() {
            if (Count > 0)
                return this[Count - 1];
            return null;
        }
        /// <summary>
        /// Gets the next frame AND increments the level pointer.
        /// </summary>
        /// <returns></returns>
        public GSeedFrame PeekAdvance() {
            // Walks frames from the bottom up, whereas Peek returns the top frame.
            if (NeedToAdvance) {
                return this[level++];
            }
            return null;
        }
        /// <summary>
        /// Removes the top item from the GSeed.
        /// </summary>
        public void Pop() {
            // level is left unchanged, so it can exceed Count. NeedToAdvance is then false.
            if (Count > 0)
                RemoveAt(Count - 1);
        }
        /// <summary>
        /// Returns true if we need to advance.
        /// </summary>
        public bool NeedToAdvance {
            get {
                return level < this.Count;
            }
        }
        /// <summary>
        /// Returns the next ID (if we need to advance), or Guid.Empty if we don't need to advance.
        /// </summary>
        public Guid NextId
        {
            get
            {
                if (level < Count)
                    return this[level].g;
                return Guid.Empty;
            }
        }
        /// <summary>
        /// Returns the next form.  If we don't need to proceed, returns null.
        /// </summary>
        public string NextForm
        {
            get
            {
                if (level < Count)
                    return this[level].form;
                return null;
            }
        }
        /// <summary>
        /// Convert this object to a list of the same fields.  Used actively for the experiment data logging.
        /// </summary>
        /// <returns></returns>
        public List<string> ToList()
        {
            List<string> v = new List<string>();
            foreach (GSeedFrame gs in this.ToArray())
            {
                v.AddRange(gs.ToList());
            }
            return v;
        }
        /// <summary>
        /// Convert this GSeed to a string output.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // The format is root~source~catalog~frame~frame. With no frames the text ends in "~",
            // and FromString skips that empty part. level is not written, so a parsed seed replays
            // from the first frame. No field may contain '~'.
            return root + "~" + source + "~" + catalog + "~" + String.Join("~", this.ConvertAll<string>(gsTemp => gsTemp.ToString()).ToArray());
        }
        public static GSeed FromString(string s) {
            string[] frames = s.Split('~');
            GSeed gg = new GSeed(frames[0], frames[1], frames[2]);
            for (int i = 3; i < frames.Length; i++)
                if (frames[i] != "")
                    gg.Add(GSeedFrame.FromString(frames[i]));
            return gg;
        }
    }
}
