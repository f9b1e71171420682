/*
 * Shared base for generators that report any stored diagnostics at the stored location before
 * producing output. Generate builds the Location once, reports each diagnostic, and calls the
 * OnGenerate hook only when no reported diagnostic has Error as its default severity.
 */
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace LogicToolkit.ScriptGenerator
{
    internal record GeneratorBase
    {
        public LocationInfo LocationInfo { get; init; }

        public DiagnosticInfo[]? DiagnosticInfos { get; init; }

        protected virtual void OnGenerate(SourceProductionContext context)
        {
        }

        public void Generate(SourceProductionContext context)
        {
            Location location = LocationInfo.ToLocation();
            if (DiagnosticInfos is not null)
            {
                bool isError = false;
                foreach (DiagnosticInfo diagnosticInfo in DiagnosticInfos)
                {
                    // Entries whose Create returns null are skipped and do not count toward the
                    // error check.
                    Diagnostic? diagnostic = diagnosticInfo.Create(location);
                    if (diagnostic is null)
                    {
                        continue;
                    }

                    context.ReportDiagnostic(diagnostic);
                    // The check uses DefaultSeverity, so a rule whose descriptor defaults to Error
                    // blocks generation even if its severity is configured differently.
                    if (diagnostic.DefaultSeverity is DiagnosticSeverity.Error)
                    {
                        isError = true;
                    }
                }

                // All diagnostics are reported before this early return, so warnings still appear
                // next to the error that stopped generation.
                if (isError)
                {
                    return;
                }
            }

            OnGenerate(context);
        }
    }
}
