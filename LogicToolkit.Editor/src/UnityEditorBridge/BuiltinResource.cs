namespace LogicToolkit.UnityEditorBridge
{
    /// <summary>
    /// One object of the editor's built-in resources: its instance id and name.
    /// </summary>
    public class BuiltinResource
    {
        public int m_InstanceID;

        public string m_Name;
    }
}
