using System;
using System.Data;
using SupremaServer;

namespace SupremaExample
{
    /// <summary>
    /// Drives a stand-in terminal through the connector: direct mode, or server mode with the argument "server"
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Only an exact first argument of "server" selects server mode; no argument, or any
            // other text, runs direct mode.
            bool serverMode = args.Length > 0 && args[0] == "server";
            Terminal terminal = new Terminal("127.0.0.1", 1471, 542100001, "1.5.2");
            SupremaServer.SupremaServer server = serverMode ? new SupremaServer.SupremaServer() : null;
            SupremaDeviceConnector.SupremaDeviceConnector connector = new SupremaDeviceConnector.SupremaDeviceConnector(
                "1", "Entrance", "Hall", terminal.DeviceId, terminal.Ip, terminal.Port, 0, serverMode ? 1 : 0, server,
                true, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, false);
            // The handlers are attached before ConnectEthernet so that the result of that
            // connection gets printed.
            connector.OnConnectedDevice += (sender, idDevice) => Console.WriteLine("Connected terminal " + idDevice + (serverMode ? " through the server" : ""));
            connector.OnErrorConnectingDevice += (sender, e) => Console.WriteLine("Error: " + e.ErrorString);

            connector.ConnectEthernet();
            connector.SetDeviceTime(-99);
            connector.SetCompleteUserInfo(1, "Ana", 1234, true, 0, 1001u, 1, new byte[768], 1, null);
            // This user's template buffer is twice the 768 bytes given to the first user.
            connector.SetCompleteUserInfo(2, "Rui", 5678, true, 1, 1002u, 2, new byte[2 * 768], 1, null);
            terminal.Punch(1, 0);
            terminal.Punch(2, 1);

            foreach (DataRow user in connector.GetAllUserInfo().Rows)
            {
                // Fingers holds a nested DataTable for each user, so the cast is needed to count
                // its rows.
                Console.WriteLine("User " + user["EnrollNumber"] + " " + user["Name"] + ", card " + user["CardNumber"] + ", " + ((DataTable)user["Fingers"]).Rows.Count + " finger(s)");
            }
            foreach (DataRow movement in connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows)
            {
                Console.WriteLine("Movement of user " + movement["EnrollNumber"] + " at " + movement["DateTime"] + ", event " + movement["TnAEvent"]);
            }

            connector.Disconnect();
        }
    }
}
