/*
 * Queue fills the single shared PendingJob with a node and slot and registers it as drag data, so
 * each call overwrites the previous node and slot.
 */
using System;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace PropertyDrawers
{
    class PendingJob : DragDataHelper<PendingJob>
    {
        public NodeComponentElement Node;
        public int Slot = -1;
        public static void Queue(NodeComponentElement node, int slot)
        {
            PendingJob job = SingletonBase<PendingJob>.Instance();
            job.Node = node;
            job.Slot = slot;
            DragDataHelper<PendingJob>.SetDragData(job);
        }
    }
}
