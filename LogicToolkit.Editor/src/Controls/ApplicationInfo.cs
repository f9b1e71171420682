/*
 * Lets the editor pick or create the assembly that generated scripts go into, and keeps that
 * assembly's script list in memory. ScriptFile loads scripts from the assembly path when a file
 * exists there, lets callers edit the list, and writes everything back only on Save. ScriptKey
 * pairs a member with a script type so the two can act as a lookup key. AssemblyDropdown lists the
 * analyzer assemblies plus at most one pending new name, and raises a ChangeEvent<AssemblyInfo>
 * when the selection changes. Its nested popup collects and validates a new assembly name, then
 * hands it back through a callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Localization;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Generator;
using LogicToolkit.ScriptGenerator.Core;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    /// <summary>
    /// Immutable name/path pair. IsNew is set true only for names entered in the create popup, and
    /// it makes DisplayText add an extra marker to the label.
    /// </summary>
    class AssemblyInfo
    {
        public readonly string Name;
        public readonly string Path;
        public readonly bool IsNew;

        public AssemblyInfo(string name, string path, bool isNew)
        {
            Name = name;
            Path = path;
            IsNew = isNew;
        }

        public static readonly string DefaultName = StringTable.GetString496();
    }
    
    /// <summary>
    /// Non-UI state and data information for the script generator.
    /// </summary>
    class ScriptFile
    {
        public readonly AssemblyInfo Assembly;
        private List<ScriptBase> m_Scripts;
        
        public string AssemblyName => Assembly.Name;
        public string AssemblyPath => Assembly.Path;
        public List<ScriptBase> Scripts => m_Scripts;
        
        /// <summary>
        /// When a file exists at the path, its text is deserialized and the scripts are copied into
        /// a new list with ToList. Otherwise the list starts empty, so a new assembly can be edited
        /// before anything is written.
        /// </summary>
        public ScriptFile(AssemblyInfo assembly)
        {
            Assembly = assembly;
            if (File.Exists(AssemblyPath))
            {
                var data = File.ReadAllText(AssemblyPath);
                var file = GeneratorFile.Deserialize(data);
                m_Scripts = file.Scripts.ToList();
            }
            else
            {
                m_Scripts = new List<ScriptBase>();
            }
        }

        public void AddScript(ScriptBase script)
        {
            m_Scripts.Add(script);
        }
        
        public void RemoveScript(ScriptBase script)
        {
            m_Scripts.Remove(script);
        }
        
        /// <summary>
        /// Keeps the replacement at the same position in the list. The from script must be in the
        /// list: IndexOf returns -1 otherwise, and RemoveAt(-1) throws ArgumentOutOfRangeException.
        /// </summary>
        public void ReplaceScript(ScriptBase from, ScriptBase to)
        {
            var index = m_Scripts.IndexOf(from);
            m_Scripts.RemoveAt(index);
            m_Scripts.Insert(index, to);
        }
        
        /// <summary>
        /// Writes the whole current list in one call. Add, remove and replace change only memory
        /// until this runs.
        /// </summary>
        public void Save()
        {
            GeneratorHelper.WriteScriptAssembly(AssemblyPath, AssemblyName, m_Scripts);
        }
        
        /// <summary>
        /// Linear scan that returns the first script whose derived script type and member both
        /// match, or null when none does.
        /// </summary>
        public ScriptBase FindScript(MemberIdentifier memberIdentifier, ScriptType scriptType)
        {
            foreach (var script in Scripts)
            {
                var candidateType = GeneratorHelper.GetScriptType(script);
                if (candidateType == scriptType && script.Member == memberIdentifier)
                {
                    return script;
                }
            }

            return null;
        }
    }
    
    /// <summary>
    /// Equality uses only the Target reference and ScriptKind. Key, ResolvedType and IsFallback are
    /// derived from those two in the constructor, so two keys that are equal also carry the same
    /// derived values. The hash combines the same two fields, so dictionary lookups agree with
    /// Equals.
    /// </summary>
    readonly struct ScriptKey : IEquatable<ScriptKey>
    {
        /// <summary>
        /// The member that this item represents.
        /// </summary>
        public readonly MemberInfoBase Target;
        /// <summary>
        /// The script generator script type that this item represents.
        /// </summary>
        public readonly ScriptType ScriptKind;
        public readonly string Key;
        /// <summary>
        /// The type of the item.
        /// </summary>
        public readonly Type ResolvedType;
        public readonly bool IsFallback;
        
        public ScriptKey(MemberInfoBase target, ScriptType scriptKind)
        {
            Target = target;
            ScriptKind = scriptKind;
            Key = GeneratorHelper.GetScriptSignature(target, scriptKind);
            // IsFallback is filled directly through the out parameter, which a readonly field
            // allows only inside a constructor.
            ResolvedType = GeneratorHelper.GetComponentType(target, scriptKind, out IsFallback);
        }

        public bool Equals(ScriptKey other)
        {
            return ReferenceEquals(Target, other.Target) && ScriptKind == other.ScriptKind;
        }

        public override bool Equals(object obj)
        {
            return obj is ScriptKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Target, ScriptKind);
        }
    }
    
    class AssemblyDropdown : VisualElement, INotifyValueChanged<AssemblyInfo>
    {
        public AssemblyInfo value
        {
            get => m_Value;
            // Assigning the same reference is a no-op and raises no event. Otherwise the value is
            // stored before the event is sent, so listeners read the new value. The using block
            // returns the pooled event afterwards.
            set
            {
                if (ReferenceEquals(m_Value, value)) return;

                using (var evt = ChangeEvent<AssemblyInfo>.GetPooled(m_Value, value))
                {
                    SetValueWithoutNotify(value);
                    evt.target = this;
                    SendEvent(evt);
                }
            }
        }

        private ToolbarMenu m_ToolBarMenu;
        private AssemblyInfo m_CustomOption = null;
        private AssemblyInfo m_Value;

        /// <summary>
        /// Label shown while nothing is selected. It is built from three parts, and only the middle
        /// part is localized.
        /// </summary>
        private static readonly string s_ToolBarDisplayText = string.Concat(StringTable.GetString343(), L10n.Tr(StringTable.GetString499()), StringTable.GetString500());
        
        public AssemblyDropdown()
        {
            m_ToolBarMenu = new ToolbarMenu() { style = { flexGrow = 1 }, text = s_ToolBarDisplayText};
            
            Add(m_ToolBarMenu);
            RebuildMenu();
        }
        
        /// <summary>
        /// Drops the pending custom option without changing value or the menu. The entry disappears
        /// only after the next RebuildMenu.
        /// </summary>
        public void ClearPending()
        {
            m_CustomOption = null;
        }

        /// <summary>
        /// Menu order is fixed: analyzer assemblies, then the pending custom option if there is
        /// one, then a separator, then the create entry. Each option travels as userData, and the
        /// status callbacks mark an entry Checked when it is the same reference as value.
        /// </summary>
        public void RebuildMenu()
        {
            m_ToolBarMenu.menu.ClearItems();
            var options = GeneratorHelper.GetAnalyzerAssemblies();
            foreach (var option in options)
            {
                m_ToolBarMenu.menu.AppendAction(DisplayText(option), OnToolbarActionClicked, OnToolbarActionDropDownStatus, option);
            }
            if(m_CustomOption != null)
            {
                m_ToolBarMenu.menu.AppendAction(DisplayText(m_CustomOption), OnCustomActionClicked, OnCustomActionDropDownStatus, m_CustomOption);
            }
            m_ToolBarMenu.menu.AppendSeparator();
            m_ToolBarMenu.menu.AppendAction(L10n.Tr(StringTable.GetString497()), OnCreateAssemblyOptionActionClicked, DropdownMenuAction.Status.Normal);
        }
        
        public void ShowCreatePopup(Rect rect)
        {
            CreateAssemblyPopupWindow.Show(rect, OnCreateAssemblyCreated);
        }

        /// <summary>
        /// Builds the path from the entered name and marks the option as new. It rebuilds the menu
        /// first so the option is listed, then assigns value, which raises the change event.
        /// </summary>
        private void OnCreateAssemblyCreated(string name)
        {
            var path = GeneratorHelper.GetGeneratedAssemblyName(name);
            m_CustomOption = new AssemblyInfo(name, path, true);
            RebuildMenu();
            value = m_CustomOption;
        }

        /// <summary>
        /// Label is a string-table prefix, then the new marker when IsNew is set, then the assembly
        /// name.
        /// </summary>
        string DisplayText(AssemblyInfo option)
        {
            string label = StringTable.GetString0();
            if (option.IsNew)
            {
                label += StringTable.GetString498();
            }

            label += option.Name;
            return label;
        }

        /// <summary>
        /// A null value restores the default toolbar text instead of showing an option label.
        /// </summary>
        public void SetValueWithoutNotify(AssemblyInfo value)
        {
            m_Value = value;
            if(m_Value != null)
            {
                m_ToolBarMenu.text = DisplayText(value);
            }
            else
            {
                m_ToolBarMenu.text = s_ToolBarDisplayText;
            }
        }

        void OnToolbarActionClicked(DropdownMenuAction a) => value = a.userData as AssemblyInfo;
        DropdownMenuAction.Status OnToolbarActionDropDownStatus(DropdownMenuAction a) => ReferenceEquals(value, a.userData as AssemblyInfo) ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal;
        void OnCustomActionClicked(DropdownMenuAction a) => value = a.userData as AssemblyInfo;
        DropdownMenuAction.Status OnCustomActionDropDownStatus(DropdownMenuAction a) => ReferenceEquals(value, a.userData as AssemblyInfo) ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal;
        /// <summary>
        /// ShowAsDropDown expects a screen rectangle, so the menu's world bounds are converted
        /// through its panel.
        /// </summary>
        void OnCreateAssemblyOptionActionClicked(DropdownMenuAction a) => ShowCreatePopup(m_ToolBarMenu.panel.WorldToScreen(m_ToolBarMenu.worldBound));
        
        
        private class CreateAssemblyPopupWindow : SubWindow
        {
            enum CheckNameResult
            {
                Valid,
                NoName,
                InvalidCharacters,
                InvalidName,
                Exists
            }

            /// <summary>
            /// One popup instance is shared. Each Show call replaces m_OnClose, so only the latest
            /// caller receives the created name.
            /// </summary>
            private static CreateAssemblyPopupWindow s_Window;
            
            private Action<string> m_OnClose;
            private VisualElement m_Content;
            private TextField m_NameTextField;
            private Button m_CreateButton;
            private HelpBox m_HelpBox;
            
            private static string[] s_InvalidPrefixes = new[]
            {
                StringTable.GetString655(),
                StringTable.GetString656(),
                StringTable.GetString657(),
                StringTable.GetString658(),
                StringTable.GetString659(),
                StringTable.GetString660(),
                StringTable.GetString661(),
                StringTable.GetString662(),
                StringTable.GetString663(),
                StringTable.GetString664(),
                StringTable.GetString665(),
                StringTable.GetString666(),
                StringTable.GetString667(),
                StringTable.GetString668(),
                StringTable.GetString669(),
                StringTable.GetString670(),
                StringTable.GetString671(),
                StringTable.GetString672(),
                StringTable.GetString673(),
                StringTable.GetString674(),
                StringTable.GetString675(),
                StringTable.GetString676(),
                StringTable.GetString677(),
                StringTable.GetString678(),
                StringTable.GetString679(),
                StringTable.GetString680(),
                StringTable.GetString681(),
                StringTable.GetString682(),
                StringTable.GetString683(),
                StringTable.GetString684()
            };

            public static void Show(Rect rect, Action<string> onClose)
            {
                if (s_Window == null)
                {
                    s_Window = CreateInstance<CreateAssemblyPopupWindow>();
                }

                s_Window.m_OnClose = onClose;
                // Opens at 300 by 100. OnGeometryChanged then pins the window to the measured
                // content size.
                s_Window.ShowAsDropDown(rect, new Vector2(300, 100)); 
            }

            /// <summary>
            /// The create button starts disabled. Validation then runs on the initial field value,
            /// so an empty field shows the no-name message at once.
            /// </summary>
            void CreateGUI()
            {
                StyleSheetLoader.ApplyStyleSheets(rootVisualElement);

                m_Content = new VisualElement()
                {
                    style = { flexShrink = 0 }
                };
                m_Content.AddToClassList(StringTable.GetString629());
                m_Content.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                rootVisualElement.Add(m_Content);

                m_NameTextField = new TextField(L10n.Tr(StringTable.GetString650()))
                {
                    style =
                    {
                        flexGrow = 1,
                        flexShrink = 1,
                    }
                };
                m_NameTextField.RegisterValueChangedCallback(OnNameEdited);
                m_Content.Add(m_NameTextField);

                m_HelpBox = new HelpBox
                {
                    messageType = HelpBoxMessageType.Error,
                    style = { display = DisplayStyle.None }
                };
                m_Content.Add(m_HelpBox);

                m_CreateButton = new Button(OnCreatePressed)
                {
                    text = L10n.Tr(StringTable.GetString113()),
                    style =
                    {
                        flexShrink = 0,
                    }
                };
                m_CreateButton.SetEnabled(false);
                m_Content.Add(m_CreateButton);
                
                UpdateNameValidation(m_NameTextField.value);
            }

            /// <summary>
            /// Checks run in order, and the first failure wins. Only null or empty input gives
            /// NoName. Whitespace-only input, for example "   ", trims to empty and gives
            /// InvalidCharacters. "My.Tools" fails on the dot. A name matching a reserved entry, a
            /// compiled assembly or a precompiled assembly ignores case, so "mytools" collides with
            /// "MyTools".
            /// </summary>
            private CheckNameResult CheckName(string newName)
            {
                if (string.IsNullOrEmpty(newName))
                {
                    return CheckNameResult.NoName;
                }
                
                newName = newName.Trim();

                if (string.IsNullOrEmpty(newName) || newName.Contains('.') || newName.Contains(',') ||
                    newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return CheckNameResult.InvalidCharacters;
                }
                
                foreach (var invalidName in s_InvalidPrefixes)
                {
                    if (invalidName.Equals(newName, StringComparison.OrdinalIgnoreCase))
                    {
                        return CheckNameResult.InvalidName;
                    }
                }
                
                foreach(var precompiledAssembly in UnityEditor.Compilation.CompilationPipeline.GetAssemblies())
                {
                    if(precompiledAssembly.name.Equals(newName, StringComparison.OrdinalIgnoreCase))
                    {
                        return CheckNameResult.Exists;
                    }
                }
                
                // Precompiled assemblies are matched by file name without extension, so a library
                // file with the same base name counts as existing.
                foreach (var precompiledAssembly in UnityEditor.Compilation.CompilationPipeline.GetPrecompiledAssemblyPaths(UnityEditor.Compilation.CompilationPipeline.PrecompiledAssemblySources.All))
                {
                    if(Path.GetFileNameWithoutExtension(precompiledAssembly).Equals(newName, StringComparison.OrdinalIgnoreCase))
                    {
                        return CheckNameResult.Exists;
                    }
                }

                return CheckNameResult.Valid;
            }

            private void UpdateNameValidation(string newName)
            {
                var result = CheckName(newName);
                var valid = result == CheckNameResult.Valid;
                m_CreateButton.SetEnabled(valid);
                // The switch has no Valid case. On a valid name the help box keeps its old text,
                // but it is hidden.
                m_HelpBox.style.display = valid ? DisplayStyle.None : DisplayStyle.Flex;
                switch (result)
                {
                    case CheckNameResult.NoName:
                        m_HelpBox.text = L10n.Tr(StringTable.GetString651());
                        break;
                    case CheckNameResult.InvalidCharacters:
                        m_HelpBox.text = L10n.Tr(StringTable.GetString652());
                        break;
                    case CheckNameResult.InvalidName:
                        m_HelpBox.text = L10n.Tr(StringTable.GetString653());
                        break;
                    case CheckNameResult.Exists:
                        m_HelpBox.text = L10n.Tr(StringTable.GetString654());
                        break;
                }
            }

            private void OnNameEdited(ChangeEvent<string> evt)
            {
                UpdateNameValidation(evt.newValue);
            }

            private void OnCreatePressed()
            {
                // Passes the trimmed name, the same form CheckName validated, then closes the
                // popup.
                m_OnClose?.Invoke(m_NameTextField.value.Trim());
                Close();
            }

            /// <summary>
            /// Setting minSize and maxSize to the content size stops the window from being resized
            /// away from its content.
            /// </summary>
            private void OnGeometryChanged(GeometryChangedEvent evt)
            {
                Vector2 size = evt.newRect.size;
                minSize = size;
                maxSize = size;
            }
        }
    }
}
