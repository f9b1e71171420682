/*
 * Stores a position-and-scale state per object and reference id. Objects whose GlobalObjectId is
 * usable are keyed by the string form of that id plus the reference id; all others are keyed by
 * their instance reference in a local map. When a scene is saved, local entries whose objects now
 * yield a usable global id are copied into the global map, and the local map is then cleared.
 */
using System.Collections.Generic;
using Metadata;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LogicToolkit.Editors
{
    internal class TransformCache : ScriptableSingleton<TransformCache>
    {
        /// <summary>
        /// Both maps are serialized fields of the singleton, so Unity serializes them with it.
        /// </summary>
        [SerializeField]
        private SerializableDictionary<ObjectReference, TransformState> _GlobalTransforms = new SerializableDictionary<ObjectReference, TransformState>();
        [SerializeField]
        private SerializableDictionary<InstanceReference, TransformState> _LocalTransforms = new SerializableDictionary<InstanceReference, TransformState>();

        private void OnEnable()
        {
            EditorSceneManager.sceneSaved += OnSceneSaved;
        }

        private void OnDisable()
        {
            EditorSceneManager.sceneSaved -= OnSceneSaved;
        }

        /// <summary>
        /// Entries that still lack a usable global id at save time are not copied and are lost when
        /// the local map is cleared.
        /// </summary>
        private void OnSceneSaved(Scene scene)
        {
            foreach (KeyValuePair<InstanceReference, TransformState> localTransform in _LocalTransforms)
            {
                GlobalObjectId assetGUID = GlobalObjectId.GetGlobalObjectIdSlow(localTransform.Key.InstanceId);
                if (assetGUID.identifierType == 0 || assetGUID.assetGUID.Empty())
                    continue;
                ObjectReference globalKey = new ObjectReference(assetGUID.ToString(), localTransform.Key.RefId);
                _GlobalTransforms[globalKey] = localTransform.Value;
            }
            _LocalTransforms.Clear();
        }

        /// <summary>
        /// Chooses the map by the same test SetTransform uses, so reading back a key that was set
        /// for the same object finds the stored value; returns false when the key is absent.
        /// </summary>
        public bool TryGetTransform(InstanceReference key, out TransformState value)
        {
            GlobalObjectId assetGUID = GlobalObjectId.GetGlobalObjectIdSlow(key.InstanceId);
            if (assetGUID.identifierType == 0 || assetGUID.assetGUID.Empty())
            {
                return _LocalTransforms.TryGetValue(key, out value);
            }
            else
            {
                ObjectReference globalKey = new ObjectReference(assetGUID.ToString(), key.RefId);
                return _GlobalTransforms.TryGetValue(globalKey, out value);
            }
        }
        
        /// <summary>
        /// When the object yields no usable global id (identifier type 0 or an empty asset GUID),
        /// the state goes to the local map under the instance reference.
        /// </summary>
        public void SetTransform(InstanceReference key, TransformState value)
        {
            GlobalObjectId assetGUID = GlobalObjectId.GetGlobalObjectIdSlow(key.InstanceId);
            if (assetGUID.identifierType == 0 || assetGUID.assetGUID.Empty())
            {
                _LocalTransforms[key] = value;
            }
            else
            {
                ObjectReference globalKey = new ObjectReference(assetGUID.ToString(), key.RefId);
                _GlobalTransforms[globalKey] = value;
            }
        }
    }
}
