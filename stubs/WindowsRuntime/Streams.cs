/*
 * Stand-in for the Windows Runtime: the Windows.Storage.Streams types that CyroNix calls, backed
 * by byte arrays and MemoryStream. Not the Windows Runtime itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    public interface IInputStream
    {
    }

    public interface IRandomAccessStream
    {
        ulong Size { get; }
        IInputStream GetInputStreamAt(ulong position);
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);
    }

    internal sealed class ArrayBuffer : IBuffer
    {
        public ArrayBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }

    internal sealed class InputStream : IInputStream
    {
        public InputStream(Stream source)
        {
            Source = source;
        }

        public Stream Source { get; }
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        private readonly MemoryStream m_Stream = new MemoryStream();

        public ulong Size
        {
            get { return (ulong)m_Stream.Length; }
        }

        /// <summary>
        /// Reads the bytes held now, from the given position on, whatever the write position is.
        /// </summary>
        public IInputStream GetInputStreamAt(ulong position)
        {
            int start = (int)Math.Min(position, Size);
            return new InputStream(new MemoryStream(m_Stream.GetBuffer(), start, (int)m_Stream.Length - start, false));
        }

        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            byte[] bytes = ((ArrayBuffer)buffer).Bytes;
            m_Stream.Write(bytes, 0, bytes.Length);
            return Task.FromResult((uint)bytes.Length).AsAsyncOperation();
        }
    }

    /// <summary>
    /// LoadAsync reads up to the asked count from the input stream; ReadBytes takes loaded bytes
    /// in order and refuses to read past what was loaded; Dispose closes the input stream.
    /// </summary>
    public sealed class DataReader : IDisposable
    {
        private readonly Stream m_Source;
        private readonly Queue<byte> m_Loaded = new Queue<byte>();

        public DataReader(IInputStream inputStream)
        {
            m_Source = ((InputStream)inputStream).Source;
        }

        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return Load(count).AsAsyncOperation();
        }

        public void ReadBytes(byte[] value)
        {
            if (value.Length > m_Loaded.Count)
            {
                throw new InvalidOperationException("Fewer bytes are loaded than asked for.");
            }
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = m_Loaded.Dequeue();
            }
        }

        private async Task<uint> Load(uint count)
        {
            byte[] bytes = new byte[count];
            int read = await m_Source.ReadAtLeastAsync(bytes, bytes.Length, false);
            for (int i = 0; i < read; i++)
            {
                m_Loaded.Enqueue(bytes[i]);
            }
            return (uint)read;
        }

        public void Dispose()
        {
            m_Source.Dispose();
        }
    }
}
