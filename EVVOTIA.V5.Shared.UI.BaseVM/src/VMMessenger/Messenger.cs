using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger
{
    /// <summary>
    /// Passes messages between view models: each registered action of a message type gets the
    /// message, in the order registered, on the sender's thread.
    /// </summary>
    public class Messenger
    {
        private readonly Dictionary<MessageTypes, List<Action<Message>>> _actions = new Dictionary<MessageTypes, List<Action<Message>>>();

        public void Register(MessageTypes messageType, Action<Message> action)
        {
            lock (_actions)
            {
                List<Action<Message>> actions;
                if (!_actions.TryGetValue(messageType, out actions))
                {
                    _actions[messageType] = actions = new List<Action<Message>>();
                }
                actions.Add(action);
            }
        }

        /// <summary>
        /// Hands the payload to every action registered for the message type; NotRegistered when
        /// there is none.
        /// </summary>
        public NotificationResult NotifyColleagues(MessageTypes messageType, object payload)
        {
            Action<Message>[] actions;
            lock (_actions)
            {
                List<Action<Message>> registered;
                if (!_actions.TryGetValue(messageType, out registered) || registered.Count == 0)
                {
                    return NotificationResult.NotRegistered;
                }
                actions = registered.ToArray();
            }

            var message = new Message(messageType, payload);
            foreach (var action in actions)
            {
                action(message);
            }
            return NotificationResult.Delivered;
        }
    }
}
