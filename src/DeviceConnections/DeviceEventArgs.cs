using System;

namespace DeviceConnections
{
    /// <summary>
    /// A terminal failed an operation: which terminal, when, and the error text
    /// </summary>
    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string errorString)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Date = date;
            ErrorString = errorString;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime Date { get; }
        public string ErrorString { get; }
    }

    /// <summary>
    /// A card was read on a terminal
    /// </summary>
    public class RFIDCardVerifyEventArgs : EventArgs
    {
        public RFIDCardVerifyEventArgs(string idDevice, string name, string ip, uint card, uint dataIndex)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Card = card;
            DataIndex = dataIndex;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public uint Card { get; }
        public uint DataIndex { get; }
    }

    /// <summary>
    /// A finger was scanned on a terminal for enrolment
    /// </summary>
    public class EnrollFingerUSBEventArgs : EventArgs
    {
        public EnrollFingerUSBEventArgs(string idDevice, string name, DateTime date, byte[] templates)
        {
            IdDevice = idDevice;
            Name = name;
            Date = date;
            Templates = templates;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public DateTime Date { get; }
        public byte[] Templates { get; }
    }
}
