/*
 * Sends strings over a named pipe to a receiver that hands each string into a blocking queue. It
 * also checks that a name is held by only one receiver and that sending fails without one. Each
 * test uses a GUID as the pipe name, so runs cannot collide.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class NamedPipeTests
    {
        [Fact]
        public void SentStringsReachTheReceiverOneAfterAnother()
        {
            var pipeName = Guid.NewGuid().ToString();
            var received = new BlockingCollection<string>();
            using (new NamedPipeStringReceiver(pipeName, received.Add))
            {
                // The first string holds quotes, backslashes, a space and CRLF, and all of these
                // must arrive unchanged.
                foreach (var text in new[] { "\"C:\\a b.txt\"\r\n\"c.witscout\"", "second" })
                {
                    Assert.True(NamedPipeStringSender.SendString(pipeName, text, 3000));
                    Assert.True(received.TryTake(out var actual, 5000));
                    Assert.Equal(text, actual);
                }
            }
        }

        [Fact]
        public void PipeNameIsOwnedByOneReceiverAndSendingWithoutOneFails()
        {
            var pipeName = Guid.NewGuid().ToString();
            // With no receiver, the send gives up after 200 ms and reports false.
            Assert.False(NamedPipeStringSender.SendString(pipeName, "x", 200));
            using (new NamedPipeStringReceiver(pipeName, _ => { }))
                Assert.Throws<IOException>(() => new NamedPipeStringReceiver(pipeName, _ => { }));
        }
    }
}
