using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// One entry of a Transaction, holding an operator tree. A transform that rewrites the
    /// command names its replacements through NotifyChange; the transaction puts them in the
    /// command's place when it completes.
    /// </summary>
    public class Command
    {
        private static int aliasCount = 0;

        private Operator rootOp;
        private Transaction owner;
        private List<Command> replacement;

        public Command()
        {
        }

        public Command(Operator root)
        {
            this.root = root;
        }

        /// <summary>
        /// The root's parent is a holder that lets a transform replace the root itself through
        /// parent.NotifyChange, as it replaces any other operator of the tree.
        /// </summary>
        public Operator root
        {
            get { return rootOp; }
            set
            {
                rootOp = value;
                if (value != null) value.parent = new RootHolder(this);
            }
        }

        public Transaction container
        {
            get { return owner; }
            internal set { owner = value; }
        }

        internal List<Command> Replacement
        {
            get { return replacement; }
        }

        /// <summary>
        /// Replaces this command by the given commands; several calls add up.
        /// </summary>
        public void NotifyChange(Command[] replacement)
        {
            if (this.replacement == null) this.replacement = new List<Command>();
            this.replacement.AddRange(replacement);
        }

        public Command CloneState(Operator op)
        {
            Command c = new Command(op);
            c.owner = owner;
            return c;
        }

        /// <summary>
        /// A fresh alias of the form name_number; underscores of the name are left out, so the
        /// number always follows the first underscore.
        /// </summary>
        public string nextTableAlias(string table)
        {
            aliasCount++;
            return table.Replace("_", "") + "_" + aliasCount.ToString();
        }

        class RootHolder : Operator
        {
            Command command;

            public RootHolder(Command command)
            {
                this.command = command;
            }

            public override void NotifyChange(Operator old, Operator newOp)
            {
                if (command.rootOp == old) command.root = newOp;
            }

            public override Operator Clone()
            {
                return new RootHolder(command);
            }
        }
    }
}
