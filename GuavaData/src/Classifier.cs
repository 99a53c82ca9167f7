/*
 * Turns user-written classifier rules into a class compiled at run time and applies such
 * classifiers to query results. Build rewrites the rule text into C#, wraps it in a subclass of
 * Classifier, compiles it in memory and creates an instance, or returns null on failure.
 * ApplyClassifiers builds one classifier per wrapper and evaluates each against every row of the
 * first input table. The result is a new table with one column per wrapper.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace GuavaData
{
    /// <summary>
    /// Represents a Classifier over some input columns.
    /// </summary>
    public class ClassifierWrapper
    {
        /// <summary>
        /// input list of columns.  Their order defines the semantics
        /// of the arguments to the classifier function.
        /// </summary>
        public List<Column> input;
        /// <summary>
        /// MetaColumn, represents the name and domain of the 
        /// new derived column.
        /// </summary>
        public Column output;

        /// <summary>
        /// The classifier generates a new function dynamically
        /// from this code
        /// </summary>
        public string classifierCode;

        /// <summary>
        /// Free text stored with the classifier; Build does not read it.
        /// </summary>
        public string comments;
        public ClassifierWrapper(IEnumerable<Column> input, Column output, string code,string notes)
        {
            this.output = output;
            this.input = new List<Column>(input);
            this.classifierCode = code;
            this.comments = notes;
        }
    }
    /// <summary>
    /// Utility connecting the formlets to scripting libraries
    /// </summary>
    public abstract class Classifier
    {

      /// <summary>
      /// Implemented by the generated class. It returns the first matching rule's value, DBNull
      /// when any input column is null, or null when no rule matches.
      /// </summary>
      public abstract object Evaluate(System.Data.DataRow dr);

    /// <summary>
    /// Takes a classifier wrapper object and generates code from it
    /// </summary>
        public static Classifier Build(ClassifierWrapper c)
        {
            // The word boundaries keep words that merely contain AND, OR or NOT intact, while the
            // standalone keywords become C# operators.
            string userInput = Regex.Replace(c.classifierCode, @"\bAND\b", "&&");
            userInput = Regex.Replace(userInput, @"\bOR\b", "||");
            userInput = Regex.Replace(userInput, @"\bNOT\b", "!");
            userInput = userInput.Replace("<>", "!=");
            string nullTest = "if (";
            foreach (Column col in c.input)
            {
                // A marker such as [[Age]] in the rule is replaced by a typed read of that column
                // from the row.
                string handle = "[[" + col.Name + "]]";
                string cast;
                // Value types are unboxed with a cast, while reference types use as, which yields
                // null rather than throwing on a mismatch.
                if (!col.dom.NaiveType.IsClass)
                    cast =
                "((" + col.dom.NaiveType.FullName + ") dr[\"" + col.Name + "\"])";
                else
                {
                    cast = "(dr[\"" + col.Name + "\"] as " + col.dom.NaiveType.FullName + ")";
                }
                userInput = userInput.Replace(handle, cast);
                nullTest += "Convert.IsDBNull(dr[\"" + col.Name + "\"]) ||";
            }
            // The last three characters, " ||", are trimmed. With one input column Age this gives
            // if (Convert.IsDBNull(dr["Age"])) return DBNull.Value; and with no inputs no test is
            // emitted.
            nullTest = c.input.Count == 0 ? "" : nullTest.Substring(0, nullTest.Length - 3) + ") return DBNull.Value;" + Environment.NewLine;
            // Markers that name columns outside the input list are still replaced, but they are
            // read as strings.
            userInput = userInput.Replace("[[", "dr[\"");
            userInput = userInput.Replace("]]", "\"] as string");
            string[] userInputLines = userInput.Split(Environment.NewLine.ToCharArray());
            string userBody = "";

            #region classifier code
            foreach (string line in userInputLines)
            {
                string s = line.Trim();
                //empty string
                if (s == null || s.Length == 0) { }
                //default case
                else
                {
                    // Each non-empty line is a rule of the form condition ==> value. A line that
                    // starts with ==> gets the condition true, so it matches every row that
                    // reaches it. For instance, "x > 5 ==> 1" becomes if (x > 5 ) return 1;
                    if (s.StartsWith("==>")) s = "true " + s;
                    s = s.Replace("==>", ") return ");
                    userBody = userBody + "if (" + s + ";" + Environment.NewLine;
                }
            }
            // Rules are tried in order and the first true one wins; null is returned when none
            // applies.
            userBody += "return null;";
            #endregion
            Classifier c1 = null;
            string fileContents =
               @"using System;" +
                @"class newClass : GuavaData.Classifier" +
                 @"{" +
                "public newClass(){}" +

                @"public override object Evaluate(System.Data.DataRow dr)" +

                @"{" +
                            nullTest +
                            userBody +
                "}" +
                @"}";
            // The generated source is shown in a message box before compiling.
            MessageBox.Show(fileContents);
            CSharpCodeProvider provider = new CSharpCodeProvider();
            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateInMemory = true;
            parameters.GenerateExecutable = false;

            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");

            parameters.ReferencedAssemblies.Add("System.Data.dll");
            // The generated class derives from Classifier, so the compilation references this
            // library by its file name.
            parameters.ReferencedAssemblies.Add("GuavaData.dll");

            CompilerResults compile =
                provider.CompileAssemblyFromSource(parameters, fileContents);
            foreach (CompilerError e in compile.Errors)
                MessageBox.Show(e.ErrorText);

            // Any compile error makes Build return null; each error is shown in its own message
            // box beforehand.
            if (!compile.Errors.HasErrors && compile.CompiledAssembly != null)
            {
                Type newClassType =
                    compile.CompiledAssembly.GetType("newClass");
                try
                {
                    if (newClassType != null)
                        c1 =
                        (Classifier)Activator.CreateInstance(newClassType);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                return c1;
            }
            return null;

        }
       /// <summary>
       /// Only the classifier outputs go into the result; the input columns are not copied.
       /// </summary>
       public static System.Data.DataSet ApplyClassifiers(List<ClassifierWrapper> lcw, System.Data.DataSet ds)
        {
            System.Data.DataSet ret = new System.Data.DataSet();
            System.Data.DataTable dtResult = new System.Data.DataTable("queryResults");
            ret.Tables.Add(dtResult);
            List<Classifier> lc = new List<Classifier>();
            foreach (ClassifierWrapper cw in lcw)
            {
                dtResult.Columns.Add(cw.output.Name, cw.output.dom.NaiveType);
                lc.Add(Build(cw));
            }
            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
            {

                System.Data.DataRow row = dtResult.NewRow();
                for (int i = 0; i < lcw.Count; i++)
                    row[lcw[i].output.Name] = lc[i] == null ? DBNull.Value : lc[i].Evaluate(dr);
                dtResult.Rows.Add(row);
            }
            return ret;
        }
    }
}
