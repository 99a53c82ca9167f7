/*
 * One frame of a navigation path, made of an identifier, a form name and a list of control names.
 * ToString writes it as id:form:controls, with the controls joined by slashes, and FromString
 * splits that text back into a frame.
 */
using System;
using System.Collections.Generic;

namespace GuavaData {
    public class GSeedFrame {
        public Guid g;
        public string form;
        public List<string> controls;
        public GSeedFrame() {
            controls = new List<string>();
        }
        public GSeedFrame(Guid g, string form)
            : this() {
            this.g = g;
            this.form = form;
        }

        public List<string> ToList()
        {
            List<string> values = new List<string>();
            values.Add(form);
            foreach (string s in controls)
                values.Add(s);
            return values;
        }

        public override string ToString()
        {
            return g.ToString() + ":" + form + ":" + string.Join("/", controls.ToArray());
        }
        /// <summary>
        /// Convert a string to a GSeed frame.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static GSeedFrame FromString(string s) {
            // Parsing relies on ':' and '/' never appearing inside the form or control names. A
            // text with fewer than three parts fails on the index below.
            List<string> sParts = new List<string>(s.Split(':'));
            GSeedFrame gs = new GSeedFrame(new Guid(sParts[0]), sParts[1]);
            // An empty control list is written as an empty third part, which reads back as a list
            // holding one empty string.
            gs.controls = new List<string>(sParts[2].Split('/'));
            return gs;
        }
    }
}
