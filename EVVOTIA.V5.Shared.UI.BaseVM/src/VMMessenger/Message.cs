namespace EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger
{
    /// <summary>
    /// A message of one type with its payload; the receivers mark how far they handled it.
    /// </summary>
    public class Message
    {
        public Message(MessageTypes messageType, object payload)
        {
            MessageType = messageType;
            Payload = payload;
        }

        public MessageTypes MessageType { get; private set; }

        public object Payload { get; private set; }

        public MessageHandledStatus HandledStatus { get; set; }
    }

    public enum MessageHandledStatus
    {
        NotHandled,
        Todo,
        HandledCannotProcess,
        Complete
    }
}
