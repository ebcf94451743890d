/*
 * xUnit tests of Proxy's stable Id, the text of its Event and its error reporting. The assembly
 * attribute turns off parallel runs across every test class in the assembly, so proxies and the
 * shared environment variable are never used by two tests at once.
 */
using System;
using CylaRix.Proxies;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CylaRix.Tests
{
    public class ProxyTests
    {
        [Fact]
        public void IdIsTheSameFromTwoProxies()
        {
            using (Proxy first = new Proxy())
            using (Proxy second = new Proxy())
            {
                Assert.False(string.IsNullOrEmpty(first.Id));
                Assert.Equal(first.Id, second.Id);
            }
        }

        [Fact]
        public void StartAndStopTellOfThemselvesInEvent()
        {
            using (Proxy proxy = new Proxy())
            {
                proxy.Start("vid-1234");
                Assert.Contains("vid-1234", proxy.Event);
                proxy.Stop();
                Assert.Contains("stopped", proxy.Event);
            }
        }

        [Fact]
        public void StopWithNothingRunningThrowsWithErrorText()
        {
            using (Proxy proxy = new Proxy())
            {
                // Assert.Throws<Exception> passes only for exactly Exception, not a subclass, and
                // the Error text must also appear in the message.
                Exception error = Assert.Throws<Exception>(() => proxy.Stop());
                Assert.Equal("proxy is not running", proxy.Error);
                Assert.Contains(proxy.Error, error.Message);
            }
        }

        [Fact]
        public void StartWithEmptyVidThrowsBeforeAnyNativeCall()
        {
            using (Proxy proxy = new Proxy())
            {
                // Error is read before and after, so an empty vid must be rejected without
                // changing Error.
                string error = proxy.Error;
                Assert.Throws<ArgumentException>(() => proxy.Start(""));
                Assert.Equal(error, proxy.Error);
            }
        }
    }
}
