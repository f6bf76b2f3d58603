namespace Client.Core.DataAccessLayer
{
    /// <summary>
    /// Base of the rows a form can be transferred to (Employee, Group).
    /// </summary>
    public abstract class Entity
    {
    }
}
