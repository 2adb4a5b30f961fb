using System;
using System.Text;
using Thrift.Protocol;
namespace IxbeVo.Api.Thrift.SafeUpdate
{
  [Serializable]
  public class UpdatePackItem : TBase
  {
    private string _FileName;
    private string _SavePath;
    private string _Url;

    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool FileName;
      public bool SavePath;
      public bool Url;
    }

    public string FileName {
      get
      {
        return _FileName;
      }
      set
      {
        __isset.FileName = true;
        this._FileName = value;
      }
    }

    public string SavePath {
      get
      {
        return _SavePath;
      }
      set
      {
        __isset.SavePath = true;
        this._SavePath = value;
      }
    }

    public string Url {
      get
      {
        return _Url;
      }
      set
      {
        __isset.Url = true;
        this._Url = value;
      }
    }

    public UpdatePackItem() {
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
          case 1:
            if (field.Type == TType.String) {
              FileName = iprot.ReadString();
            } else { 
              TProtocolUtil.Skip(iprot, field.Type);
            }
            break;
          case 2:
            if (field.Type == TType.String) {
              SavePath = iprot.ReadString();
            } else { 
              TProtocolUtil.Skip(iprot, field.Type);
            }
            break;
          case 3:
            if (field.Type == TType.String) {
              Url = iprot.ReadString();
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
      TStruct struc = new TStruct("UpdatePackItem");
      oprot.WriteStructBegin(struc);
      TField field = new TField();
      if (FileName != null && __isset.FileName) {
        field.Name = "FileName";
        field.Type = TType.String;
        field.ID = 1;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(FileName);
        oprot.WriteFieldEnd();
      }
      if (SavePath != null && __isset.SavePath) {
        field.Name = "SavePath";
        field.Type = TType.String;
        field.ID = 2;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(SavePath);
        oprot.WriteFieldEnd();
      }
      if (Url != null && __isset.Url) {
        field.Name = "Url";
        field.Type = TType.String;
        field.ID = 3;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(Url);
        oprot.WriteFieldEnd();
      }
      oprot.WriteFieldStop();
      oprot.WriteStructEnd();
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("UpdatePackItem(");
      __sb.Append("FileName: ");
      __sb.Append(FileName);
      __sb.Append(",SavePath: ");
      __sb.Append(SavePath);
      __sb.Append(",Url: ");
      __sb.Append(Url);
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
