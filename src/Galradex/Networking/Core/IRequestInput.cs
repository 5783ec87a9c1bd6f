namespace Galradex.Networking.Core
{
    /// <summary>
    /// Marks the data a request's Init takes; each request casts it to its own input type.
    /// </summary>
    public interface IRequestInput
    {
    }
}
