/*
 * Adapts a SiteHash to the ISiteHash interface by passing Name and LocalHash straight through to
 * the wrapped object. The SiteHash property exposes that same instance, so values set through the
 * interface appear on it. The parameterless constructor leaves both fields at the defaults of
 * SiteHash.
 */
using IxbeVo.Api.Thrift.Updator;

namespace IxbeVo.Update
{
    public class SiteHashItem : ISiteHash
    {
        private readonly SiteHash _siteHash;

        public SiteHashItem()
        {
            _siteHash = new SiteHash();
        }

        public SiteHashItem(string name, string localHash)
        {
            _siteHash = new SiteHash();
            _siteHash.Name = name;
            _siteHash.LocalHash = localHash;
        }

        public SiteHash SiteHash
        {
            get { return _siteHash; }
        }

        #region ISiteHash Members

        public string Name
        {
            get
            {
                return _siteHash.Name;
            }
            set
            {
                _siteHash.Name = value;
            }
        }

        public string LocalHash
        {
            get
            {
                return _siteHash.LocalHash;
            }
            set
            {
                _siteHash.LocalHash = value;
            }
        }

        #endregion
    }
}
