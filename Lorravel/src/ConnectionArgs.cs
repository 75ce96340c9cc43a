namespace Lorravel
{
    /// <summary>
    /// The server, port, login and password the login window connects with.
    /// </summary>
    public class ConnectionArgs
    {
        public string ServerIP { get; set; }
        public string ServerPort { get; set; }
        public string SelectedLogin { get; set; }
        public string Password { get; set; }
        public string ServerHostName { get; set; }
    }
}
