/*
 * Runs the shared job tests in server mode, where NoCard is "-1". Adds the server-mode cases:
 * connecting starts the server, the connection check, user deletion, restart, configuration and
 * system info. A fresh server in the first test shows what ConnectEthernet does to a server not
 * yet started.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace SupremaDeviceConnector.Tests
{
    /// <summary>
    /// supremaMode 1: the connector hands each call on to its SupremaServer with the terminal's ip
    /// </summary>
    public class ServerModeTests : ConnectorJobTests
    {
        /// <summary>
        /// Each test instance gets its own server, so no server state is shared between tests.
        /// </summary>
        public ServerModeTests() : base(new SupremaServer.SupremaServer())
        {
        }

        protected override string NoCard
        {
            get { return "-1"; }
        }

        [Fact]
        public void ConnectEthernetStartsTheServerAndCheckConnectionFindsTheTerminal()
        {
            SupremaServer.SupremaServer server = new SupremaServer.SupremaServer();
            SupremaDeviceConnector connector = Terminals.Connector(_terminal.Ip, server);
            List<string> connected = new List<string>();
            connector.OnConnectedDevice += (sender, idDevice) => connected.Add(idDevice);

            Assert.True(connector.ConnectEthernet());
            // Connecting through a server that is not started sets its startServer flag.
            Assert.True(server.startServer);
            Assert.Equal(new[] { "7" }, connected);
            Assert.True(connector.CheckConnection());
            // The same server finds no terminal at an unused address, so the check is per address.
            Assert.False(Terminals.Connector(Terminals.NewAddress(), server).CheckConnection());
        }

        [Fact]
        public void DeleteEnrollDataRemovesTheUser()
        {
            Assert.True(_connector.SetCompleteUserInfo(1, "Ana", 1234, true, 1, 1001u, 1, Terminals.Fingers(1, 10), 11, null));
            Assert.True(_connector.SetCompleteUserInfo(2, "Rui", -1, false, 0, 1002u, 1, Terminals.Fingers(1, 20), 12, null));

            Assert.True(_connector.DeleteEnrollData(1, 0));
            // Only user 2 remains; EnrollNumber comes back as a uint.
            Assert.Equal(new object[] { 2u }, _connector.GetAllUserInfo().Rows.Cast<DataRow>().Select(u => u["EnrollNumber"]));
        }

        [Fact]
        public void RestartReachesTheTerminal()
        {
            Assert.True(_connector.Restart());
            // One Restart reaches the terminal exactly once.
            Assert.Equal(1, _terminal.Restarts);
        }

        [Fact]
        public void ConfigurationsAndSystemInfoAreTheTerminals()
        {
            Assert.True(_connector.SetConfigurations(false, true, true, "192.0.2.20", "192.0.2.1", "255.255.255.0", "192.0.2.5", "1480"));
            // ReadConfig gives back each value passed to SetConfigurations in the same order,
            // joined by ';'.
            Assert.Equal("False;True;True;192.0.2.20;192.0.2.1;255.255.255.0;192.0.2.5;1480", _connector.ReadConfig());
            // The system info is the device id and firmware joined by ';'.
            Assert.Equal(Terminals.DeviceId + ";" + Terminals.Firmware, _connector.ReadSystemInfo());
        }
    }
}
