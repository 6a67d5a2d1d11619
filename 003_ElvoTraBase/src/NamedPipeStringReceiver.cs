using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
    /// <summary>
    /// Owns the named pipe aPipeName and hands every string a <see cref="NamedPipeStringSender"/>
    /// sends to it to aOnStringReceived, called on a worker thread. Only one receiver can own a
    /// pipe name: the constructor throws an IOException when the name is already taken.
    /// </summary>
    public class NamedPipeStringReceiver : IDisposable
    {
        private readonly NamedPipeServerStream pipeServer;
        private readonly Action<string> onStringReceived;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public NamedPipeStringReceiver(string aPipeName, Action<string> aOnStringReceived)
        {
            onStringReceived = aOnStringReceived;
            pipeServer = new NamedPipeServerStream(aPipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            Task.Run(receiveLoop);
        }

        private async Task receiveLoop()
        {
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    await pipeServer.WaitForConnectionAsync(cancel.Token).ConfigureAwait(false);
                    string received;
                    using (var reader = new StreamReader(pipeServer, Encoding.UTF8, false, 1024, true))
                        received = await reader.ReadToEndAsync().ConfigureAwait(false);
                    pipeServer.Disconnect();
                    onStringReceived(received);
                }
                catch (Exception ex) when (!cancel.IsCancellationRequested)
                {
                    Logger.LogWithCall("Error receiving from named pipe: " + ex, LogLevel.Warning);
                    if (pipeServer.IsConnected)
                        pipeServer.Disconnect();
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        public void Dispose()
        {
            cancel.Cancel();
            pipeServer.Dispose();
        }
    }
}
