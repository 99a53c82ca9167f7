/*
 * Represents a filtering step in an operator tree. It wraps one child operator, passes the child's
 * columns and domains through unchanged, and holds parallel lists of column aliases and
 * conditions. Conditions arrive through the constructors, AddCondition or FromXElement, and
 * ConditionString joins them with OR. The Visit overloads hand the node to a Provider, Transform
 * or Channel, which decide what it becomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuavaData.Domain;

namespace GuavaData {
  /// <summary>
  /// Filter is the most basic of Operators. It takes 1 other operator
  /// as its only child, and essentially filters out the tuples that don't
  /// match some set of conditions. Those conditions are held in
  /// ColumnAliases and ColumnConditions.
  /// </summary>
  public class Filter : Operator {
    Operator child;
    public Operator Child {
      get { return child; }
      set { child = value; }
    }

    /// <summary>
    /// Parallel to columnConditions: entry i of each list forms one condition, and AddCondition
    /// keeps the two in step.
    /// </summary>
    List<string> columnAliases;
    public List<string> ColumnAliases {
      get { return columnAliases; }
      set { columnAliases = value; }
    }
    List<Condition> columnConditions;
    public List<Condition> ColumnConditions {
      get { return columnConditions; }
      set { columnConditions = value; }
    }
    
    public Filter(Operator child) {
      this.child = child;
      // The child's parent link points back here, and the exposed schema is copied from the child
      // because filtering removes rows, not columns.
      this.child.parent = this;

      columnAliases = new List<string>();
      columnConditions = new List<Condition>();
      this.exposedColumns = new List<string>(this.child.exposedColumns);
      this.exposedDomains = new List<Domain.Domain>(this.child.exposedDomains);
    }
    public Filter(Operator child, 
                  IEnumerable<string> columnAliases,
                  IEnumerable<Condition> conditions) {
      this.child = child;
      this.child.parent = this;

      this.columnAliases = new List<string>(columnAliases);
      columnConditions = new List<Condition>(conditions);
      this.exposedColumns = new List<string>(this.child.exposedColumns);
      this.exposedDomains = new List<Domain.Domain>(this.child.exposedDomains);
    }
    public override SqlText Visit(Provider qv) {
      return qv.Transform(this);
    }

    public override void Visit(Transform t, Command c) {
      t.Expand(this, c); 
    }

    public override Operator Clone() {
      // The clone gets fresh lists holding the same aliases and conditions, but it shares the
      // child, whose parent link is reassigned to the clone.
      return new Filter(child, columnAliases, columnConditions);
    }
    public override void NotifyChange(Operator old, Operator newOp) {
      // Matches by reference; if old is not the current child, nothing changes.
      if(child == old) {
        child = newOp;
        newOp.parent = this;
      }
    }
    
    public void AddCondition(string column, Condition condition) {
      columnAliases.Add(column);
      columnConditions.Add(condition);
    }
    public string ConditionString {
      get {
        // Each pair renders as alias plus condition text, except ARB conditions, which render
        // alone; pairs are joined with OR. For aliases a and b with conditions rendering as =1 and
        // >2, the result is a=1 OR b>2, and no aliases give an empty string.
        if (columnAliases.Count <= 0) return ""; 
        else {
          string ret = "";
          if (columnConditions[0].CondType == ConditionType.ARB)
            ret = columnConditions[0].ToString();
          else
            ret = columnAliases[0] + columnConditions[0].ToString();
          for (int i = 1; i < columnAliases.Count; i++) {
            if (columnConditions[i].CondType == ConditionType.ARB)
              ret = ret + " OR " + columnConditions[i].ToString();
            else
              ret = ret + " OR " + columnAliases[i] + columnConditions[i];
          }
          return ret;
        }
      }
    }

    public override void Visit(Channel c, string table) {
      c.MapAliases(this, table);
    }

    public static Filter FromXElement(System.Xml.Linq.XElement x) {
      List<string> columnAliases = new List<string>();
      List<Condition> conds = new List<Condition>();

      List<object> cond = null;

      Operator child = null;

      // An operator element sets the child, with a later one replacing an earlier one. A condition
      // element needs column and op attributes, where op is parsed as a ConditionType name and its
      // child element values become the string arguments in order. Other elements are ignored.
      foreach (System.Xml.Linq.XElement e in x.Elements()) {
        if (e.Name.LocalName.Equals("operator")) 
            child = Operator.FromXElement(e);
        else if (e.Name.LocalName.Equals("condition")) {
          columnAliases.Add(e.Attribute("column").Value);
          cond = new List<object>();
          foreach (System.Xml.Linq.XElement arg in e.Elements()) { 
            cond.Add(arg.Value);
          }
          conds.Add(Condition.NewCondition(
            (ConditionType)Enum.Parse(typeof(ConditionType), 
                                      e.Attribute("op").Value), cond));
        }
      }
      // XML with no operator element is rejected.
      if (child != null) return new Filter(child, columnAliases, conds);
      else throw new Exception("While loading Filter from XML: child was null");
    }
  }
}
