// Stand-in for Unity's editor attributes (UnityEditor namespace): markers that the editor stand-in
// reads by reflection to run start-up code, build menus, and find editors, drawers and settings.
using System;

namespace UnityEditor
{
    /// <summary>The class's static constructor runs when the editor starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute
    {
    }

    /// <summary>The static method runs when the editor starts.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeOnLoadMethodAttribute : Attribute
    {
    }

    /// <summary>Adds the static method to the editor's menu under a path such as "Window/Tool".</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public bool validate;
        public int priority;

        public MenuItem(string itemName) : this(itemName, false) { }

        public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, isValidateFunction ? -1 : 1000) { }

        public MenuItem(string itemName, bool isValidateFunction, int priority)
        {
            menuItem = itemName;
            validate = isValidateFunction;
            this.priority = priority;
        }
    }

    /// <summary>What a menu item was called on (the selected object, or the inspected one).</summary>
    public sealed class MenuCommand
    {
        public UnityEngine.Object context;
        public int userData;

        public MenuCommand(UnityEngine.Object inContext) { context = inContext; }

        public MenuCommand(UnityEngine.Object inContext, int userData)
        {
            context = inContext;
            this.userData = userData;
        }
    }

    /// <summary>Names the object type an Editor class inspects.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEditor : Attribute
    {
        internal readonly Type m_InspectedType;
        internal readonly bool m_EditorForChildClasses;

        public CustomEditor(Type inspectedType) : this(inspectedType, false) { }

        public CustomEditor(Type inspectedType, bool editorForChildClasses)
        {
            m_InspectedType = inspectedType;
            m_EditorForChildClasses = editorForChildClasses;
        }

        public bool isFallback { get; set; }
    }

    /// <summary>Names the field type (or PropertyAttribute) a PropertyDrawer draws.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        internal readonly Type m_Type;
        internal readonly bool m_UseForChildren;

        public CustomPropertyDrawer(Type type) : this(type, false) { }

        public CustomPropertyDrawer(Type type, bool useForChildren)
        {
            m_Type = type;
            m_UseForChildren = useForChildren;
        }
    }

    /// <summary>Where a ScriptableSingleton keeps its file.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FilePathAttribute : Attribute
    {
        public enum Location
        {
            PreferencesFolder,
            ProjectFolder,
        }

        internal readonly string m_RelativePath;
        internal readonly Location m_Location;

        public FilePathAttribute(string relativePath, Location location)
        {
            if (string.IsNullOrEmpty(relativePath)) throw new ArgumentException("Invalid relative path (it is empty)");
            m_RelativePath = relativePath.TrimStart('/');
            m_Location = location;
        }
    }

    /// <summary>Marks a static method that returns a SettingsProvider (or an array of them).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SettingsProviderAttribute : Attribute
    {
    }

    /// <summary>Base of callback attributes that may carry an order.</summary>
    public abstract class CallbackOrderAttribute : Attribute
    {
        protected int m_CallbackOrder;

        internal int callbackOrder => m_CallbackOrder;
    }
}

namespace UnityEditor.Callbacks
{
    /// <summary>Marks a static bool method(int instanceID, int line) called when an asset is opened.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnOpenAssetAttribute : CallbackOrderAttribute
    {
        public OnOpenAssetAttribute() { m_CallbackOrder = 1; }

        public OnOpenAssetAttribute(int callbackOrder) { m_CallbackOrder = callbackOrder; }
    }
}
