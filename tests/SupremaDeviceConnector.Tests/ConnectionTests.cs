/*
 * Checks connecting and disconnecting over Ethernet in direct mode, where no server is passed to
 * Terminals.Connector. Each connector reports itself with the id "7" that Terminals.Connector
 * gives it. A connect fails both at an address where no terminal listens and at a real terminal
 * whose serial number differs from the connector's.
 */
using System.Collections.Generic;
using SupremaServer;
using Xunit;

namespace SupremaDeviceConnector.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectEthernetAndDisconnectRaiseTheirNotifications()
        {
            Terminal terminal = Terminals.New();
            SupremaDeviceConnector connector = Terminals.Connector(terminal.Ip);
            List<string> raised = new List<string>();
            // The handlers record every notification in order, so the final assertion also checks
            // that connect is raised before disconnect.
            connector.OnConnectedDevice += (sender, idDevice) => raised.Add("connected " + idDevice);
            connector.OnDisconnectedDevice += (sender, idDevice) => raised.Add("disconnected " + idDevice);

            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.Disconnect());

            Assert.Equal(new[] { "connected 7", "disconnected 7" }, raised);
        }

        [Fact]
        public void ConnectEthernetFailsWhereNoTerminalOrAnotherAnswers()
        {
            Terminal terminal = Terminals.New();
            SupremaDeviceConnector nowhere = Terminals.Connector(Terminals.NewAddress());
            List<string> errors = new List<string>();
            // Only the connector at the empty address has this handler, so the single expected
            // error comes from it.
            nowhere.OnErrorConnectingDevice += (sender, e) => errors.Add(e.IdDevice + " " + e.Ip + " " + e.ErrorString);

            // The address is right, but serial 1 does not match Terminals.DeviceId, so the connect
            // is refused.
            SupremaDeviceConnector another = Terminals.Connector(terminal.Ip, serialNumber: 1);
            Assert.False(nowhere.ConnectEthernet());
            Assert.False(another.ConnectEthernet());
            // With no connection, FirmwareVersion gives an empty string rather than throwing.
            Assert.Equal(string.Empty, another.FirmwareVersion());

            Assert.Single(errors);
            Assert.EndsWith(" Error connecting ethernet", errors[0]);
        }
    }
}
