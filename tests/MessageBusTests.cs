/*
 * Tests the static MessageBus. It covers routing by message type and by name on the default bus,
 * named buses that are separate from the default and created once, and a bus with a replay buffer.
 */
using System.Collections.Generic;

namespace Zalbefen.Tests
{
    public class MessageBusTests
    {
        [Fact]
        public void DefaultBusDeliversByTypeAndNamedMessagesOnlyToTheirName()
        {
            var strings = new List<string>();
            var named = new List<string>();
            using (MessageBus.Listen<string>().Subscribe(strings.Add))
            using (MessageBus.Listen<string>("tests.a").Subscribe(named.Add))
            {
                MessageBus.Send("plain");
                // Named sends reach only listeners of that name, and the int sent to tests.a
                // reaches neither string listener.
                MessageBus.Send("tests.a", "for a");
                MessageBus.Send("tests.b", "for b");
                MessageBus.Send("tests.a", 42);
            }

            Assert.Equal(new[] { "plain" }, strings);
            Assert.Equal(new[] { "for a" }, named);
        }

        [Fact]
        public void NamedBussesAreSeparateAndCreatedOnce()
        {
            var received = new List<int>();
            var bus = MessageBus.ByName("tests.named");
            using (bus.Listen<int>().Subscribe(received.Add))
            {
                MessageBus.ByName("tests.named").Send(1);
                MessageBus.Send(2);
            }

            Assert.Same(MessageBus.Default, MessageBus.ByName(null));
            Assert.Equal(new[] { 1 }, received);
            // ByName above already created this bus, so creating it again with a buffer size
            // throws.
            Assert.Throws<InvalidOperationException>(() => MessageBus.Create("tests.named", 5));
        }

        [Fact]
        public void BufferedBusReplaysTheLastMessagesToLateListeners()
        {
            // With a buffer of two, a late listener first receives 2 and 3 and then the live 4.
            var bus = MessageBus.Create("tests.buffered", 2);
            bus.Send(1);
            bus.Send(2);
            bus.Send(3);

            var received = new List<int>();
            using (bus.Listen<int>().Subscribe(received.Add))
                bus.Send(4);

            Assert.Equal(new[] { 2, 3, 4 }, received);
        }
    }
}
