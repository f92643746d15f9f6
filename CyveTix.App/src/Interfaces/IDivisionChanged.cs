namespace CyveTix.App.Interfaces
{
    /// <summary>
    /// Sender of the "DivisionChanged" message, sent after the user switched company.
    /// </summary>
    public interface IDivisionChanged
    {
    }
}
