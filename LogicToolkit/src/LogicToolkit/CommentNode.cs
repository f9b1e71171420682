/*
 * A layout-only node that holds free comment text; its static members supply the serialized field
 * name and a StringTable key.
 */
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][AssetGuid("")]
    internal sealed class CommentNode : OrganizeNodeBase
    {
        [SerializeField]
        private string _Comment;
        internal static string CommentPropertyName => nameof(_Comment);

        internal static string CommentTextKey()
        {
            return StringTable.GetString33();
        }
    }
}
