using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.CodeDom;

namespace GuavaData {
    /// <summary>
    /// Design-time serializer that emits the normal component code and then appends a call to the
    /// component's AttachComponent, passing the instance being designed.
    /// </summary>
    public class GComponentBaseSerializer : CodeDomSerializer {
        public override object Serialize(IDesignerSerializationManager manager, object value) {
            // The serializer registered for Component produces the standard property assignments
            // first.
            CodeDomSerializer baseClassSerializer = (CodeDomSerializer)manager.GetSerializer(typeof(Component), typeof(CodeDomSerializer));

            object codeObject = baseClassSerializer.Serialize(manager, value);
            // Any other result is returned unchanged, without the extra call.
            if (codeObject is CodeStatementCollection) {
                // First, get the collection for the InitializeComponent method
                CodeStatementCollection statements = (CodeStatementCollection)codeObject;

                // Then we can get an expression referring to the object that we're serializing
                // If the expression is null, then just ignore this, because we can't add it anywhere
                CodeExpression objectReference = SerializeToExpression(manager, value);
                if (objectReference != null) {
                    // Create a new method call expression with the above reference to the component
                    // and the method name we want to invoke
                    CodeMethodInvokeExpression attachComponent = new CodeMethodInvokeExpression(objectReference, "AttachComponent");
                    // Add a reference to "this" to the parameters of the method invoke expression
                    attachComponent.Parameters.Add(new CodeThisReferenceExpression());
                    // And add the statement to the statement collection

                    statements.Add(attachComponent);
                }
            }
            return codeObject;
        }
    }
}
