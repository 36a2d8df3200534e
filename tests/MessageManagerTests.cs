/*
 * Tests the message bus on its own: observers of one ID run in the order added, removing one
 * leaves the rest, and the empty ID delivers nothing.
 */
using System.Collections.Generic;
using Xunit;

namespace Dorderel.Tests
{
    public class MessageManagerTests
    {
        [Fact]
        public void ObserversOfOneIdRunInOrderUntilRemovedAndAnEmptyIdPostsNothing()
        {
            var bus = new MessageManager();
            var calls = new List<string>();
            MessageObserver first = message => calls.Add("first " + message.data["n"]);
            MessageObserver second = message => calls.Add("second " + message.data["n"]);
            bus.AddObserver("Test", first);
            bus.AddObserver("Test", second);
            // Registered under the empty ID, so the last post must not reach it and no third entry
            // appears.
            bus.AddObserver("", first);

            bus.PostNotification("Test", null, new Dictionary<string, object> { { "n", 1 } });
            bus.RemoveObserver("Test", first);
            bus.PostNotification("Test", null, new Dictionary<string, object> { { "n", 2 } });
            bus.PostNotification("");

            Assert.Equal(new[] { "first 1", "second 1", "second 2" }, calls);
        }
    }
}
