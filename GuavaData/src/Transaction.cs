using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// The commands that pass down a channel together.
    /// </summary>
    public class Transaction
    {
        private List<Command> contents;
        public string sqlTextResult;

        public Transaction()
        {
            contents = new List<Command>();
        }

        public Transaction(Operator op)
            : this()
        {
            Add(new Command(op));
        }

        public List<Command> Contents
        {
            get { return contents; }
        }

        public void Add(Command c)
        {
            c.container = this;
            contents.Add(c);
        }

        /// <summary>
        /// Puts the replacements that commands were given in their places, for the next cell.
        /// </summary>
        public void Complete()
        {
            List<Command> result = new List<Command>();
            foreach (Command c in contents)
            {
                if (c.Replacement == null)
                {
                    result.Add(c);
                    continue;
                }
                foreach (Command r in c.Replacement)
                {
                    r.container = this;
                    result.Add(r);
                }
            }
            contents = result;
        }
    }
}
