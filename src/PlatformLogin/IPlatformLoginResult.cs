/*
 * Data a successful login returns: the user id and an optional autologin token.
 */
namespace PlatformLogin
{
    public interface IPlatformLoginResult
    {
        string UserId { get; }
        string AutologinToken { get; }
    }
}
