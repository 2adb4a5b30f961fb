// Stand-in for the Thrift 0.9 C# runtime, written for this project (no registry serves a usable one).
// Framed transport: each flushed message goes out as a 4-byte big-endian length and then the bytes.
using System;
using System.IO;

namespace Thrift.Transport
{
    public class TFramedTransport : TTransport
    {
        private const int HeaderSize = 4;
        /// <summary>Frames larger than this are refused as corrupt (upstream's default limit).</summary>
        public const int MaxFrameSize = 16384000;

        private readonly TTransport transport;
        private readonly MemoryStream writeBuffer = new MemoryStream();
        private byte[] readBuffer = new byte[0];
        private int readPos;
        private readonly byte[] header = new byte[HeaderSize];

        public class Factory : TTransportFactory
        {
            public override TTransport GetTransport(TTransport trans)
            {
                return new TFramedTransport(trans);
            }
        }

        public TFramedTransport(TTransport transport)
        {
            if (transport == null) throw new ArgumentNullException("transport");
            this.transport = transport;
        }

        public TTransport UnderlyingTransport { get { return transport; } }

        public override bool IsOpen { get { return transport.IsOpen; } }

        public override void Open()
        {
            ResetBuffers();
            transport.Open();
        }

        public override void Close()
        {
            ResetBuffers();
            transport.Close();
        }

        private void ResetBuffers()
        {
            writeBuffer.SetLength(0);
            readBuffer = new byte[0];
            readPos = 0;
        }

        public override int Read(byte[] buf, int off, int len)
        {
            // Empty frames carry nothing; move on to the next one.
            while (readPos >= readBuffer.Length)
                ReadFrame();
            int n = Math.Min(len, readBuffer.Length - readPos);
            Buffer.BlockCopy(readBuffer, readPos, buf, off, n);
            readPos += n;
            return n;
        }

        private void ReadFrame()
        {
            transport.ReadAll(header, 0, HeaderSize);
            int size = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            if (size < 0 || size > MaxFrameSize)
                throw new TTransportException(TTransportException.ExceptionType.Unknown, "Bad frame size: " + size);
            byte[] frame = new byte[size];
            transport.ReadAll(frame, 0, size);
            readBuffer = frame;
            readPos = 0;
        }

        public override void Write(byte[] buf, int off, int len)
        {
            writeBuffer.Write(buf, off, len);
        }

        /// <summary>Sends the buffered bytes as one frame. With nothing buffered it only flushes the inner transport.</summary>
        public override void Flush()
        {
            int len = (int)writeBuffer.Length;
            if (len > 0)
            {
                byte[] frame = new byte[HeaderSize + len];
                frame[0] = (byte)(len >> 24);
                frame[1] = (byte)(len >> 16);
                frame[2] = (byte)(len >> 8);
                frame[3] = (byte)len;
                Buffer.BlockCopy(writeBuffer.GetBuffer(), 0, frame, HeaderSize, len);
                writeBuffer.SetLength(0);
                transport.Write(frame, 0, frame.Length);
            }
            transport.Flush();
        }
    }
}
