/*
 * Holds an obsolescence message together with an Error flag, both fixed when it is constructed.
 */
namespace LogicToolkit.ScriptGenerator;

class ObsoleteData
{
    public readonly string Message;
    public readonly bool Error;

    public ObsoleteData(string message, bool error)
    {
        Message = message;
        Error = error;
    }
}
