using System;
using GuavaData.Domain;


namespace GuavaData {
    /// <summary>
    /// A column consists of a name and a reference to a Domain.  It's useful to throw the column name and domain together rather than struggle with two different arrays all the time.
    /// </summary>
    public class Column {
        private string columnName;
        public Domain.Domain dom;

        /// <summary>
        /// Create a column with the given name and at the given domain.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public Column(string name, Domain.Domain type) {
            columnName = name;
            dom = type;
        }
        /// <summary>
        /// In the buildscheme guava command, this will be used to print CREATE statements.  Returns a simple string containing the column name and the string representation of the Domain.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // dom must be non-null. Its DBType supplies the SQL type text that follows the name.
            return columnName + " " + dom.DBType;
        }
        /// <summary>
        /// Get or set the name of the column.  Since this class is used as a key in a lot of places, it's often not a good idea to change the name.  Instead, create a new column.
        /// </summary>
        public string Name {
            get {
                return columnName;
            }set {
                columnName = value;
            }
        }
        /// <summary>
        /// Create a distinct copy of a Column.
        /// </summary>
        /// <returns></returns>
        public Column Clone() {
            // The copy shares the same domain object. Only the column itself is new.
            return new Column(columnName, dom);
        }
        /// <summary>
        /// Compare two columns, based on their names and domains.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) {
            // The name comparison is case-sensitive. Both columns need a non-null name and domain.
            if (!(obj is Column))
                return false;
            Column c = obj as Column;
            return columnName.Equals(c.columnName) && dom.Equals(c.dom);
        }
        /// <summary>
        /// HashCode based on the name and the domain.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() {
            // Consistent with Equals. Renaming a column that sits in a hashed collection changes
            // this value, so lookups no longer find it.
            return columnName.GetHashCode() + dom.GetHashCode();
        }
    }
}
