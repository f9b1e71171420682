// Stand-in for Unity's UnityEngine.ScaleMode: how an image fits its box.
namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }
}
