/*
 * Holds the compute settings that property-get, method-invoke and new-instance scripts share, and
 * copies them from another script.
 */
using System.ComponentModel;

namespace LogicToolkit.ScriptGenerator.Core;

public abstract class ComputableScript: ScriptBase
{
    /// <summary>
    /// DefaultValue tells XmlSerializer to leave the field out of the XML when it holds that value.
    /// </summary>
    [DefaultValue(false)]
    public bool DontUseCompute;

    [DefaultValue(RecomputeModeSettings.Auto)]
    public RecomputeModeSettings RecomputeModeSettings;

    [DefaultValue("")]
    public string RecomputeMode;

    public override void CopySubData(ScriptBase script)
    {
        // When the source is not a ComputableScript, all three fields keep their current values.
        if (script is not ComputableScript computableScript)
        {
            return;
        }

        DontUseCompute = computableScript.DontUseCompute;
        RecomputeModeSettings = computableScript.RecomputeModeSettings;
        RecomputeMode = computableScript.RecomputeMode;
    }
}
