/*
 * Exposes a read-only identifier whose type each implementer chooses.
 */
namespace Galradex.Login
{
    /// <summary>
    /// Covariant T lets an IIdentifiable&lt;string&gt; be used as an IIdentifiable&lt;object&gt;.
    /// </summary>
    public interface IIdentifiable<out T>
    {
        T Id { get; }
    }
}
