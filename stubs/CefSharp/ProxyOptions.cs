// Stands in for CefSharp's proxy options (not served): a proxy host and port, with the credentials
// it asks for and the hosts reached without it.
namespace CefSharp
{
    public class ProxyOptions
    {
        public ProxyOptions(string ip, string port, string username, string password, string bypassList)
        {
            IP = ip;
            Port = port;
            Username = username;
            Password = password;
            BypassList = bypassList;
        }

        public string IP { get; }

        public string Port { get; }

        public string Username { get; }

        public string Password { get; }

        public string BypassList { get; }
    }
}
