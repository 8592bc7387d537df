// Stand-in for WIBU's CodeMeter API, which no registry serves here: only the types and members
// that Alsator.Wibu calls. It acts as a CodeMeter runtime that holds no CmDongle and no licence,
// so it always refuses; nothing can make it hold one.
using System;

namespace CodeMeter
{
    public enum CmAccessOption { Local, LocalLan }

    public enum CmGetBoxContentsOption { CM_GBC_ALL_MINUS_TNB }

    public enum CmGetInfoOption { GI_CM_USER_INFO_EXT, GI_CM_INTERNAL_ENTRY_INFO, GI_CM_BOX_ENTRY }

    [Flags]
    public enum CmCreateProductItemOptionOption
    {
        CM_CPIO_PRODUCT_CODE = 0x01,
        CM_CPIO_UNIT_COUNTER = 0x02,
        CM_CPIO_HIDDEN_DATA = 0x04,
        CM_CPIO_TEXT = 0x08,
        CM_CPIO_ADD_TEXT = 0x10,
        CM_CPIO_UPDATE_TEXT = 0x20,
    }

    public enum GlobalEntryOption : uint
    {
        CM_LT_TEXT = 0x01,
        CM_LT_NO_VALIDPERIOD_COUNT = 0x02,
        CM_LT_HIDDENDATA = 0x80,
    }

    public enum GlobalProgrammingOption { CM_GP_UPDATE_PRODUCTITEM }

    public class HCMSysEntry
    {
    }

    public class CmBoxInfo
    {
        public UInt16 BoxMask;
        public UInt32 SerialNumber;
    }

    public class CmAccess2
    {
        public UInt32 FirmCode;
    }

    public class CmAccess
    {
        [Flags]
        public enum Option : uint
        {
            CMACCESS_PERMANENT = 0x01,
            CMACCESS_USE_SERIALNUMBER = 0x02,
            CMACCESS_NO_USER_LIMIT = 0x04,
        }

        public Option Ctrl;
        public UInt32 FirmCode;
        public UInt32 ProductCode;
        public UInt32 FeatureCode;
        public CmBoxInfo BoxInfo;
    }

    public class CmTime
    {
        public int Year, Month, Day, Hours, Minutes, Seconds;
    }

    public class CmBoxEntry
    {
        public UInt32 ProductCode;
        public UInt32 FeatureMap;
        public UInt32 SetPios;
        public UInt32 UnitCounter;
        public CmTime ExpirationTime;
    }

    public class CmCredential
    {
        public string Username;
        public UInt32 PID;
        public string UserDefinedText;
        public UInt32 CreationTime;
        public UInt32 ExpirationTime;
    }

    public class CmNetInfoUserExt
    {
        public UInt16 Mask;
        public UInt32 Serial;
        public UInt32 FirmCode;
        public UInt32 ProductCode;
        public UInt32 FeatureMap;
        public string ClientAddress;
        public CmCredential Credential;
        public UInt16 Ctrl;
        public UInt32 AccessMode;
        public UInt32 LastAccessTime;
    }

    public class CmInternalEntryInfo
    {
        public UInt32 FirmItemReference;
        public UInt32 ProductItemReference;
        public UInt32 FirmItemType;
        public UInt32 FirmUpdateCounter;
    }

    public class CmProgramUpdateProductItem
    {
        public UInt32 FirmItemReference;
        public UInt32 ProductItemReference;
    }

    public class CmCreateItem
    {
        public UInt32 FirmCode;
        public UInt32 FirmItemType;
        public UInt32 FirmUpdateCounter;
        public CmBoxInfo BoxInfoUser;
        public UInt32 ProductCode;
    }

    public class CmCreatePioProductCode
    {
        [Flags]
        public enum Option : uint
        {
            CMSTATE_PROGRAM_PERMANENT = 0x01,
            CMSTATE_PROGRAM_VIOLATION_PERMANENT = 0x02,
            CMSTATE_PROGRAM_COUNTER_PERMANENT = 0x04,
        }

        public Option TvbCtrl;
        public UInt32 FirmItemReference;
        public UInt32 ProductItemReference;
        public UInt32 ProductCode;
    }

    public class CmCreatePioHiddenData
    {
        public UInt32 HiddenDataAccessCode;
        public UInt16 ExtType;
        public UInt16 DataLen;
        public UInt16 Total;
        public byte[] Data = new byte[256];
    }

    public class CmCreatePioText
    {
        public string Text;
    }

    public class Api
    {
        const int errorNone = 0;
        const int errorNoDongle = 201;
        const int errorNoLicence = 200;
        const int errorInvalidHandle = 202;

        int lastError = errorNone;

        public HCMSysEntry CmAccess2(CmAccessOption accessOption, CmAccess2 access)
        {
            lastError = errorNone;
            return new HCMSysEntry();
        }

        public HCMSysEntry CmAccess(CmAccessOption accessOption, CmAccess access)
        {
            // Every access attempt returns null with the no-licence code, whatever codes are asked
            // for, whereas the real CmAccess returns a handle when a matching licence is present.
            lastError = errorNoLicence;
            return null;
        }

        /// <summary>
        /// Returns an empty list for any handle, with the no-dongle code for a live handle and the
        /// invalid-handle code for null; the real CmGetBoxes lists the CmDongles that are attached.
        /// </summary>
        public CmBoxInfo[] CmGetBoxes(HCMSysEntry hcmse, int port)
        {
            lastError = hcmse == null ? errorInvalidHandle : errorNoDongle;
            return new CmBoxInfo[0];
        }

        public CmBoxEntry[] CmGetBoxContents(HCMSysEntry hcmse, CmGetBoxContentsOption option,
            UInt32 firmCode, CmBoxInfo boxInfo)
        {
            lastError = errorNoDongle;
            return new CmBoxEntry[0];
        }

        public object CmGetInfo(HCMSysEntry hcmse, CmGetInfoOption option)
        {
            if (option == CmGetInfoOption.GI_CM_USER_INFO_EXT)
            {
                lastError = errorNone;
                return new CmNetInfoUserExt[0];
            }
            lastError = errorNoLicence;
            return null;
        }

        public bool CmCreateProductItemOption(HCMSysEntry hcmse, CmCreateProductItemOptionOption option,
            object value)
        {
            lastError = errorNoLicence;
            return false;
        }

        public byte[] CmCreateSequence(HCMSysEntry hcmse, GlobalProgrammingOption option,
            ref CmCreateItem createItem, CmProgramUpdateProductItem updateProductItem)
        {
            lastError = errorNoLicence;
            return null;
        }

        public bool CmProgram(HCMSysEntry hcmse, GlobalProgrammingOption option, byte[] sequence)
        {
            lastError = errorNoLicence;
            return false;
        }

        public bool CmRelease(HCMSysEntry hcmse)
        {
            lastError = hcmse == null ? errorInvalidHandle : errorNone;
            return hcmse != null;
        }

        public int CmGetLastErrorCode()
        {
            return lastError;
        }

        public string CmGetLastErrorText()
        {
            switch (lastError)
            {
                case errorNone: return "No error.";
                case errorNoDongle: return "No CmDongle found.";
                case errorInvalidHandle: return "Invalid handle.";
                default: return "No licence found.";
            }
        }
    }
}
