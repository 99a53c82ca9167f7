/*
 * Declares contracts shared across the program: the Guava component tree and the form and launcher
 * interfaces on the Windows Forms side, the Provider and Cell interfaces that turn operator trees
 * into SQL text and DataSets, the Function contract over domains, query-element support, and small
 * enums for launch, control, join, condition and DML kinds. Operators reach a Provider by double
 * dispatch: an operator's Visit(Provider) calls Transform(this), and overload resolution on the
 * operator's static type picks the matching method, as Error does.
 */
using System;
using String = System.String;
using Boolean = System.Boolean;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using GuavaData.Domain;
using GuavaData;

namespace GuavaData
{
    public interface GuavaLaunchBase
    {
        void SetObject(Guid id);
        void PrepareStackFrame();
        DialogResult LaunchForm(Guid gid, String form, Boolean bNew);
    }

    public enum LaunchType { NA, Single, Multi, Root, Both }
    public enum ControlType { None, Entity, Attribute, Container, Extern, Basic }

    public interface Guava
    {
        LaunchType LType { get; }
        ControlType CType { get; }
        String GText { get; }
        String GName { get; set; }
        Point GLocation { get; }
        Size GSize { get; }
        /// <summary>
        /// Children are themselves Guava values, so components can nest to any depth.
        /// </summary>
        List<Guava> GComponents { get; }
        void GBind(String table, Int32 i);
        String GDefault { get; }
        String GToolTip { get; }
        Domain.Domain GDomain { get; }
        Guava this[String s] { get; }
    }

    public interface GuavaForm : Guava
    {
        Guid ID { get; set; }
        ToolTip GToolTipProvider { get; }
        void AddGComponent(Guava g);
        void Save();
        void Cancel();
        GSeed GS { get; set; }
        Boolean HasData { get; }
        /// <summary>
        /// Raised through the SignalToPersist delegate declared below, which passes a
        /// PersistSignalEventArgs.
        /// </summary>
        event SignalToPersist PersistSignal;
    }

    public delegate void SignalToPersist(Object sender, PersistSignalEventArgs e);

    public interface SqlFunctionDefintion
    {
        String SqlString(Int32 position, params String[] columnInputs);
    }

    public enum DMLType { INSERT, UPDATE, DELETE }

    /// <summary>
    /// Because it also extends Cell, a provider can sit in a chain of cells and process a
    /// transaction into a DataSet.
    /// </summary>
    public interface Provider : Cell
    {
        SqlText Transform(AddColumn ac);
        SqlText Transform(AddElement ae);
        SqlText Transform(AddTable at);
        SqlText Transform(AlterColumnRename acr);
        SqlText Transform(AlterElementRename aer);
        SqlText Transform(AlterTableRename atr);
        SqlText Transform(AntiSemiJoin asj);
        SqlText Transform(ApplyOp a);
        SqlText Transform(Check ch);
        SqlText Transform(CrossJoin cj);
        SqlText Transform(Delete d);
        SqlText Transform(DropColumn dc);
        SqlText Transform(DropElement de);
        SqlText Transform(DropForeignKey dfk);
        SqlText Transform(DropTable dt);
        SqlText Transform(Error er);
        SqlText Transform(Except e);
        SqlText Transform(Filter op);
        SqlText Transform(ForeignKey a);
        SqlText Transform(Insert a);
        SqlText Transform(Intersect i);
        SqlText Transform(Join op);
        /// <summary>
        /// Chosen when the argument's compile-time type is Operator itself rather than one of the
        /// specific operator classes listed here.
        /// </summary>
        SqlText Transform(Operator op);
        SqlText Transform(PivotOp po);
        SqlText Transform(Project p);
        SqlText Transform(RowConstant rc);
        SqlText Transform(TableRef tr);
        SqlText Transform(Union u);
        SqlText Transform(UnpivotOp uo);
        SqlText Transform(Update u);
    }

    public interface Cell
    {
        /// <summary>
        /// hasChild and getChild let a caller walk a chain of cells one link at a time.
        /// </summary>
        Boolean hasChild();
        Cell getChild();
        DataSet Process(Transaction t);
        List<SemanticUnit> SemanticUnits(String table);
    }

    public interface Function
    {
        List<Domain.Domain> inputs { get; }
        List<Domain.Domain> outputs { get; }
        /// <summary>
        /// Takes and returns untyped object arrays; the inputs and outputs lists describe their
        /// domains.
        /// </summary>
        Object[] apply(params Object[] o);
        Boolean IsInvertible { get; }
        Function Inverse { get; }
        XElement ToXElement();
    }

    public interface GuavaQueryElement : Guava
    {
        IEnumerable<String> projectColumns { get; }
        IEnumerable<String> distinguishedVariables { get; }
        IDictionary<String, IEnumerable<Condition>> filterConditions { get; }
        Operator AppendQuery(Operator opIn, Dictionary<String, String> currentProjectColumns);
        Boolean InQueryMode { get; set; }
    }

    public enum JoinType { INNER, LEFT, RIGHT, FULL }

    public enum ConditionType { EQ, NEQ, GT, GE, LT, LE, BETWEEN, CONTAINS, ISNULL, ISNOTNULL, ARB }
}

namespace GuavaData.Domain
{
    /// <summary>
    /// Listed in increasing size: the four integer members are 1, 2, 4 and 8 bytes wide, matching
    /// the Byte, Int16, Int32 and Int64 bounds that ClassSchema.ParseXml reads for TinyInteger,
    /// SmallInteger, Integer and BigInteger, followed by fixed point and the single and double
    /// floating-point types.
    /// </summary>
    public enum GNumericDomains {
        Integer1Byte,
        Integer2Byte,
        Integer4Byte,
        Integer8Byte,
        FixedPoint,
        FloatingPointSingle,
        FloatingPointDouble
    }
}
