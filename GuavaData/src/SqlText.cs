using System;
using System.Collections.Generic;
using System.Text;

namespace GuavaData
{
    /// <summary>
    /// SQL text under construction: a whole statement in Command, or the parts of a SELECT (its
    /// projection, FROM and WHERE).
    /// </summary>
    public class SqlText
    {
        private List<string> aliases = new List<string>();
        private Dictionary<string, string> expressions = new Dictionary<string, string>();
        private bool isDistinct;
        private bool squareAliases;

        public StringBuilder Command { get; set; }
        public StringBuilder From { get; set; }
        public StringBuilder Where { get; set; }

        public SqlText()
        {
            Command = new StringBuilder();
            From = new StringBuilder();
            Where = new StringBuilder();
        }

        public bool hasNoCommand { get { return Command.Length == 0; } }
        public bool hasNoFrom { get { return From.Length == 0; } }
        public bool hasNoWhere { get { return Where.Length == 0; } }

        public IEnumerable<string> projectAliases
        {
            get { return aliases; }
        }

        public string this[string alias]
        {
            get { return expressions[alias]; }
        }

        /// <summary>
        /// An empty expression names a column of the FROM under the alias itself.
        /// </summary>
        public void Add(string alias, string expression)
        {
            if (!expressions.ContainsKey(alias)) aliases.Add(alias);
            expressions[alias] = expression;
        }

        public void Remove(string alias)
        {
            aliases.Remove(alias);
            expressions.Remove(alias);
        }

        public void ClearProjection()
        {
            aliases.Clear();
            expressions.Clear();
        }

        public bool IsDistinct { set { isDistinct = value; } }
        /// <summary>
        /// Projection aliases are written in square brackets, as Access reads them.
        /// </summary>
        public bool useSquareParaAlias { set { squareAliases = value; } }

        private string Expression(string alias)
        {
            string e = expressions[alias];
            return (e == "" || e == alias) ? alias : e + " AS " + (squareAliases ? "[" + alias + "]" : alias);
        }

        /// <summary>
        /// UPDATE of the table (or of the FROM, where a join was built) that sets each column to
        /// the projected value of the same name, or else of the same place.
        /// </summary>
        public string ToUpdateString(string table, List<string> columns)
        {
            List<string> sets = new List<string>();
            for (int i = 0; i < columns.Count; i++)
            {
                string e = expressions.ContainsKey(columns[i]) ? expressions[columns[i]] : expressions[aliases[i]];
                sets.Add(columns[i] + " = " + (e == "" ? columns[i] : e));
            }
            return "UPDATE " + (hasNoFrom ? table : From.ToString()) + " SET " + String.Join(", ", sets.ToArray())
                + (hasNoWhere ? "" : " WHERE " + Where.ToString());
        }

        public override string ToString()
        {
            if (!hasNoCommand) return Command.ToString();
            List<string> select = new List<string>();
            foreach (string alias in aliases) select.Add(Expression(alias));
            return "SELECT " + (isDistinct ? "DISTINCT " : "") + (select.Count == 0 ? "*" : String.Join(", ", select.ToArray()))
                + (hasNoFrom ? "" : " FROM " + From.ToString())
                + (hasNoWhere ? "" : " WHERE " + Where.ToString());
        }
    }
}
