using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// The licence record: the installation's fingerprint (host, IP, machine code), the stored
    /// licence certificate with its keys, and the fields read from the certificate.
    /// </summary>
    public class ClientFlage : Basic<long>
    {
        public virtual string LicenseCert { get; set; }
        public virtual string Key { get; set; }
        public virtual string PKey { get; set; }
        public virtual string VerifyCode { get; set; }
        public virtual bool Lock { get; set; }
        public virtual int? UpdateOfDay { get; set; }

        public virtual int CertVersion { get; set; }
        public virtual string CertType { get; set; }
        public virtual string SN { get; set; }
        public virtual int? ExpireOfDay { get; set; }
        public virtual int? NumOfUser { get; set; }
        public virtual int? NumOfAppUser { get; set; }
        public virtual bool EnableMobileApp { get; set; }
        public virtual DateTime? IssueTime { get; set; }
        public virtual string CMYName { get; set; }
        public virtual string CmyCode { get; set; }
        public virtual string CMPName { get; set; }
        public virtual string Host { get; set; }
        public virtual string ClientIP { get; set; }
        public virtual string MachineCode { get; set; }
        public virtual int IsMachineCode { get; set; }
        public virtual int IsHost { get; set; }
        public virtual int IsClientIP { get; set; }
        public virtual int DisableNet { get; set; }
        public virtual string EpochTimestamp { get; set; }
        public virtual string Nonce { get; set; }
        /// <summary>Name the licence is issued under (compared with the edition's UKey at login).</summary>
        public virtual string Name { get; set; }
        /// <summary>Whom a development licence is issued to.</summary>
        public virtual string Tag { get; set; }

        /// <summary>Addresses of this machine, gathered with the fingerprint (not stored).</summary>
        public string[] IpList;

        public virtual bool IsMachineCodeB { get { return IsMachineCode == 1; } }
        public virtual bool IsHostB { get { return IsHost == 1; } }
        public virtual bool IsClientIPB { get { return IsClientIP == 1; } }

        /// <summary>
        /// A host-bound licence is valid only for requests to its own host; an unbound one for any.
        /// </summary>
        public virtual bool ValidHost(Uri url)
        {
            if (!IsHostB)
                return true;
            return url != null && !string.IsNullOrEmpty(Host) && string.Equals(url.Host, Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
