using System;
using System.Collections.Generic;
using System.Text;
using Thrift.Protocol;
namespace IxbeVo.Api.Thrift.SafeUpdate
{
  [Serializable]
  public class UpdatePack : TBase
  {
    private List<UpdatePackItem> _Items;

    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool Items;
    }

    public List<UpdatePackItem> Items {
      get
      {
        return _Items;
      }
      set
      {
        __isset.Items = true;
        this._Items = value;
      }
    }

    public UpdatePack() {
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
            if (field.Type == TType.List) {
              {
                Items = new List<UpdatePackItem>();
                TList _list0 = iprot.ReadListBegin();
                for( int _i1 = 0; _i1 < _list0.Count; ++_i1)
                {
                  UpdatePackItem _elem2;
                  _elem2 = new UpdatePackItem();
                  _elem2.Read(iprot);
                  Items.Add(_elem2);
                }
                iprot.ReadListEnd();
              }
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
      TStruct struc = new TStruct("UpdatePack");
      oprot.WriteStructBegin(struc);
      TField field = new TField();
      if (Items != null && __isset.Items) {
        field.Name = "Items";
        field.Type = TType.List;
        field.ID = 1;
        oprot.WriteFieldBegin(field);
        {
          oprot.WriteListBegin(new TList(TType.Struct, Items.Count));
          foreach (UpdatePackItem _iter3 in Items)
          {
            _iter3.Write(oprot);
          }
          oprot.WriteListEnd();
        }
        oprot.WriteFieldEnd();
      }
      oprot.WriteFieldStop();
      oprot.WriteStructEnd();
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("UpdatePack(");
      __sb.Append("Items: ");
      __sb.Append(Items);
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
