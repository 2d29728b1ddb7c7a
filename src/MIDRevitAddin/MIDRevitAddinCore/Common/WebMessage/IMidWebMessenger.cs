/*
 * Contract for posting a message as JSON, reporting a register name, and tracking a registered or
 * connected status.
 */
using MIDRevitAddinCore.Common.WebMessage;

namespace MIDRevitAddinCore.Common.WebMessage
{
    internal interface IMidWebMessenger
    {
        void PostWebMessageAsJson(object message);
        string GetMessageRegisterName();
        MessengerStatus Status { get; set; }
    }

    internal enum MessengerStatus
    {
        REGISTERED,
        CONNECTED,
    }
}
