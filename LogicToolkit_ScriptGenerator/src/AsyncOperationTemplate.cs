/*
 * Emits C# source for a component class that starts a method call and returns the resulting
 * operation object from a generated Begin override. The class gets a display-name attribute and
 * derives from AsyncOperationComponent closed over the operation type. It declares a target field
 * for instance methods and one field per parameter. Begin reads the target, declares parameter
 * locals, calls the method, copies ref and out locals back into their fields, and then returns the
 * call's result.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class AsyncOperationTemplate : TemplateBase
    {
        public string DisplayName;
        public string DeclaringTypeCodingStyleName;
        /// <summary>
        /// Member decides between a static and an instance call, and for instance calls its
        /// declaring type decides whether a null guard is emitted.
        /// </summary>
        public MethodIdentifier Member;
        public GenerationField TargetField;
        public GenerationParameter[] Parameters;
        public string AsyncOperationTypeName;

        protected override void OnGenerateAttributes()
        {
            WriteLine($"    [System.ComponentModel.DisplayName({ToLiteral(DisplayName)})]");
        }

        protected override string GetBaseType()
        {
            return $"AsyncOperationComponent<{AsyncOperationTypeName}>";
        }

        protected override void OnGenerateMembers()
        {
            if (!Member.IsStatic)
            {
                WriteDeclareField(TargetField);
            }

            foreach (var p in Parameters)
            {
                WriteDeclareField(p.ParameterField);
            }

            WriteLine("        protected override " + AsyncOperationTypeName + " Begin()");
            WriteLine("        {");
            {
                if (!Member.IsStatic)
                {
                    WriteLine("            var target = this." + TargetField.FieldName + ".Value;");
                    // Value-type targets cannot be null, so the guard is emitted only for
                    // reference types; a null target makes Begin return null without calling.
                    if (!Member.DeclaringType.IsValueType)
                    {
                        WriteLine("            if( target == null )");
                        WriteLine("                return null;");
                        WriteLine();
                    }
                }

                foreach (var p in Parameters)
                {
                    string s = p.LocalVariableDeclarationStatement;
                    if (!string.IsNullOrEmpty(s))
                    {
                        WriteLine("            " + s);
                    }
                }

                Write("            var result_ = ");
                string s0 = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
                Write(s0 + "." + Member.Name + "(");

                // Arguments are joined with commas in array order, so Parameters must follow the
                // method's signature order.
                for (var i = 0; i < Parameters.Length; ++i)
                {
                    GenerationParameter ap = Parameters[i];
                    if (i != 0)
                    {
                        Write(", ");
                    }

                    Write(ap.ArgumentStatement);
                }

                WriteLine(");");

                // Ensures the blank separator line is written once before the first write-back,
                // not once per ref or out parameter.
                bool assignmentWrote = false;
                if (Parameters.Length != 0)
                {
                    foreach (GenerationParameter ap in Parameters)
                    {
                        if (ap.RefKind == RefKind.Ref || ap.RefKind == RefKind.Out)
                        {
                            if (!assignmentWrote)
                            {
                                WriteLine();
                                assignmentWrote = true;
                            }

                            // After the call has filled the local that shares the field's name,
                            // its value is copied into that parameter's port.
                            WriteLine($@"            this.{ap.ParameterField.FieldName}.SetValue(in {ap.ParameterField.FieldName});");
                        }
                    }
                }

                WriteLine("            return result_;");
            }
            WriteLine("        }");
        }
    }
}
