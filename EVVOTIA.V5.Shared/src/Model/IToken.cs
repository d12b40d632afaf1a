/*
 * Contract exposing an access token string, its token type and an integer expiry.
 */
namespace EVVOTIA.V5.Shared.Model
{
    public interface IToken
    {
        string AccessToken { get; set; }
        string TokenType { get; set; }

        int ExpiresIn { get; set; }
    }
}
