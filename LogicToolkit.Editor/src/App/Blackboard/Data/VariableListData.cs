/*
 * Serializable holder for a list of blackboard entries; the constructor starts the list empty
 * rather than null.
 */
namespace App.Blackboard.Data
{
    [System.Serializable]
    internal class VariableListData
    {
        public System.Collections.Generic.List<Internal.BlackboardEntry> VariableList;

        public VariableListData ()
        {
            VariableList = new System.Collections.Generic.List<Internal.BlackboardEntry>();
        }
    }
}
