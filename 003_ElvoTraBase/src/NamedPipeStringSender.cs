using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ElvoTra.Base
{
    /// <summary>
    /// Sends a string to the <see cref="NamedPipeStringReceiver"/> that owns the pipe name.
    /// </summary>
    public static class NamedPipeStringSender
    {
        /// <summary>
        /// False when no receiver accepts the string within aTimeoutMilliseconds.
        /// </summary>
        public static bool SendString(string aPipeName, string aString, int aTimeoutMilliseconds)
        {
            try
            {
                using (var pipeClient = new NamedPipeClientStream(".", aPipeName, PipeDirection.Out))
                {
                    pipeClient.Connect(aTimeoutMilliseconds);
                    var bytes = Encoding.UTF8.GetBytes(aString);
                    pipeClient.Write(bytes, 0, bytes.Length);
                    pipeClient.Flush();
                }
                return true;
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                Logger.LogWithCall("Sending to named pipe " + aPipeName + " failed: " + ex.Message, LogLevel.Warning);
                return false;
            }
        }
    }
}
