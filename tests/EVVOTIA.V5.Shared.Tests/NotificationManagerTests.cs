/*
 * Tests how notification codes become text. Parameters are filled into the message for a code, and
 * every NotificationCodes value must have a text other than the fallback "Message " plus the
 * number.
 */
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Messaging.Interface;
using EVVOTIA.V5.Shared.Messaging.MessageCodes;
using Xunit;

namespace EVVOTIA.V5.Shared.Tests
{
    public class NotificationManagerTests
    {
        [Fact]
        public void MessageTextHasItsParametersFilledIn()
        {
            INotificationManager manager = new NotificationManager(null);

            // A missing parameter leaves an empty gap, a null culture still gives text, and a code
            // without a text gives the fallback.
            Assert.Equal("The licensed project Reports expires in 5 days.", manager.GetNotificationText(61138, "en-GB", "Reports", 5));
            Assert.Equal("The database  is not available.", manager.GetNotificationText(61045, "en-GB"));
            Assert.Equal("V5 has been reset.", manager.GetNotificationText(52500, null, null));
            Assert.Equal("Message 1", manager.GetNotificationText(1, "en-GB"));
        }

        [Fact]
        public void EveryNamedCodeHasAText()
        {
            var manager = new NotificationManager();

            foreach (NotificationCodes code in System.Enum.GetValues(typeof(NotificationCodes)))
            {
                Assert.NotEqual("Message " + (int)code, manager.GetNotificationText((int)code, "en-GB"));
            }
        }
    }
}
