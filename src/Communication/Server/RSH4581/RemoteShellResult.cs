namespace Communication.Server.RSH4581
{
    public class RemoteShellResult
    {
        public string Content;

        public bool SessionTerminated;

    } // end class
}
