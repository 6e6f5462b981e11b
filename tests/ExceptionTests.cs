using System.Reflection;
using Zalbefen.Components.ExceptionHandler;

namespace Zalbefen.Tests
{
    /// <summary>
    /// Log itself can't run under Mono: its last fall-back shows WPF's MessageBox, which Mono
    /// can't load.
    /// </summary>
    public class ExceptionTests
    {
        private sealed class Handler : ExceptionHandlerService
        {
        }

        [Fact]
        public void TheReportHoldsInnerAggregateAndLoaderExceptions()
        {
            var ex = new InvalidOperationException("outer", new AggregateException(new Exception("first"), new ReflectionTypeLoadException(new Type[0], new Exception[] { new Exception("loader") })));
            ex.Data["order"] = 7;

            var report = new Handler().GenerateMessage(ex);

            foreach (var part in new[] { "Message: outer", "Message: first", "Message: loader", "order: 7", "Type: System.AggregateException", "Zalbefen Information:" })
                Assert.Contains(part, report);
        }
    }
}
