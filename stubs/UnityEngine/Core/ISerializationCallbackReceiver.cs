// Stand-in for Unity's UnityEngine.ISerializationCallbackReceiver: called by the stand-in's
// serializer before it reads an object's fields and after it has written them back.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
