namespace LogicToolkit
{
    /// <summary>
    /// Type that implements a port for transitional.
    /// </summary>
    public abstract class TransitionalPort : Port
    {
    }
}
