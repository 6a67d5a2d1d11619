/*
 * Streams fixed-size spectral data elements from a local named pipe into a callback until the pipe
 * ends, a read fails or the caller cancels. The public method connects, allocates a buffer for
 * fifty elements and starts one asynchronous read. That read's continuation parses whole elements,
 * hands them to the callback and chains the next read, so only one read is pending at a time. A
 * PipeReadStruct carries the pipe, buffer, leftover byte count and completion source through that
 * chain, and setting the completion source is what ends the public method's await.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.CCDService.Contracts;

namespace ElvoTra.SpectroscopyClient
{

    public static class ReadSpectralDataFromPipe
    {

        /// <summary>
        /// Outcome of a whole read loop: PipeConnectionClosed covers an empty pipe name, end of
        /// stream and cancellation, while ReadFromPipeFailed covers a faulted read.
        /// </summary>
        public enum Result
        {
            PipeConnectionClosed,
            ReadFromPipeFailed
        }

        public static async Task<Result> ReadAllSpectralDataFromPipe(SpectralDataPipeInfo spectralDataInfo, SpectralDataAvailable onSpectralDataAvailable, 
            CancellationToken cancelToken)
        {
            
            // With no pipe name there is nothing to connect to, so the loop is reported as closed
            // without creating a stream.
            if (string.IsNullOrEmpty(spectralDataInfo.PipeName))
            {
                return Result.PipeConnectionClosed;
            }
            
            var Pipe = new NamedPipeClientStream(".", spectralDataInfo.PipeName, PipeDirection.In, PipeOptions.Asynchronous);
            
            // A failed or canceled connect disposes the stream and rethrows, so the caller sees an
            // exception here instead of a Result.
            try
            {
                await Pipe.ConnectAsync(cancelToken);
            }
            catch
            {
                Pipe.Dispose();
                throw;
            }
            // The buffer holds fifty elements; with 2048-byte elements it is 102400 bytes, and
            // each later read asks only for the space left after any carried-over partial element.
            var readSize = ((int)(spectralDataInfo.DataElementDescriptor.GetDataElementSize())) * 50;
            byte[] buf = new byte[readSize];

            var readFinishedTCS = new TaskCompletionSource<Result>();
            var readStruct = new PipeReadStruct(Pipe, spectralDataInfo.DataElementDescriptor, buf, readFinishedTCS, cancelToken);
            // The read is started without awaiting; its continuation keeps the loop going, and
            // this method waits only on the completion source.
            Pipe.ReadAsync(buf, 0, buf.Length, readStruct.CancelToken).ContinueWith(readTask => ContinueReadFromPipe(readTask, readStruct, onSpectralDataAvailable));

            //additionally bail out if they request cancellation
            cancelToken.Register(Pipe.Close);

            try
            {
                // Whatever ends the chain, the pipe is disposed here once the completion source is
                // set, also when it carries an exception.
                return await readStruct.TCS.Task;
            }
            finally
            {
                Pipe.Dispose();
            }
        }

        /// <summary>
        /// Handles one finished read: each path either starts the next read with this method as its
        /// continuation or completes the source through a TrySet call.
        /// </summary>
        private static void ContinueReadFromPipe(Task<int> readTask, PipeReadStruct aReadStruct, SpectralDataAvailable onSpectralDataAvailable)
        {
            if (readTask.Status == TaskStatus.RanToCompletion)
            {
                if (readTask.Result > 0) //success
                {
                    // Data that arrives after cancellation is dropped instead of being delivered.
                    if (aReadStruct.CancelToken.IsCancellationRequested)
                    {
                        aReadStruct.TCS.TrySetResult(Result.PipeConnectionClosed);
                        return;
                    }
                    try
                    {
                        // Leftover bytes from the previous read sit before the new ones; with
                        // 2048-byte elements, an Offset of 1000 and 5000 bytes read, validBytes is
                        // 6000, wholeBytes is 4096 (two elements) and 1904 bytes remain.
                        int validBytes = aReadStruct.Offset + readTask.Result;
                        int elementSize = (int)aReadStruct.DataDescriptor.GetDataElementSize();
                        int wholeBytes = validBytes - validBytes % elementSize;
                        if (onSpectralDataAvailable != null && wholeBytes > 0)
                        {
                            // Only whole elements are passed on; a partial trailing element is
                            // kept at the start of the buffer for the next read.
                            var spectralData = MakeSpectralDataFromRawData(aReadStruct.Buffer, aReadStruct.DataDescriptor, wholeBytes);
                            onSpectralDataAvailable(spectralData, aReadStruct.DataDescriptor.DataPointsX, aReadStruct.DataDescriptor.DataPointsY);
                        }
                        // The remainder moves to the buffer start (Array.Copy handles the overlap
                        // within one array) and becomes the new Offset, so in the example the next
                        // read fills the buffer from byte 1904 onward.
                        Array.Copy(aReadStruct.Buffer, wholeBytes, aReadStruct.Buffer, 0, validBytes - wholeBytes);
                        aReadStruct.Offset = validBytes - wholeBytes;
                        aReadStruct.Pipe.ReadAsync(aReadStruct.Buffer, aReadStruct.Offset, aReadStruct.Buffer.Length - aReadStruct.Offset, aReadStruct.CancelToken)
                            .ContinueWith(nextReadTask => ContinueReadFromPipe(nextReadTask, aReadStruct, onSpectralDataAvailable));
                    }
                    catch (Exception e)
                    {
                        // An exception from parsing or from the callback ends the loop and
                        // surfaces from the awaited completion source in the public method.
                        aReadStruct.TCS.TrySetException(e);
                    }
                }
                else //probably EOF: pipe deleted when acquisition task is finished
                {
                    // Bytes still held as a partial element at this point are never delivered.
                    aReadStruct.TCS.TrySetResult(Result.PipeConnectionClosed);
                    return;
                }
            }
            else if (readTask.Status == TaskStatus.Canceled)
            {
                aReadStruct.TCS.TrySetResult(Result.PipeConnectionClosed);
                return; //pipe connection closed, stop reading
            }
            else
            {
                // Any other state is a faulted read; its exception is not passed on, only
                // ReadFromPipeFailed is reported.
                aReadStruct.TCS.TrySetResult(Result.ReadFromPipeFailed);
            }
        }

        /// <summary>
        /// Splits the first validBytesInRawData bytes into elements, copying each into its own
        /// array before parsing, so the returned list does not depend on the buffer that the next
        /// read overwrites.
        /// </summary>
        private static IEnumerable<SpectralCCDData<ushort>> MakeSpectralDataFromRawData(byte[] rawData, SpectralDataElementDescriptor dataDescriptor, int validBytesInRawData)
        {
            var res = new List<SpectralCCDData<ushort>>();
            int dataElementSize = (int)dataDescriptor.GetDataElementSize();

            // A length that stops inside an element, for example 5000 bytes with 2048-byte
            // elements, throws here.
            if (validBytesInRawData % dataElementSize != 0)
            {
                throw new ReadSpectralDataFromPipeException($"Invalid Data length read: {validBytesInRawData} bytes. Must be an integer multiple of {dataElementSize}");
            }

            var elemCount = validBytesInRawData / dataElementSize;

            // This fails when the buffer is shorter than the whole elements requested, for example
            // a 4096-byte buffer asked for 6144 bytes.
            if (rawData.Length < (elemCount * dataElementSize))
            {
                throw new ReadSpectralDataFromPipeException($"Data Buffer too small: {rawData.Length} bytes. Should have been {elemCount * dataElementSize}");
            }

            for (int i = 0; i < elemCount; i++)
            {
                var spectralData = SpectralCCDData<ushort>.FromBytes(new ArraySegment<byte>(rawData, i * dataElementSize, dataElementSize).ToArray(), dataDescriptor);
                res.Add(spectralData);
            }
            return res;
        }

        /// <summary>
        /// Loop state shared by every continuation of one ReadAllSpectralDataFromPipe call; because
        /// the next read starts only after the previous one is processed, Offset is not updated by
        /// two continuations at once.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private class PipeReadStruct
        {
            public readonly Stream Pipe;
            public readonly SpectralDataElementDescriptor DataDescriptor;
            public readonly byte[] Buffer;
            public readonly TaskCompletionSource<Result> TCS;
            public readonly CancellationToken CancelToken;
            /// <summary>
            /// Number of partial-element bytes kept at the buffer start; it starts at zero.
            /// </summary>
            public int Offset;

            public PipeReadStruct(Stream aPipe, SpectralDataElementDescriptor dataDescriptor, byte[] aBuffer, TaskCompletionSource<Result> aTCS, CancellationToken aCancelToken)
            {
                this.Pipe = aPipe;
                this.DataDescriptor = dataDescriptor;
                this.Buffer = aBuffer;
                this.TCS = aTCS;
                this.CancelToken = aCancelToken;
            }
        }
    }
}
