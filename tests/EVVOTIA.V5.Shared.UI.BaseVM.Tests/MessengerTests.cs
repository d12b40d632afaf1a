/*
 * Checks that Messenger delivers a payload sent under MSG_DBCHANGE to a receiver registered under
 * MSG_DATABASECHANGE. A message nobody registered for is reported as NotRegistered and delivers
 * nothing.
 */
using System.Collections.Generic;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using Xunit;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Tests
{
    public class MessengerTests
    {
        [Fact]
        public void MessagesReachTheReceiversRegisteredUnderTheNameTheSenderUses()
        {
            var messenger = new Messenger();
            var received = new List<object>();
            messenger.Register(MessageTypes.MSG_DATABASECHANGE, m => received.Add(m.Payload));

            Assert.Equal(NotificationResult.Delivered, messenger.NotifyColleagues(MessageTypes.MSG_DBCHANGE, "list"));
            Assert.Equal(NotificationResult.NotRegistered, messenger.NotifyColleagues(MessageTypes.MSG_DBQUICKUPDATE, "update"));
            Assert.Equal(new object[] { "list" }, received);
        }
    }
}
