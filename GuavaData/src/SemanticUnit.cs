using System;

namespace GuavaData
{
    /// <summary>
    /// A change to the meaning of a table that a semantic transform makes, as
    /// Channel.SpikeForSemanticChanges reports it.
    /// </summary>
    public class SemanticUnit
    {
    }

    /// <summary>
    /// The transform adds a column with the given domain.
    /// </summary>
    class AddColumnUnit : SemanticUnit
    {
        public string Column;
        public Domain.Domain Domain;

        public AddColumnUnit(string column, Domain.Domain domain)
        {
            Column = column;
            Domain = domain;
        }
    }

    /// <summary>
    /// The transform keeps a column whose component is no longer used.
    /// </summary>
    class DeprecatedColumnUnit : SemanticUnit
    {
        public Guava Component;

        public DeprecatedColumnUnit(Guava component)
        {
            Component = component;
        }
    }

    public class PersistSignalEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A value that names a column, written into SQL as its alias.
    /// </summary>
    public class ColumnReference
    {
        public string columnAlias;

        public ColumnReference(string columnAlias)
        {
            this.columnAlias = columnAlias;
        }
    }
}

namespace GuavaData.AntiSemiTransform
{
}
