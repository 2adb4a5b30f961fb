/*
 * Defines the QueryUpdateFiles service over Thrift for both ends. Client writes a call message
 * holding a QueryUpdateFiles_args struct and reads back a QueryUpdateFiles_result, while Processor
 * reads such a call, looks up its handler by method name, calls an Iface implementation and writes
 * the reply. The args and result structs serialize themselves field by field with numeric IDs, so
 * both ends must agree on IDs and types. Calls on one Client must not overlap, since each send is
 * paired with the next message read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Thrift;
using Thrift.Protocol;
namespace IxbeVo.Api.Thrift.SafeUpdate
{
  public class SafeUpdateService {
    /// <summary>
    /// The one operation: Client forwards it over the wire, Processor hands it to a server-side
    /// implementation.
    /// </summary>
    public interface Iface {
      UpdatePack QueryUpdateFiles(string version, string dotNetVersion);
    }

    public class Client : Iface {
      /// <summary>
      /// One protocol serves both directions, as over a single transport.
      /// </summary>
      public Client(TProtocol prot) : this(prot, prot)
      {
      }

      public Client(TProtocol iprot, TProtocol oprot)
      {
        iprot_ = iprot;
        oprot_ = oprot;
      }

      protected TProtocol iprot_;
      protected TProtocol oprot_;
      /// <summary>
      /// Sent as the call's sequence ID; nothing in this class changes it, and the reply's ID is
      /// not compared with it.
      /// </summary>
      protected int seqid_;

      public TProtocol InputProtocol
      {
        get { return iprot_; }
      }
      public TProtocol OutputProtocol
      {
        get { return oprot_; }
      }


      /// <summary>
      /// Blocks until the reply has been read, then returns the pack or throws.
      /// </summary>
      public UpdatePack QueryUpdateFiles(string version, string dotNetVersion)
      {
        send_QueryUpdateFiles(version, dotNetVersion);
        return recv_QueryUpdateFiles();
      }

      public void send_QueryUpdateFiles(string version, string dotNetVersion)
      {
        // The message name must equal the key in Processor's processMap_, or the server answers
        // UnknownMethod.
        oprot_.WriteMessageBegin(new TMessage("QueryUpdateFiles", TMessageType.Call, seqid_));
        QueryUpdateFiles_args args = new QueryUpdateFiles_args();
        args.Version = version;
        args.DotNetVersion = dotNetVersion;
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        // Flush pushes the buffered frame out; without it nothing is sent and the receive would
        // wait for a reply that never comes.
        oprot_.Transport.Flush();
      }

      public UpdatePack recv_QueryUpdateFiles()
      {
        TMessage msg = iprot_.ReadMessageBegin();
        // A server-side failure arrives as an exception message with no result; it is read, the
        // message is finished, and then it is thrown to the caller.
        if (msg.Type == TMessageType.Exception) {
          TApplicationException x = TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        QueryUpdateFiles_result result = new QueryUpdateFiles_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        // A reply without field 0 means the server produced no value; e.g. an implementation
        // returning null gives an empty result because Write omits a null Success, and that is
        // reported as MissingResult.
        if (result.__isset.success) {
          return result.Success;
        }
        throw new TApplicationException(TApplicationException.ExceptionType.MissingResult, "QueryUpdateFiles failed: unknown result");
      }

    }
    public class Processor : TProcessor {
      public Processor(Iface iface)
      {
        iface_ = iface;
        // Method names map to handlers; a new service method needs its own entry here.
        processMap_["QueryUpdateFiles"] = QueryUpdateFiles_Process;
      }

      protected delegate void ProcessFunction(int seqid, TProtocol iprot, TProtocol oprot);
      private Iface iface_;
      protected Dictionary<string, ProcessFunction> processMap_ = new Dictionary<string, ProcessFunction>();

      /// <summary>
      /// Returns false only when an IOException escapes; other exceptions, including ones thrown by
      /// the implementation, propagate to the caller.
      /// </summary>
      public bool Process(TProtocol iprot, TProtocol oprot)
      {
        try
        {
          TMessage msg = iprot.ReadMessageBegin();
          ProcessFunction fn;
          // An unknown name leaves fn null, which is handled just below.
          processMap_.TryGetValue(msg.Name, out fn);
          if (fn == null) {
            // Skipping the argument struct consumes the request so the stream stays aligned for
            // the next message.
            TProtocolUtil.Skip(iprot, TType.Struct);
            iprot.ReadMessageEnd();
            TApplicationException x = new TApplicationException (TApplicationException.ExceptionType.UnknownMethod, "Invalid method name: '" + msg.Name + "'");
            oprot.WriteMessageBegin(new TMessage(msg.Name, TMessageType.Exception, msg.SeqID));
            x.Write(oprot);
            oprot.WriteMessageEnd();
            oprot.Transport.Flush();
            // The unknown method counts as handled, so the caller keeps the connection.
            return true;
          }
          fn(msg.SeqID, iprot, oprot);
        }
        catch (IOException)
        {
          return false;
        }
        return true;
      }

      /// <summary>
      /// The arguments are fully read and the message ended before the implementation runs; if it
      /// throws, no reply is written.
      /// </summary>
      public void QueryUpdateFiles_Process(int seqid, TProtocol iprot, TProtocol oprot)
      {
        QueryUpdateFiles_args args = new QueryUpdateFiles_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        QueryUpdateFiles_result result = new QueryUpdateFiles_result();
        result.Success = iface_.QueryUpdateFiles(args.Version, args.DotNetVersion);
        // The reply carries the call's seqid back so the client can pair it with its request.
        oprot.WriteMessageBegin(new TMessage("QueryUpdateFiles", TMessageType.Reply, seqid)); 
        result.Write(oprot);
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

    }


    [Serializable]
    public class QueryUpdateFiles_args : TBase
    {
      private string _Version;
      private string _DotNetVersion;

      /// <summary>
      /// Records which arguments were assigned; a new instance has both flags false.
      /// </summary>
      public Isset __isset;
      [Serializable]
      public struct Isset {
        public bool Version;
        public bool DotNetVersion;
      }

      public string Version {
        get
        {
          return _Version;
        }
        set
        {
          __isset.Version = true;
          this._Version = value;
        }
      }

      public string DotNetVersion {
        get
        {
          return _DotNetVersion;
        }
        set
        {
          __isset.DotNetVersion = true;
          this._DotNetVersion = value;
        }
      }

      public QueryUpdateFiles_args() {
      }

      /// <summary>
      /// Fields 1 and 2 are read as strings; anything else, or a wrong type, is skipped, so a
      /// missing argument stays null for the implementation.
      /// </summary>
      public void Read (TProtocol iprot)
      {
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop) { 
            break;
          }
          switch (field.ID)
          {
            case 1:
              if (field.Type == TType.String) {
                Version = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.String) {
                DotNetVersion = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }

      public void Write(TProtocol oprot) {
        TStruct struc = new TStruct("QueryUpdateFiles_args");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        // An unset or null argument is left out, so the server sees null for it.
        if (Version != null && __isset.Version) {
          field.Name = "Version";
          field.Type = TType.String;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(Version);
          oprot.WriteFieldEnd();
        }
        if (DotNetVersion != null && __isset.DotNetVersion) {
          field.Name = "DotNetVersion";
          field.Type = TType.String;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(DotNetVersion);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }

      public override string ToString() {
        StringBuilder __sb = new StringBuilder("QueryUpdateFiles_args(");
        __sb.Append("Version: ");
        __sb.Append(Version);
        __sb.Append(",DotNetVersion: ");
        __sb.Append(DotNetVersion);
        __sb.Append(")");
        return __sb.ToString();
      }

    }


    [Serializable]
    public class QueryUpdateFiles_result : TBase
    {
      /// <summary>
      /// Holds the return value, carried as field 0.
      /// </summary>
      private UpdatePack _success;

      public Isset __isset;
      [Serializable]
      public struct Isset {
        public bool success;
      }

      public UpdatePack Success {
        get
        {
          return _success;
        }
        set
        {
          __isset.success = true;
          this._success = value;
        }
      }

      public QueryUpdateFiles_result() {
      }

      public void Read (TProtocol iprot)
      {
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop) { 
            break;
          }
          switch (field.ID)
          {
            case 0:
              if (field.Type == TType.Struct) {
                // The new UpdatePack is attached first, raising the flag, and then fills itself
                // from the stream.
                Success = new UpdatePack();
                Success.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }

      public void Write(TProtocol oprot) {
        TStruct struc = new TStruct("QueryUpdateFiles_result");
        oprot.WriteStructBegin(struc);
        TField field = new TField();

        // Needs both the flag and a non-null value; otherwise only the Stop marker is written and
        // the client reports MissingResult.
        if (this.__isset.success) {
          if (Success != null) {
            field.Name = "Success";
            field.Type = TType.Struct;
            field.ID = 0;
            oprot.WriteFieldBegin(field);
            Success.Write(oprot);
            oprot.WriteFieldEnd();
          }
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }

      /// <summary>
      /// Success is appended through its own ToString; null appends nothing.
      /// </summary>
      public override string ToString() {
        StringBuilder __sb = new StringBuilder("QueryUpdateFiles_result(");
        __sb.Append("Success: ");
        __sb.Append(Success);
        __sb.Append(")");
        return __sb.ToString();
      }

    }

  }

}
