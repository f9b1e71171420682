/*
 * Emits C# source for a TaskComponent subclass that awaits a method call and reports progress as a
 * task status. Activation sets the status to Running and fires an async void Begin. OnExecute only
 * returns the current status, so the component stays Running until Begin finishes. Begin resolves
 * the target, declares parameter locals and awaits the call. It then stores any result in the
 * return field and sets Success, or sets Failure on a null target or on cancellation. When the
 * method takes a CancellationToken, the component owns a CancellationTokenSource that deactivation
 * cancels.
 */
using Microsoft.CodeAnalysis;
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
    internal class AwaitTemplate : TemplateBase
    {
        public string DisplayName;
        public string DeclaringTypeCodingStyleName;
        public MethodIdentifier Member;
        public GenerationField TargetField;
        public GenerationParameter[] Parameters;
        /// <summary>
        /// When null, the awaited result is discarded and no result_ local or store is emitted.
        /// </summary>
        public GenerationField ReturnField;

        protected override string GetBaseType()
        { 
            return "TaskComponent";
        }

        protected override void OnGenerateAttributes()
        {
            WriteLine($"    [System.ComponentModel.DisplayName({ToLiteral(DisplayName)})]");
        }

        protected override void OnGenerateMembers()
        {
            if (!Member.IsStatic)
            {
                WriteDeclareField(TargetField);
            }

            // CancellationToken parameters get no field because the generated code supplies its
            // own token. The same flag controls whether the source field, the finally block and
            // OnDeactivated are emitted.
            bool hasCancellationToken = false;
            foreach (var p in Parameters)
            {
                if (p.IsCancellationToken)
                {
                    hasCancellationToken = true;
                }
                else
                    WriteDeclareField(p.ParameterField);
            }

            WriteDeclareField(ReturnField);
            // m_TaskStatus is the only link between the fire-and-forget Begin and OnExecute.
            WriteLine("        TaskStatus m_TaskStatus;");
            if (hasCancellationToken)
            {
                WriteLine("        System.Threading.CancellationTokenSource m_CancellationTokenSource;");
            }
            WriteLine();
            WriteLine("        protected override void OnActivated()");
            WriteLine("        {");
            WriteLine("            base.OnActivated();");
            WriteLine();
            // Status must be Running before Begin starts, because Begin can finish synchronously
            // and set Success or Failure before it returns.
            WriteLine("            m_TaskStatus = TaskStatus.Running;");
            WriteLine();
            WriteLine("            Begin();");
            WriteLine("        }");
            WriteLine();
            WriteLine("        protected override TaskStatus OnExecute()");
            WriteLine("        {");
            WriteLine("            return m_TaskStatus;");
            WriteLine("        }");
            WriteLine();
            WriteLine("        async void Begin()");
            WriteLine("        {");
            {
                if (!Member.IsStatic)
                {
                    WriteLine("            var target = this." + TargetField.FieldName + ".Value;");
                    // Value types cannot be null, so this guard is emitted only for reference
                    // types; a null target ends the task as Failure without calling.
                    if (!Member.DeclaringType.IsValueType)
                    {
                        WriteLine("            if( target == null )");
                        WriteLine("            {");
                        WriteLine("                m_TaskStatus = TaskStatus.Failure;");
                        WriteLine("                return;");
                        WriteLine("            }");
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

                if (hasCancellationToken)
                {
                    // Each activation creates a fresh source, and cts_ keeps this run's handle
                    // even if a later activation replaces the field.
                    WriteLine("            m_CancellationTokenSource = new System.Threading.CancellationTokenSource();");
                    WriteLine();
                    WriteLine("            var cts_ = m_CancellationTokenSource;");
                }

                WriteLine("            try");
                WriteLine("            {");
                if (hasCancellationToken)
                {
                    WriteLine("                var ct_ = cts_.Token;");
                    WriteLine();
                }

                Write("                ");
                if (ReturnField != null)
                {
                    // The value of an await is never a reference, so a ref or readonly return
                    // gives a plain local.
                    Write("var result_ = ");
                }

                string s0 = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
                Write("await " + s0 + "." + Member.Name + "(");

                for (var i = 0; i < Parameters.Length; ++i)
                {
                    GenerationParameter ap = Parameters[i];
                    if (i != 0)
                    {
                        Write(", ");
                    }
                    // Every CancellationToken parameter receives this run's token instead of a
                    // field value.
                    if (ap.IsCancellationToken)
                        Write("ct_");
                    else
                    {
                        Write(ap.ArgumentStatement);
                    }
                }

                WriteLine(");");

                bool assignment = false;
                if (ReturnField != null)
                {
                    if (!assignment)
                    {
                        WriteLine();
                        assignment = true;
                    }

                    WriteLine("                " + ReturnField.FieldName + ".SetValue(in result_);");
                }
                WriteLine("            }");
                // Cancellation, including cancellation triggered by OnDeactivated, ends the task
                // as Failure, and the early return skips the Success assignment below.
                WriteLine("            catch(System.OperationCanceledException)");
                WriteLine("            {");
                WriteLine("                m_TaskStatus = TaskStatus.Failure;");
                WriteLine("                return;");
                WriteLine("            }");
                if (hasCancellationToken)
                {
                    WriteLine("            finally");
                    WriteLine("            {");
                    WriteLine("                if (cts_ != null)");
                    WriteLine("                {");
                    WriteLine("                    cts_.Dispose();");
                    // Clears the field only while it still holds this run's source, so a run that
                    // finishes late does not null out a source created by a newer activation.
                    WriteLine("                    if (m_CancellationTokenSource == cts_)");
                    WriteLine("                    {");
                    WriteLine("                        m_CancellationTokenSource = null;");
                    WriteLine("                    }");
                    WriteLine("                }");
                    WriteLine("            }");
                }

                // Reached only when the target check passed and the await finished without
                // cancellation.
                WriteLine("            m_TaskStatus = TaskStatus.Success;");
            }
            WriteLine("        }");

            if (hasCancellationToken)
            {
                WriteLine();
                WriteLine("        protected override void OnDeactivated()");
                WriteLine("        {");
                // Cancels the pending await, after which Begin records Failure. The
                // null-conditional is needed because the field is null before any activation and
                // after a run clears it.
                WriteLine("            m_CancellationTokenSource?.Cancel();");
                WriteLine("        }");
            }
        }
    }
}
