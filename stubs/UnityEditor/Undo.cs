// Stand-in for Unity's UnityEditor.Undo: each recorded object keeps a serialized snapshot from before
// the change; operations are grouped (a new group each editor tick or IncrementCurrentGroup), and
// PerformUndo/PerformRedo put the snapshots back and raise undoRedoPerformed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Undo
    {
        public delegate void UndoRedoCallback();

        public delegate void WillFlushUndoRecord();

        public static UndoRedoCallback undoRedoPerformed;

        public static WillFlushUndoRecord willFlushUndoRecord;

        enum Kind { Modified, Created, Destroyed }

        sealed class Record
        {
            public Kind Kind;
            public Object Target;
            public string Before;
            public string After;
            public Object DestroyedCopy;
        }

        sealed class Group
        {
            public int Id;
            public string Name = string.Empty;
            public readonly List<Record> Records = new List<Record>();
        }

        static readonly List<Group> s_Undo = new List<Group>();
        static readonly List<Group> s_Redo = new List<Group>();
        static int s_CurrentGroup = 1;
        static string s_CurrentGroupName = string.Empty;

        static Group Current
        {
            get
            {
                var last = s_Undo.LastOrDefault();
                if (last == null || last.Id != s_CurrentGroup)
                {
                    last = new Group { Id = s_CurrentGroup, Name = s_CurrentGroupName };
                    s_Undo.Add(last);
                }
                return last;
            }
        }

        static void Add(Record record, string name)
        {
            // This stub raises the callback for every record it adds. Unity raises it when it
            // flushes pending undo records, not on each recording call.
            willFlushUndoRecord?.Invoke();
            var group = Current;
            if (string.IsNullOrEmpty(group.Name)) group.Name = name ?? string.Empty;
            group.Records.Add(record);
            s_Redo.Clear();
        }

        public static void RecordObject(Object objectToUndo, string name)
        {
            if (objectToUndo == null) return;
            Add(new Record { Kind = Kind.Modified, Target = objectToUndo, Before = EngineBridge.TakeSnapshot(objectToUndo) }, name);
            EditorUtility.SetDirty(objectToUndo);
        }

        public static void RecordObjects(Object[] objectsToUndo, string name)
        {
            foreach (var obj in objectsToUndo ?? Array.Empty<Object>()) RecordObject(obj, name);
        }

        public static void RegisterCompleteObjectUndo(Object objectToUndo, string name) => RecordObject(objectToUndo, name);

        public static void RegisterCompleteObjectUndo(Object[] objectsToUndo, string name) => RecordObjects(objectsToUndo, name);

        /// <summary>Records a snapshot taken before a change that has already been made (SerializedObject uses it).</summary>
        internal static void RegisterSnapshot(Object target, string before, string name)
        {
            if (target == null || before == null) return;
            Add(new Record { Kind = Kind.Modified, Target = target, Before = before }, name);
        }

        public static void RegisterCreatedObjectUndo(Object objectToUndo, string name)
        {
            if (objectToUndo == null) return;
            Add(new Record { Kind = Kind.Created, Target = objectToUndo }, name);
        }

        public static void DestroyObjectImmediate(Object objectToUndo)
        {
            if (objectToUndo == null) return;
            Object copy = null;
            // A destroyed component gets no copy here, so undoing its destruction restores
            // nothing. Unity's undo puts a component destroyed this way back on its GameObject.
            if (!(objectToUndo is Component) && !AssetDatabase.Contains(objectToUndo))
            {
                copy = Object.Instantiate(objectToUndo);
                copy.name = objectToUndo.name;
                copy.hideFlags = HideFlags.HideAndDontSave;
            }
            Add(new Record { Kind = Kind.Destroyed, Target = objectToUndo, DestroyedCopy = copy }, "Destroy " + objectToUndo.name);
            Object.DestroyImmediate(objectToUndo);
        }

        public static T AddComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.AddComponent<T>();
            RegisterCreatedObjectUndo(component, "Add " + typeof(T).Name);
            return component;
        }

        public static Component AddComponent(GameObject gameObject, Type type)
        {
            var component = gameObject.AddComponent(type);
            RegisterCreatedObjectUndo(component, "Add " + type.Name);
            return component;
        }

        public static void IncrementCurrentGroup()
        {
            s_CurrentGroup++;
            s_CurrentGroupName = string.Empty;
        }

        public static int GetCurrentGroup() => s_CurrentGroup;

        public static string GetCurrentGroupName() => s_Undo.LastOrDefault(g => g.Id == s_CurrentGroup)?.Name ?? s_CurrentGroupName;

        public static void SetCurrentGroupName(string name)
        {
            s_CurrentGroupName = name ?? string.Empty;
            var last = s_Undo.LastOrDefault();
            if (last != null && last.Id == s_CurrentGroup) last.Name = s_CurrentGroupName;
        }

        /// <summary>Merges the groups from groupIndex on into one.</summary>
        public static void CollapseUndoOperations(int groupIndex)
        {
            var groups = s_Undo.Where(g => g.Id >= groupIndex).ToList();
            if (groups.Count < 2) return;
            var first = groups[0];
            foreach (var group in groups.Skip(1))
            {
                first.Records.AddRange(group.Records);
                s_Undo.Remove(group);
            }
            first.Id = s_CurrentGroup;
        }

        public static void RevertAllInCurrentGroup()
        {
            var last = s_Undo.LastOrDefault();
            if (last == null || last.Id != s_CurrentGroup) return;
            s_Undo.Remove(last);
            Revert(last);
        }

        public static void ClearAll()
        {
            s_Undo.Clear();
            s_Redo.Clear();
        }

        public static void ClearUndo(Object identifier)
        {
            foreach (var group in s_Undo.Concat(s_Redo)) group.Records.RemoveAll(r => r.Target == identifier);
        }

        public static void PerformUndo()
        {
            var group = s_Undo.LastOrDefault(g => g.Records.Count > 0);
            if (group == null) return;
            s_Undo.Remove(group);
            Revert(group);
            s_Redo.Add(group);
            IncrementCurrentGroup();
            undoRedoPerformed?.Invoke();
        }

        public static void PerformRedo()
        {
            var group = s_Redo.LastOrDefault();
            if (group == null) return;
            s_Redo.Remove(group);
            foreach (var record in group.Records)
            {
                switch (record.Kind)
                {
                    case Kind.Modified:
                        if (record.Target != null && record.After != null)
                        {
                            record.Before = EngineBridge.TakeSnapshot(record.Target);
                            EngineBridge.RestoreSnapshot(record.Target, record.After);
                            EditorUtility.SetDirty(record.Target);
                        }
                        break;
                    case Kind.Created:
                        if (record.DestroyedCopy != null)
                        {
                            var restored = Object.Instantiate(record.DestroyedCopy);
                            restored.name = record.DestroyedCopy.name;
                            record.Target = restored;
                        }
                        break;
                    case Kind.Destroyed:
                        if (record.Target != null)
                        {
                            if (!(record.Target is Component) && !AssetDatabase.Contains(record.Target))
                            {
                                record.DestroyedCopy = Object.Instantiate(record.Target);
                                record.DestroyedCopy.name = record.Target.name;
                                record.DestroyedCopy.hideFlags = HideFlags.HideAndDontSave;
                            }
                            Object.DestroyImmediate(record.Target);
                        }
                        break;
                }
            }
            s_Undo.Add(group);
            IncrementCurrentGroup();
            undoRedoPerformed?.Invoke();
        }

        static void Revert(Group group)
        {
            for (int i = group.Records.Count - 1; i >= 0; i--)
            {
                var record = group.Records[i];
                switch (record.Kind)
                {
                    case Kind.Modified:
                        if (record.Target != null)
                        {
                            record.After = EngineBridge.TakeSnapshot(record.Target);
                            EngineBridge.RestoreSnapshot(record.Target, record.Before);
                            EditorUtility.SetDirty(record.Target);
                        }
                        break;
                    case Kind.Created:
                        if (record.Target != null)
                        {
                            // A created component is destroyed here without keeping a copy, so
                            // redoing its creation does not add it back. In Unity, redo re-adds
                            // the component.
                            if (!(record.Target is Component))
                            {
                                record.DestroyedCopy = Object.Instantiate(record.Target);
                                record.DestroyedCopy.name = record.Target.name;
                                record.DestroyedCopy.hideFlags = HideFlags.HideAndDontSave;
                            }
                            Object.DestroyImmediate(record.Target);
                        }
                        break;
                    case Kind.Destroyed:
                        if (record.DestroyedCopy != null)
                        {
                            var restored = Object.Instantiate(record.DestroyedCopy);
                            restored.name = record.DestroyedCopy.name;
                            restored.hideFlags = HideFlags.None;
                            record.Target = restored;
                        }
                        break;
                }
            }
        }
    }
}
