/*
 * UI blocking hook that RequestWrapper calls with Block before a request starts and Unblock when
 * it errors or completes.
 */
namespace Galradex.Networking
{
    public interface IBlockUIProvider : ISystem
    {
        void Block(bool useFade);
        void Unblock(bool useFade);
    }
}
