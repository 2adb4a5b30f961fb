/*
 * Pairs a site pack name with a hash string and converts the pair to and from a Thrift protocol
 * stream. Setters raise the matching __isset flag, and Write sends a field only when that flag is
 * raised and the value is non-null. An instance with only Name set is therefore written as field 1
 * followed by the stop marker.
 */
using System;
using System.Text;
using Thrift.Protocol;
namespace IxbeVo.Api.Thrift.Updator
{
  [Serializable]
  public class SiteHash : TBase
  {
    private string _Name;
    private string _LocalHash;

    /// <summary>
    /// Raised by the property setters and checked by Write; Read fills it because it assigns
    /// through those setters.
    /// </summary>
    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool Name;
      public bool LocalHash;
    }

    public string Name {
      get
      {
        return _Name;
      }
      set
      {
        __isset.Name = true;
        this._Name = value;
      }
    }

    public string LocalHash {
      get
      {
        return _LocalHash;
      }
      set
      {
        __isset.LocalHash = true;
        this._LocalHash = value;
      }
    }

    public SiteHash() {
    }

    /// <summary>
    /// Reads until the stop marker: ID 1 fills Name and ID 2 fills LocalHash when the wire type is
    /// string, and any other field is skipped.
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
              Name = iprot.ReadString();
            } else { 
              TProtocolUtil.Skip(iprot, field.Type);
            }
            break;
          case 2:
            if (field.Type == TType.String) {
              LocalHash = iprot.ReadString();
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

    /// <summary>
    /// A field assigned null is omitted even though its isset flag is true.
    /// </summary>
    public void Write(TProtocol oprot) {
      TStruct struc = new TStruct("SiteHash");
      oprot.WriteStructBegin(struc);
      TField field = new TField();
      if (Name != null && __isset.Name) {
        field.Name = "Name";
        field.Type = TType.String;
        field.ID = 1;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(Name);
        oprot.WriteFieldEnd();
      }
      if (LocalHash != null && __isset.LocalHash) {
        field.Name = "LocalHash";
        field.Type = TType.String;
        field.ID = 2;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(LocalHash);
        oprot.WriteFieldEnd();
      }
      oprot.WriteFieldStop();
      oprot.WriteStructEnd();
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("SiteHash(");
      __sb.Append("Name: ");
      __sb.Append(Name);
      __sb.Append(",LocalHash: ");
      __sb.Append(LocalHash);
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
