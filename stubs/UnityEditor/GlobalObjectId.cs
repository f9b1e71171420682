// Stand-in for Unity's UnityEditor.GUID and GlobalObjectId: an asset's GUID (32 hex digits) and an id
// for any object that survives reloads: "GlobalObjectId_V1-<type>-<guid>-<localId>-0", where assets
// have type 3 (their GUID and their place in the asset file) and other objects type 2 (their
// instance id, valid for this session).
using System;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [Serializable]
    public struct GUID : IComparable, IComparable<GUID>, IEquatable<GUID>
    {
        [SerializeField] string m_Value;

        public GUID(string hexRepresentation)
        {
            m_Value = IsHex32(hexRepresentation) ? hexRepresentation.ToLowerInvariant() : null;
        }

        static bool IsHex32(string s)
        {
            if (s == null || s.Length != 32) return false;
            foreach (var c in s) if (!Uri.IsHexDigit(c)) return false;
            return true;
        }

        public bool Empty() => m_Value == null || m_Value.Trim('0').Length == 0;

        public static bool TryParse(string hex, out GUID result)
        {
            result = new GUID(hex);
            return IsHex32(hex);
        }

        public static GUID Generate() => new GUID(Guid.NewGuid().ToString("N"));

        public override string ToString() => m_Value ?? new string('0', 32);

        public bool Equals(GUID other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is GUID other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public int CompareTo(GUID other) => string.CompareOrdinal(ToString(), other.ToString());
        public int CompareTo(object obj) => obj is GUID other ? CompareTo(other) : 1;
        public static bool operator ==(GUID x, GUID y) => x.Equals(y);
        public static bool operator !=(GUID x, GUID y) => !x.Equals(y);
    }

    public struct GlobalObjectId : IEquatable<GlobalObjectId>, IComparable<GlobalObjectId>
    {
        int m_IdentifierType;
        GUID m_AssetGUID;
        ulong m_TargetObjectId;
        ulong m_TargetPrefabId;

        public int identifierType => m_IdentifierType;

        public GUID assetGUID => m_AssetGUID;

        public ulong targetObjectId => m_TargetObjectId;

        public ulong targetPrefabId => m_TargetPrefabId;

        public override string ToString() =>
            "GlobalObjectId_V1-" + m_IdentifierType.ToString(CultureInfo.InvariantCulture) + "-" + m_AssetGUID + "-" +
            m_TargetObjectId.ToString(CultureInfo.InvariantCulture) + "-" + m_TargetPrefabId.ToString(CultureInfo.InvariantCulture);

        public static GlobalObjectId GetGlobalObjectIdSlow(Object targetObject)
        {
            var id = new GlobalObjectId();
            if (targetObject == null) return id;
            if (AssetDatabase.TryGetGUIDAndLocalFileIdentifier(targetObject, out var guid, out var localId))
            {
                id.m_IdentifierType = 3;
                id.m_AssetGUID = new GUID(guid);
                id.m_TargetObjectId = (ulong)localId;
            }
            else
            {
                id.m_IdentifierType = 2;
                // Unity names a scene object by identifier type 2 with its scene's GUID and its
                // file id; here the GUID stays empty and the instance id is used, so the id holds
                // only for this session.
                id.m_TargetObjectId = unchecked((ulong)(long)targetObject.GetInstanceID());
            }
            return id;
        }

        public static GlobalObjectId GetGlobalObjectIdSlow(int instanceId) => GetGlobalObjectIdSlow(EditorUtility.InstanceIDToObject(instanceId));

        public static bool TryParse(string stringValue, out GlobalObjectId id)
        {
            id = new GlobalObjectId();
            if (string.IsNullOrEmpty(stringValue)) return false;
            var parts = stringValue.Split('-');
            if (parts.Length != 5 || parts[0] != "GlobalObjectId_V1") return false;
            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var type)) return false;
            if (!GUID.TryParse(parts[2], out var guid)) return false;
            if (!ulong.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var objectId)) return false;
            if (!ulong.TryParse(parts[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out var prefabId)) return false;
            id.m_IdentifierType = type;
            id.m_AssetGUID = guid;
            id.m_TargetObjectId = objectId;
            id.m_TargetPrefabId = prefabId;
            return true;
        }

        public static Object GlobalObjectIdentifierToObjectSlow(GlobalObjectId id)
        {
            switch (id.m_IdentifierType)
            {
                case 2:
                    return EditorUtility.InstanceIDToObject(unchecked((int)(long)id.m_TargetObjectId));
                case 1:
                case 3:
                {
                    var path = AssetDatabase.GUIDToAssetPath(id.m_AssetGUID.ToString());
                    if (string.IsNullOrEmpty(path)) return null;
                    var objects = AssetDatabase.LoadAllAssetsAtPath(path);
                    var index = (long)id.m_TargetObjectId - 1;
                    return index >= 0 && index < objects.Length ? objects[index] : null;
                }
            }
            return null;
        }

        public static int GlobalObjectIdentifierToInstanceIDSlow(GlobalObjectId id)
        {
            var obj = GlobalObjectIdentifierToObjectSlow(id);
            return obj != null ? obj.GetInstanceID() : 0;
        }

        public bool Equals(GlobalObjectId other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is GlobalObjectId other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public int CompareTo(GlobalObjectId other) => string.CompareOrdinal(ToString(), other.ToString());
    }
}
