/*
 * A plain holder for six strings describing an OPC server setup: class IDs, program IDs and names
 * for the server and the current server. The parameterless constructor sets every field to an
 * empty string instead of null. The other constructor takes the values in the same order as the
 * properties; its csidApp parameter sets ClsidApp.
 */
namespace IS.OpcServer
{
    public class ServerConfig
    {
        public string ClsidServer { get; set; }
        public string ClsidApp { get; set; }
        public string PrgidServer { get; set; }
        public string PrgidCurrServer { get; set; }
        public string NameServer { get; set; }
        public string NameCurrServer { get; set; }

        public ServerConfig()
        {
            ClsidServer = "";
            ClsidApp = "";
            PrgidServer = "";
            PrgidCurrServer = "";
            NameServer = "";
            NameCurrServer = "";
        }
        public ServerConfig(string clsidServer, string csidApp, string prgidServer, string prgidCurrServer, string nameServer, string nameCurrServer)
        {
            ClsidServer = clsidServer;
            ClsidApp = csidApp;
            PrgidServer = prgidServer;
            PrgidCurrServer = prgidCurrServer;
            NameServer = nameServer;
            NameCurrServer = nameCurrServer;
        }
    }
}
