/// <summary>
/// A system that DependencyManager registers and resolves by its interface type.
/// </summary>
public interface ISystem
{
}
