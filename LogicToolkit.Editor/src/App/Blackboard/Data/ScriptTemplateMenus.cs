/*
 * Adds Assets/Create menu commands that each start creating a new C# script from a template file.
 * Every command looks up a template name and a default file name in the string table. It resolves
 * the template under EditorResources/ScriptTemplates and hands both values to ProjectWindowUtil,
 * which starts the new asset in the Project window under that default name.
 */
using Controls;
using Localization;
using UnityEditor;

namespace App.Blackboard.Data
{
    static class ScriptTemplateMenus
    {
        const string scriptTemplateFolder = "ScriptTemplates";
        /// <summary>
        /// Joins the three parts in order, giving {package
        /// path}/EditorResources/ScriptTemplates/{templateName}.
        /// </summary>
        static string GetScriptTemplatePath (string templateName) => FilePathUtility.CombinePaths(new string[] { EditorResourceLoader.ResourcesPath, scriptTemplateFolder, templateName });

        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Action Component C# Script")]
        static void ActionComponentCSharpScript ()
        {
            // The template name and the default file name come from consecutive string-table
            // entries; each menu below follows the same pairing.
            var templatePath = GetScriptTemplatePath(StringTable.GetString82());
            // The second argument is the name offered for the new file, which the user can edit in
            // the Project window.
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString83());
        }

        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Event Component C# Script")]
        static void EventComponentCSharpScript ()
        {
            var templatePath = GetScriptTemplatePath(StringTable.GetString84());
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString85());
        }

        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Task Component C# Script")]
        static void TaskComponentCSharpScript ()
        {
            var templatePath = GetScriptTemplatePath(StringTable.GetString86());
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString87());
        }

        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Evaluate Component C# Script")]
        static void EvaluateComponentCSharpScript ()
        {
            var templatePath = GetScriptTemplatePath(StringTable.GetString88());
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString89());
        }

        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Service Component C# Script")]
        static void ServiceComponentCSharpScript ()
        {
            var templatePath = GetScriptTemplatePath(StringTable.GetString90());
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString91());
        }

        /// <summary>
        /// Menus from here on sit in a Decorator submenu of the same Scripts menu; their behaviour
        /// matches the component entries above.
        /// </summary>
        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Decorator/Evaluate Decorator C# Script")]
        static void EvaluateDecoratorCSharpScript ()
        {
            var templatePath = GetScriptTemplatePath(StringTable.GetString92());
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString93());
        }

        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Decorator/Loop Check Decorator C# Script")]
        static void LoopCheckDecoratorCSharpScript ()
        {
            var templatePath = GetScriptTemplatePath(StringTable.GetString94());
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString95());
        }

        /// <summary>
        /// The last entry follows the same template-and-name pattern, with its own pair of
        /// string-table entries.
        /// </summary>
        [MenuItem("Assets/Create/Logic Toolkit/Scripts/Decorator/Result Change Decorator C# Script")]
        static void ResultChangeDecoratorCSharpScript ()
        {
            var templatePath = GetScriptTemplatePath(StringTable.GetString96());
            ProjectWindowUtil.CreateScriptAssetFromTemplateFile(templatePath, StringTable.GetString97());
        }
    }
}
