/*
 * Holds the key string under which graph source data travels in drag-and-drop.
 */
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    class DragAndDropKeys
    {
        public const string DragDataKey = "LogicToolkit-drag-and-drop__graph_source_data";
    }
}
