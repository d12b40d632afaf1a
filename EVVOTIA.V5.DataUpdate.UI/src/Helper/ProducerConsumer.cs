/*
 * Wraps a BlockingCollection bounded at 100 messages. Produce blocks while it is full, and Consume
 * blocks until a message arrives. After CompleteAdding, once the collection is empty, Take throws;
 * Consume logs that and returns null, so callers must treat null as the end.
 */
using System;
using System.Collections.Concurrent; // BlockingCollection
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    public class ProducerConsumer
    {
        public BlockingCollection<Message> dataItems = new BlockingCollection<Message>(100);

        public ProducerConsumer()
        {

        }

        public void Produce(Message data)
        {
            dataItems.Add(data);
        }


        public Message Consume()
        {
            Message msg = null;
            try
            {
                msg = dataItems.Take();
            }
            catch (InvalidOperationException ex)
            {
                // IOE means that CompleteAdding was called before we got here 
                App.Logger.Info("ProducerConsumer.Consume() throws an exception. " + ex.Message);
            }
            return msg;

        }
    }
}
