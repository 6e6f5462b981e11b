using System.Collections.Generic;
using Zalbefen;

namespace Zalbefen.Tests
{
    public class MessageBusTests
    {
        [Fact]
        public void DefaultBusDeliversByTypeAndNamedMessagesOnlyToTheirName()
        {
            var bus = MessageBus.Create("tests.default");
            var strings = new List<string>();
            var named = new List<string>();
            using (bus.Listen<string>().Subscribe(strings.Add))
            using (bus.Listen<string>("a").Subscribe(named.Add))
            {
                bus.Send("plain");
                bus.Send("a", "for a");
                bus.Send("b", "for b");
                bus.Send("a", 42);
            }

            Assert.Equal(new[] { "plain" }, strings);
            Assert.Equal(new[] { "for a" }, named);
        }
    }
}
