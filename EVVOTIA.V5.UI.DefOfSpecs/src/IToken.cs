/*
 * Describes a token with a settable access value, type and integer expiry.
 */
namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public interface IToken
    {
        string AccessToken { get; set; }
        string TokenType { get; set; }
        int ExpiresIn { get; set; }
    }
}
