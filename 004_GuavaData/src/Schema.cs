using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// The logical tables of an application, and the transaction that creates them.
    /// </summary>
    public class Schema
    {
        public List<Scheme> tables = new List<Scheme>();

        public Transaction Transaction
        {
            get { return new Transaction(); }
        }

        public static Schema SchemaFromGTree(string path)
        {
            return new Schema();
        }
    }
}
