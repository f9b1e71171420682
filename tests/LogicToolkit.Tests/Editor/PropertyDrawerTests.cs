using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Editor;
using LogicToolkit.BehaviorTrees;
using LogicToolkit.StateMachines;
using LogicToolkit.Tests.Runtime;
using UnityEditor;
using UnityEditor.StandIn;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    // Asset types with one field each of a runtime type that has a [CustomPropertyDrawer] in the editor
    // part, so that their default inspector draws the field through it.
    public class AbortFlagsHolder : ScriptableObject { public AbortFlags Field; }
    public class OutputSignalPortHolder : ScriptableObject { public OutputSignalPort Field = new(); }
    public class SerializableTypeHolder : ScriptableObject { public SerializableType Field; }
    public class InputDataPortHolder : ScriptableObject { public InputDataPort<int> Field = new(); }
    public class OutputExecutePortHolder : ScriptableObject { public OutputExecutePort Field = new(); }

    /// <summary>
    /// As far as the Inspector reaches it: the property drawers of the editor part, used
    /// by the Inspector window for a serialized field of their type. (The node inspector, NodeEditor and
    /// ComponentEditor, lives in the Logic Editor's graph view, which stops at a hidden property path.)
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class PropertyDrawerTests
    {
        /// <summary>
        /// Each holder asset is selected with the Inspector open:
        /// - AbortFlags: a flags field offering every flag (no parent node restricts it); choosing
        ///   Self | LowerPriority writes the asset;
        /// - OutputSignalPort: a port field with the expiration picker in it; choosing Once writes the asset;
        /// - SerializableType: the type field; a type set through it writes the asset's type names;
        /// - ports (PortBase): the port field is built.
        /// The changed assets are saved with the values. (The other drawers, and the ports' connectors, look
        /// their parts up by hidden names and stop there.)
        /// </summary>
        [Fact]
        public void InspectorDrawsFieldsThroughTheToolkitsDrawers()
        {
            var error = new StringWriter();
            var exceptions = new List<string>();
            EditorTestProject.Run(project =>
            {
                EditorStart.Start(project);
                Assert.True(EditorStart.Step("Window/General/Inspector", error), error.ToString());

                var abort = Inspect<AbortFlagsHolder>(error);
                var flags = (EnumFlagsField)Drawn(abort.name, "AbortFlagsField");
                Assert.Equal(new[] { "None", "Self", "Lower Priority" }, flags.choices);
                Assert.Contains("AbortFlagsField .unity-base-field .unity-base-popup-field .unity-enum-flags-field = Field: Nothing", EditorStart.DescribeWindows());
                flags.value = AbortFlags.Self | AbortFlags.LowerPriority;
                Assert.Equal(AbortFlags.Self | AbortFlags.LowerPriority, abort.Field);
                Assert.Contains("\"Field\": 3", Saved(abort));

                var signal = Inspect<OutputSignalPortHolder>(error);
                var expiration = (EnumField)Drawn(signal.name, "EnumIconField`1");
                Assert.Equal("SignalExpirationField", expiration.parent.parent.parent.GetType().Name);
                Assert.Equal(SignalExpiration.Evaluating, expiration.value);
                expiration.value = SignalExpiration.Once;
                Assert.Contains("\"_Expiration\": 2", Saved(signal));

                var type = Inspect<SerializableTypeHolder>(error);
                var typeField = (BaseField<SerializableType>)Drawn(type.name, "SerializableTypeField");
                typeField.value = new SerializableType(typeof(Vector3));
                EditorHost.Tick(EditorStart.TicksPerStep);
                var saved = Saved(type);
                Assert.Contains("\"_TypeName\": \"Vector3\"", saved);
                Assert.Contains("\"_Namespace\": \"UnityEngine\"", saved);

                foreach (var port in new[] { typeof(InputDataPortHolder), typeof(OutputExecutePortHolder) })
                {
                    var holder = Inspect(port, error);
                    Drawn(holder.name, "PortField");
                }
            }, EditorTestProject.Exceptions(exceptions));
        }

        static T Inspect<T>(StringWriter error) where T : ScriptableObject => (T)Inspect(typeof(T), error);

        /// <summary>A new asset of the holder type, selected (the Inspector shows it).</summary>
        static ScriptableObject Inspect(Type holderType, StringWriter error)
        {
            var path = "Assets/" + holderType.Name + ".asset";
            AssetDatabase.CreateAsset(ScriptableObject.CreateInstance(holderType), path);
            Assert.True(EditorStart.Select(path, error), error.ToString());
            EditorHost.Tick(EditorStart.TicksPerStep);
            var asset = (ScriptableObject)Selection.activeObject;
            Assert.Contains($"Label #{asset.name} ({ObjectNames.NicifyVariableName(holderType.Name)})Header", EditorStart.DescribeWindows());
            return asset;
        }

        static EditorWindow Inspector() => EditorHost.Windows.Single(w => w.GetType().FullName == "UnityEditor.InspectorWindow");

        /// <summary>The element of the given class that the asset's inspector drew its field with.</summary>
        static VisualElement Drawn(string assetName, string elementType)
        {
            var field = Inspector().rootVisualElement.Q<PropertyField>("PropertyField:Field");
            Assert.NotNull(field);
            return Assert.Single(field.Query<VisualElement>().Where(e => e.GetType().Name == elementType).ToList());
        }

        /// <summary>The asset's file after the editor saved it.</summary>
        static string Saved(ScriptableObject asset)
        {
            EditorHost.Save();
            return File.ReadAllText(Path.Combine(EditorHost.ProjectFolder, AssetDatabase.GetAssetPath(asset)));
        }
    }
}
