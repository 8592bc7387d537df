/*
 * A read-only record of one active licence user, built by WibuAccessPoint.InvestigateLicenceUsers
 * from extended user info. It holds the box serial as text, the firm, product and feature codes,
 * the user's address, name, process id and text, the access type and mode, and three timestamps.
 * GetAccessTypeString turns the access type into a label.
 */
using System;

namespace Alsator.Wibu
{
    /// <summary>
    /// Information about a user (active process) of WIBU-protected products.
    /// </summary>
    class WibuLicenceUserInfo
    {
        /// <summary>
        /// Members are matched as whole values. The borrow values are the single bits 1 &lt;&lt; 13
        /// (0x2000) and 1 &lt;&lt; 14 (0x4000), so a Ctrl value combining a bit with another value
        /// matches no member.
        /// </summary>
        public enum UserAccessType : UInt16
        {
            CM_CPS_CODEMETER = 0x0000,
            CM_CPS_CODEMETERACT = 0x0001,
            CM_GF_BORROWCLIENT = 1 << 13,
            CM_GF_BORROWSERVER = 1 << 14,
        }

        /// <summary>
        /// Built from mask and serial joined by a hyphen, e.g. "3-1234567".
        /// </summary>
        string boxSerialNumber; // serial is 16 bits box mask for LT
        UInt32 firmCode;
        UInt32 productCode;
        UInt32 featureMap;
        string userAddress;     // if a network entry, is the network user address
        string userName;
        /// <summary>
        /// Filled from the credential's PID.
        /// </summary>
        uint userProcessId;
        string applicationInfo;
        UserAccessType accessType;
        uint accessMode;
        DateTime creationTime;
        DateTime expirationTime;
        DateTime lastAccessTime;

        /// <summary>
        /// All values are stored as passed. No null or range checks are made.
        /// </summary>
        public WibuLicenceUserInfo(string boxSerialNumber, UInt32 firmCode,
            UInt32 productCode, UInt32 featureMap, string userAddress,
            string userName, UInt32 userProcessId, string applicationInfo,
            UserAccessType accessType, UInt32 accessMode,
            DateTime creationTime, DateTime expirationTime, DateTime lastAccessTime)
        {
            this.boxSerialNumber = boxSerialNumber;
            this.firmCode = firmCode;
            this.productCode = productCode;
            this.featureMap = featureMap;
            this.userAddress = userAddress;
            this.userName = userName;
            this.userProcessId = userProcessId;
            this.applicationInfo = applicationInfo;
            this.accessType = accessType;
            this.accessMode = accessMode;
            this.creationTime = creationTime;
            this.expirationTime = expirationTime;
            this.lastAccessTime = lastAccessTime;
        }

        public string BoxSerialNumber { get { return boxSerialNumber; } }
        public UInt32 FirmCode { get { return firmCode; } }
        public UInt32 ProductCode { get { return productCode; } }
        public UInt32 FeatureMap { get { return featureMap; } }
        public string UserAddress { get { return userAddress; } }
        public string UserName { get { return userName; } }
        public UInt32 UserProcessId { get { return userProcessId; } }
        public string ApplicationInfo { get { return applicationInfo; } }
        public UserAccessType AccessType { get { return accessType; } }
        public UInt32 AccessMode { get { return accessMode; } }
        public DateTime CreationTime { get { return creationTime; } }
        public DateTime ExpirationTime { get { return expirationTime; } }
        public DateTime LastAccessTime { get { return lastAccessTime; } }

        /// <summary>
        /// Matches exact values only. For example, 0x2001, a borrow-client bit combined with
        /// CM_CPS_CODEMETERACT, falls to the default and returns "Invalid", as does any value cast
        /// from an unknown Ctrl.
        /// </summary>
        public static string GetAccessTypeString(UserAccessType accessType)
        {
            switch (accessType)
            {
                case UserAccessType.CM_CPS_CODEMETER: return "CmDongle access";
                case UserAccessType.CM_CPS_CODEMETERACT: return "CmActLicense access";
                case UserAccessType.CM_GF_BORROWCLIENT: return "Access of a borrow client";
                case UserAccessType.CM_GF_BORROWSERVER: return "Access of a borrow server";
                default: return "Invalid";
            }
        }
    }
}
