namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Marks the payload types a resource change can be read as.
    /// </summary>
    public interface IResourceChangeDetail
    {
    }
}
