/// <summary>
/// Used as Verify's type argument for the assert-only mode: the condition is not evaluated and
/// nothing is thrown.
/// </summary>
public sealed class Assertion
{
}
