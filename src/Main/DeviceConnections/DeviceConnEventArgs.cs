/*
 * Carries the data of the three notifications that DeviceConnection offers to the host: a failed
 * call, a user's punch and an InBio trigger. Each class fills every property once in its
 * constructor, and the setters are private, so a handler can read the values but cannot change
 * them.
 */
using System;

namespace DeviceConnections
{
    // A device call that failed.
    public class DeviceConnErrorEventArgs : EventArgs
    {
        /// <summary>
        /// dateTime is whatever moment the raiser passes; Program prints it to the second.
        /// </summary>
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime dateTime, string message)
        {
            this.IdDevice = idDevice;
            this.Name = name;
            this.Ip = ip;
            this.DateTime = dateTime;
            this.Message = message;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
        public string Ip { get; private set; }
        public DateTime DateTime { get; private set; }
        public string Message { get; private set; }
    }

    // A user's punch on a device.
    public class DeviceConnVerifyEventArgs : EventArgs
    {
        /// <summary>
        /// Besides the device's id, name and address, a punch carries the enroll number, the verify
        /// mode, the time, the event type, a work code, the door, a code and the reader; Program
        /// prints all of them except WorkCode and Code.
        /// </summary>
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int enrollNumber, int verifyMode, DateTime dateTime, int eventType, string workCode,
                                         string doorName, int code, int readerNumber)
        {
            this.IdDevice = idDevice;
            this.Name = name;
            this.Ip = ip;
            this.EnrollNumber = enrollNumber;
            this.VerifyMode = verifyMode;
            this.DateTime = dateTime;
            this.EventType = eventType;
            this.WorkCode = workCode;
            this.DoorName = doorName;
            this.Code = code;
            this.ReaderNumber = readerNumber;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
        public string Ip { get; private set; }
        public int EnrollNumber { get; private set; }
        public int VerifyMode { get; private set; }
        public DateTime DateTime { get; private set; }
        public int EventType { get; private set; }
        public string WorkCode { get; private set; }
        public string DoorName { get; private set; }
        public int Code { get; private set; }
        public int ReaderNumber { get; private set; }
    }

    // The trigger event of an InBio, for all the InBios of its zone.
    public class InbioEventTriggerEventArgs : EventArgs
    {
        /// <summary>
        /// Holds only the identity of the device, with no time or door.
        /// </summary>
        public InbioEventTriggerEventArgs(string idDevice, string name)
        {
            this.IdDevice = idDevice;
            this.Name = name;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
    }
}
