namespace EVVOTIA.V5.V5Monitor.Service.Models
{
    public interface IToken
    {
        string AccessToken { get; set; }
        string TokenType { get; set; }

        int ExpiresIn { get; set; }
    }
}
