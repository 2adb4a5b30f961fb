// Stand-in for the Thrift 0.9 C# runtime, written for this project (no registry serves a usable one).
// The abstract transport, its exception and factory, and a transport over a pair of streams.
using System;
using System.IO;

namespace Thrift.Transport
{
    public abstract class TTransport : IDisposable
    {
        public abstract bool IsOpen { get; }
        public abstract void Open();
        public abstract void Close();
        public abstract int Read(byte[] buf, int off, int len);
        public abstract void Write(byte[] buf, int off, int len);
        public virtual void Write(byte[] buf) { Write(buf, 0, buf.Length); }
        public virtual void Flush() { }

        /// <summary>Reads exactly len bytes; throws TTransportException(EndOfFile) if the peer closes first.</summary>
        public int ReadAll(byte[] buf, int off, int len)
        {
            int got = 0;
            while (got < len)
            {
                int ret = Read(buf, off + got, len - got);
                if (ret <= 0)
                    throw new TTransportException(TTransportException.ExceptionType.EndOfFile,
                        "Cannot read, remote side has closed");
                got += ret;
            }
            return got;
        }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) Close();
        }
    }

    [Serializable]
    public class TTransportException : TException
    {
        public enum ExceptionType
        {
            Unknown,
            NotOpen,
            AlreadyOpen,
            TimedOut,
            EndOfFile,
            Interrupted
        }

        protected ExceptionType type;

        public TTransportException() { }
        public TTransportException(ExceptionType type) { this.type = type; }
        public TTransportException(ExceptionType type, string message) : base(message) { this.type = type; }
        public TTransportException(string message) : base(message) { }

        public ExceptionType Type { get { return type; } }
    }

    /// <summary>Wraps a raw transport (a server's accepted socket, say). The base returns it as it is.</summary>
    public class TTransportFactory
    {
        public virtual TTransport GetTransport(TTransport trans) { return trans; }
    }

    /// <summary>A transport reading from one stream and writing to another (either may be null).</summary>
    public class TStreamTransport : TTransport
    {
        protected Stream inputStream;
        protected Stream outputStream;

        protected TStreamTransport() { }
        public TStreamTransport(Stream inputStream, Stream outputStream)
        {
            this.inputStream = inputStream;
            this.outputStream = outputStream;
        }

        public Stream InputStream { get { return inputStream; } }
        public Stream OutputStream { get { return outputStream; } }

        /// <summary>
        /// In this stub the transport counts as open only while at least one of its two streams is
        /// still set, so it reports false after Close or when both streams were null. Thrift's C#
        /// TStreamTransport always reports true.
        /// </summary>
        public override bool IsOpen { get { return inputStream != null || outputStream != null; } }
        public override void Open() { }
        public override void Close()
        {
            if (inputStream != null) { inputStream.Close(); inputStream = null; }
            if (outputStream != null) { outputStream.Close(); outputStream = null; }
        }
        public override int Read(byte[] buf, int off, int len)
        {
            if (inputStream == null)
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot read from null inputstream");
            return inputStream.Read(buf, off, len);
        }
        public override void Write(byte[] buf, int off, int len)
        {
            if (outputStream == null)
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot write to null outputstream");
            outputStream.Write(buf, off, len);
        }
        public override void Flush()
        {
            if (outputStream == null)
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot flush null outputstream");
            outputStream.Flush();
        }
    }
}
