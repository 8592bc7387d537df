/*
 * Wraps one CodeMeter API session. Open creates the Api object, takes a system entry handle with
 * CmAccess2 and caches the box list, and the other members reuse that handle and list, so Open
 * must come first and Close releases the handle. InvestigateLicences walks the contents of each
 * cached box and turns entries matching a product code into WibuLicenceInfo objects.
 * InvestigateLicenceUsers turns the handle's extended user info into WibuLicenceUserInfo objects.
 * UpdateProductItem opens its own handles on one cached box and queues product code, unit counter,
 * hidden data and text options. It then builds and programs a sequence, writing each step to a
 * ProgProv and returning false at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Alsator;
using Alsator.Utils;
using CodeMeter;

namespace Alsator.Wibu
{
    /// <summary>
    /// High level encapsulation of a WIBU CodeMeter Access session.
    /// </summary>
    class WibuAccessPoint
    {
        /// <summary>
        /// Set by Open and used by every other member together with hcmse and boxInfoList, so those
        /// members depend on Open having run first.
        /// </summary>
        CodeMeter.Api codeMeter = null;

        /// <summary>
        /// Handle from CmAccess2 in Open. Close releases it and sets it to null, so a second Close,
        /// or a Close after Open failed at CmAccess2, does nothing.
        /// </summary>
        CodeMeter.HCMSysEntry hcmse = null;
        /// <summary>
        /// Boxes found by Open. The array is empty when no box is present, and UpdateProductItem
        /// indexes into it with boxIndex.
        /// </summary>
        CodeMeter.CmBoxInfo[] boxInfoList = null;

        public WibuAccessPoint()
        {
        }

        /// <summary>
        /// Opens the WIBU access.
        /// </summary>
        /// <param name="accessOption">Access option.</param>
        /// <param name="firmCode">Firm code, or 0 to use the default access settings.</param>
        /// <returns>Number of boxes entered.</returns>
        /// <exception cref="Alsator.Wibu.WibuException"></exception>
        public int Open(CodeMeter.CmAccessOption accessOption, UInt32 firmCode)
        {
            // Each call builds a new Api instance and replaces whatever an earlier Open stored in
            // the fields.
            codeMeter = new CodeMeter.Api();

            CodeMeter.CmAccess2 cmAccess2 = new CmAccess2();
            // With firmCode 0 the CmAccess2 structure keeps its defaults, so the access is not
            // narrowed to one firm code.
            if (firmCode != 0)
                cmAccess2.FirmCode = firmCode;
            // A null handle is the failure signal, and the library's last error text goes into the
            // exception.
            hcmse = codeMeter.CmAccess2(accessOption, cmAccess2);
            if (hcmse == null)
                throw new WibuException("CmAccess2() error: \"{0}\"", codeMeter.CmGetLastErrorText());

            // An empty result is ambiguous, so it is told apart by the last error code below.
            boxInfoList = codeMeter.CmGetBoxes(hcmse, 0);
            // If the list is empty and the last error code is 201, Open returns 0 and keeps the
            // handle. Any other code releases the handle and throws.
            if (boxInfoList.Length == 0)
            {
                // Check that this really means no dongle rather than another type of failure
                if (codeMeter.CmGetLastErrorCode() != 201)
                {
                    // The error text is read before CmRelease, so it tells of CmGetBoxes rather
                    // than of the release.
                    string errorText = codeMeter.CmGetLastErrorText();

                    // Clearing hcmse after the release keeps a later Close from releasing the same
                    // handle again.
                    codeMeter.CmRelease(hcmse);
                    hcmse = null;

                    throw new WibuException("CmGetBoxes() error: \"{0}\"", errorText);
                }
            }

            // Zero is a normal result meaning no box, not a failure.
            // WibuSystemInterrogator.LoadLicences tests it.
            return boxInfoList.Length;
        }

        /// <summary>
        /// Releases only the shared handle. UpdateProductItem releases its own handles itself.
        /// </summary>
        public void Close()
        {
            if (hcmse != null)
            {
                codeMeter.CmRelease(hcmse);
                hcmse = null;
            }
        }

        /// <summary>
        /// Investigates the licences held by the WIBU access.
        /// </summary>
        /// <param name="firmCode">Limit to entries of this firm code, or 0 to not limit.</param>
        /// <param name="productCode">Product code of the entries to select.</param>
        /// <returns>The list of licences found.</returns>
        /// <exception cref="Alsator.Wibu.WibuException"></exception>
        public List<WibuLicenceInfo> InvestigateLicences(UInt32 firmCode, UInt32 productCode)
        {
            // Holds one entry per matching box entry across all boxes, and stays empty if no box
            // holds productCode.
            List<WibuLicenceInfo> licenceInfoList = new List<WibuLicenceInfo>();

            // Uses the boxes cached by Open, so a box attached later is not seen until Open runs
            // again.
            foreach (CmBoxInfo boxInfo in this.boxInfoList)
            {
                // The firmCode argument narrows the entries requested for this box.
                CmBoxEntry[] boxEntries = codeMeter.CmGetBoxContents(this.hcmse,
                    CmGetBoxContentsOption.CM_GBC_ALL_MINUS_TNB,
                    firmCode,
                    boxInfo);

                // Several entries in one box can share the product code, so one box can add more
                // than one licence.
                foreach (CmBoxEntry boxEntry in boxEntries)
                {
                    // Select entry corresponding to product code
                    if (boxEntry.ProductCode == productCode)
                    {
                        // Each flag tests one bit of SetPios. For example, SetPios 0x2A0 (0x200 +
                        // 0x80 + 0x20) gives protected, hidden and user data true and extended
                        // protected data false.
                        bool hasProtectedData = ((boxEntry.SetPios & 0x20u) != 0);
                        bool hasExtProtectedData = ((boxEntry.SetPios & 0x40u) != 0);
                        bool hasHiddenData = ((boxEntry.SetPios & 0x80u) != 0);
                        bool hasUserData = ((boxEntry.SetPios & 0x200u) != 0);

                        // A date counts as set if the year is non-zero, or if month and day are
                        // both non-zero. For example, year 0, month 5 and day 0 counts as no
                        // expiry date.
                        bool hasExpiryDate = (boxEntry.ExpirationTime.Year != 0) ||
                                             ((boxEntry.ExpirationTime.Month != 0)
                                              && (boxEntry.ExpirationTime.Day != 0));
                        WibuLicenceInfo licenceInfo = null;
                        // The two constructors keep HasExpiryDate in step with whether an
                        // ExpiryDate was supplied.
                        if (hasExpiryDate)
                        {
                            // The stored firm code is the method's firmCode argument, not a value
                            // read from the entry, so a search with firmCode 0 yields licences
                            // whose FirmCode is 0.
                            licenceInfo = new WibuLicenceInfo(
                                boxInfo.BoxMask, boxInfo.SerialNumber,
                                firmCode, productCode, boxEntry.FeatureMap,
                                Globals.ToDateTime(boxEntry.ExpirationTime),
                                hasProtectedData, hasExtProtectedData, hasHiddenData, hasUserData);
                        }
                        else
                        {
                            licenceInfo = new WibuLicenceInfo(boxInfo.BoxMask, boxInfo.SerialNumber,
                                firmCode, productCode, boxEntry.FeatureMap,
                                hasProtectedData, hasExtProtectedData, hasHiddenData, hasUserData);
                        }

                        licenceInfoList.Add(licenceInfo);
                    }
                }
            }

            return licenceInfoList;
        }

        /// <summary>
        /// Investigates the licence users of the WIBU access.
        /// </summary>
        /// <returns>The list of licence users found.</returns>
        /// <exception cref="Alsator.Wibu.WibuException"></exception>
        public List<WibuLicenceUserInfo> InvestigateLicenceUsers()
        {
            // Returns an empty list when the handle reports no users.
            List<WibuLicenceUserInfo> licenceUserInfoList = new List<WibuLicenceUserInfo>();

            // CmGetInfo returns an object that is cast to a CmNetInfoUserExt array. A result of
            // another type throws InvalidCastException here.
            CmNetInfoUserExt[] infoArray = (CmNetInfoUserExt[])
                this.codeMeter.CmGetInfo(this.hcmse, CmGetInfoOption.GI_CM_USER_INFO_EXT);
            foreach (CmNetInfoUserExt info in infoArray)
            {
                // Mask and serial are joined by a hyphen. For example, mask 3 and serial 1234567
                // give "3-1234567".
                string serialNumber = string.Format("{0}-{1}", info.Mask, info.Serial);

                // Ctrl is cast straight to UserAccessType, so a value that matches no member keeps
                // its number and later shows as "Invalid". All three times pass through
                // Globals.ConvertSecondsSince2000.
                licenceUserInfoList.Add(new WibuLicenceUserInfo(serialNumber, 
                    info.FirmCode, info.ProductCode, info.FeatureMap,
                    info.ClientAddress,
                    info.Credential.Username, info.Credential.PID, info.Credential.UserDefinedText,
                    (WibuLicenceUserInfo.UserAccessType)info.Ctrl, info.AccessMode,
                    Alsator.Utils.Globals.ConvertSecondsSince2000(info.Credential.CreationTime),
                    Alsator.Utils.Globals.ConvertSecondsSince2000(info.Credential.ExpirationTime),
                    Alsator.Utils.Globals.ConvertSecondsSince2000(info.LastAccessTime)));
            }

            return licenceUserInfoList;
        }

        /// <summary>
        /// Updates product item product code and optionally unit counter, hidden data and text.
        /// </summary>
        /// <param name="firmCode">The firm code of the box.</param>
        /// <param name="productCode">The product code of the box.</param>
        /// <param name="boxIndex">Box index in the WIBU commander's box list.</param>
        /// <param name="progProv">Where to put progress report.</param>
        /// <returns>True iff successful.</returns>
        public bool UpdateProductItem(UInt32 firmCode, UInt32 productCode, int boxIndex, ProgProv progProv)
        {
            // API failures are written to progProv and end the method with false instead of an
            // exception.
            progProv.AppendText("  * Start of UpdateProductItem *");
            progProv.AppendText("NOTICE: For programming CmDongles the HIP API should be used!");

            // The upper bound is checked first. A negative index such as -1 passes it and is
            // caught by the second check with the no-dongle message.
            if (boxIndex >= boxInfoList.Length)
            {
                progProv.AppendText("ERROR :  BoxIndex not in range.");
                return false;
            }
            if (boxIndex < 0)
            {
                progProv.AppendText("ERROR :  No CmDongle found. Aborting.");
                return false;
            }

            // Access the product item
            HCMSysEntry hcmse = null, hfsb = null;

            // A permanent access on the box chosen by boxIndex, limited to firmCode, with
            // CMACCESS_USE_SERIALNUMBER set alongside BoxInfo.
            CmAccess cmAccess = new CmAccess();
            cmAccess.Ctrl = CmAccess.Option.CMACCESS_PERMANENT
                          | CmAccess.Option.CMACCESS_USE_SERIALNUMBER;
            cmAccess.FirmCode = firmCode;

            cmAccess.BoxInfo = boxInfoList[boxIndex];

            // This hcmse is a local that hides the field, so this handle is separate from Open's
            // and this method must release it on each return after it is acquired.
            hcmse = codeMeter.CmAccess(CmAccessOption.Local, cmAccess);
            if (hcmse == null)
            {
                // No handle is held on this path, so nothing needs releasing.
                progProv.AppendText(String.Format("Product Item {0} does not exist. Abort updating Product Item.", productCode));
                return false;
            }

            progProv.AppendText(string.Format("Start to update Product Item {0}:{1} in {2}-{3}",
                firmCode, productCode, boxInfoList[boxIndex].BoxMask, boxInfoList[boxIndex].SerialNumber));

            // If this is a FSB access, the hfsb is not NULL and need to be released.
            // It is necessary to check write access on FSB!
            if (firmCode != 0)
            {
                CmAccess cmAccessFsb = new CmAccess();

                // The FSB access uses firm code 99, a product code equal to the target firmCode,
                // and feature code 32, all passed exactly as written.
                cmAccessFsb.Ctrl = CmAccess.Option.CMACCESS_PERMANENT | CmAccess.Option.CMACCESS_NO_USER_LIMIT;
                cmAccessFsb.FirmCode = 99u;
                cmAccessFsb.ProductCode = firmCode;
                cmAccessFsb.FeatureCode = 32u;

                // If this fails, only the product item handle is held, so only it is released.
                hfsb = codeMeter.CmAccess(CmAccessOption.LocalLan, cmAccessFsb); 
                if (hfsb == null)
                {
                   progProv.AppendText(String.Format("ERROR :  Could not access FSB entry: {0}", codeMeter.CmGetLastErrorText()));
                   codeMeter.CmRelease(hcmse);
                   return false;
                }
            }
            else
                hfsb = hcmse;

            // With firmCode 0, hfsb is the same handle as hcmse. That is why every cleanup
            // releases hfsb only when firmCode is non-zero, so the one handle is not released
            // twice.
            CmInternalEntryInfo[] cmInternalEntryInfoArray = (CmInternalEntryInfo[])codeMeter.CmGetInfo(hcmse,
                CmGetInfoOption.GI_CM_INTERNAL_ENTRY_INFO);
            // A null array is treated as failure. Below, only element 0 is read.
            if (cmInternalEntryInfoArray == null)
            {
                progProv.AppendText(String.Format("ERROR :  CmGetInfo(): {0}", codeMeter.CmGetLastErrorText()));
                codeMeter.CmRelease(hcmse);
                if (firmCode != 0)
                    codeMeter.CmRelease(hfsb);
                return false;
            }

            // 1 - Create a sequency to update a product item (firmware, licence)
            // The updates will consist of updating a product code, optionally
            // increasing the unit counter, updating or adding hidden data and 
            // updateing or adding text.

            CmProgramUpdateProductItem updateProductItem = new CmProgramUpdateProductItem();
            // The firm and product item references, firm item type and update counter all come
            // from element 0 of the internal entry info.
            updateProductItem.FirmItemReference = cmInternalEntryInfoArray[0].FirmItemReference;
            updateProductItem.ProductItemReference = cmInternalEntryInfoArray[0].ProductItemReference;

            // 1b) Define initial data for command sequence
            CmCreateItem cmCreateItem = new CmCreateItem();
            // cmCreateItem carries the firm code, box and new product code into CmCreateSequence,
            // which takes it by ref.
            cmCreateItem.FirmCode = firmCode;
            cmCreateItem.FirmItemType = cmInternalEntryInfoArray[0].FirmItemType; // needed for fw/ix-programming
            cmCreateItem.FirmUpdateCounter = cmInternalEntryInfoArray[0].FirmUpdateCounter;

            cmCreateItem.BoxInfoUser = boxInfoList[boxIndex];
            cmCreateItem.ProductCode = productCode;

            // 2 - Create command sequence i.e. update product code
            CmCreatePioProductCode productCodePio = new CmCreatePioProductCode();
            // The product code option points at the same item references as updateProductItem, so
            // the sequence rewrites this item's product code to productCode.
            productCodePio.TvbCtrl = CmCreatePioProductCode.Option.CMSTATE_PROGRAM_PERMANENT |
                CmCreatePioProductCode.Option.CMSTATE_PROGRAM_VIOLATION_PERMANENT |
                CmCreatePioProductCode.Option.CMSTATE_PROGRAM_COUNTER_PERMANENT;
            productCodePio.FirmItemReference = updateProductItem.FirmItemReference;
            productCodePio.ProductItemReference = updateProductItem.ProductItemReference;
            productCodePio.ProductCode = productCode;

            // Options are queued on hfsb, the handle later given to CmCreateSequence. Each failure
            // releases hcmse, and also hfsb when it is a separate FSB handle.
            if (false == codeMeter.CmCreateProductItemOption(hfsb,
                    CmCreateProductItemOptionOption.CM_CPIO_PRODUCT_CODE,
                    productCodePio))
            {
                progProv.AppendText(String.Format("ERROR :  CmCreateProductItemOption(Product Code): {0}",
                    codeMeter.CmGetLastErrorText()));
                codeMeter.CmRelease(hcmse);
                if (firmCode != 0)
                    codeMeter.CmRelease(hfsb);
                return false;
            }
            progProv.AppendText("  Preparing updating Product Code done.");

            // 3 - update UnitCounter, HiddenData or Plaintext containing information

            CmBoxEntry cmBoxEntry = (CmBoxEntry)codeMeter.CmGetInfo(hcmse, CmGetInfoOption.GI_CM_BOX_ENTRY);

            // UnitCounter - set increased unit counter 
            if ((cmBoxEntry.SetPios & Convert.ToUInt32(GlobalEntryOption.CM_LT_NO_VALIDPERIOD_COUNT)) ==
                Convert.ToUInt32(GlobalEntryOption.CM_LT_NO_VALIDPERIOD_COUNT))
            {
                // Runs only when every bit of CM_LT_NO_VALIDPERIOD_COUNT is set in SetPios. The
                // counter grows by a fixed 100, e.g. 250 becomes 350. In an unchecked build, a
                // counter within 100 of UInt32.MaxValue wraps to a small value.
                uint newUnitCounter = cmBoxEntry.UnitCounter + 100;

                if (false == codeMeter.CmCreateProductItemOption(hfsb,
                    CmCreateProductItemOptionOption.CM_CPIO_UNIT_COUNTER, newUnitCounter))
                {
                    progProv.AppendText(String.Format("ERROR :  CmCreateProductItemOption(Unit Counter): {0}",
                        codeMeter.CmGetLastErrorText()));
                    codeMeter.CmRelease(hcmse);
                    if (firmCode != 0)
                        codeMeter.CmRelease(hfsb);
                    return false;
                }
                progProv.AppendText(String.Format("  Preparing modifying Unit Counter done. Increased from {0} to {1}", cmBoxEntry.UnitCounter, newUnitCounter));
            }

            // HiddenData - set changed hidden data
            if ((cmBoxEntry.SetPios & Convert.ToUInt32(GlobalEntryOption.CM_LT_HIDDENDATA)) ==
                 Convert.ToUInt32(GlobalEntryOption.CM_LT_HIDDENDATA))
            {
                // Runs only when the CM_LT_HIDDENDATA bits are set. The fixed text below replaces
                // the entry's hidden data.
                CmCreatePioHiddenData hiddenData = new CmCreatePioHiddenData();
                hiddenData.HiddenDataAccessCode = 0;
                hiddenData.ExtType = 0x02; // UTF8
                string someHiddenData = "This is the changed contents of a hidden data entry.";
                // DataLen and Total take the string's character count, which equals its UTF-8 byte
                // count because the text is ASCII. Array.Copy then copies that many bytes into
                // hiddenData.Data.
                hiddenData.DataLen = (ushort)someHiddenData.Length;
                hiddenData.Total = (ushort)someHiddenData.Length;
                Array.Copy(Encoding.UTF8.GetBytes(someHiddenData), hiddenData.Data, hiddenData.DataLen);

                if (false == codeMeter.CmCreateProductItemOption(hfsb,
                    CmCreateProductItemOptionOption.CM_CPIO_HIDDEN_DATA, hiddenData))
                {
                    progProv.AppendText(String.Format("ERROR :  CmCreateProductItemOption(HiddenData): {0}",
                        codeMeter.CmGetLastErrorText()));
                    codeMeter.CmRelease(hcmse);
                    if (firmCode != 0)
                        codeMeter.CmRelease(hfsb);
                    return false;
                }
                progProv.AppendText("  Preparing modifying Hidden Data done.");
            }

            // update plain text
            CmCreatePioText someInformation = new CmCreatePioText();
            // If the entry already has text (CM_LT_TEXT bits set), the text is updated; otherwise
            // it is added. Both branches combine their choice with CM_CPIO_TEXT and clean up the
            // same way on failure.
            if ((cmBoxEntry.SetPios & Convert.ToUInt32(GlobalEntryOption.CM_LT_TEXT)) ==
                 Convert.ToUInt32(GlobalEntryOption.CM_LT_TEXT))
            {
                // ToLongTimeString formats the UTC time with the current culture, so the stored
                // text depends on the machine's settings.
                someInformation.Text = "CmDemo C# updated this entry at " + DateTime.UtcNow.ToLongTimeString() + " (UTC)";

                if (false == codeMeter.CmCreateProductItemOption(hfsb,
                    CmCreateProductItemOptionOption.CM_CPIO_UPDATE_TEXT | CmCreateProductItemOptionOption.CM_CPIO_TEXT,
                    someInformation))
                {
                    progProv.AppendText(String.Format("ERROR :  CmCreateProductItemOption(Text): {0}",
                        codeMeter.CmGetLastErrorText()));
                    codeMeter.CmRelease(hcmse);
                    if (firmCode != 0)
                        codeMeter.CmRelease(hfsb);
                    return false;
                }
            }
            else
            {
                someInformation.Text = "CmDemo C# add this entry at " + DateTime.UtcNow.ToLongTimeString() + " (UTC)";

                if (false == codeMeter.CmCreateProductItemOption(hfsb,
                   CmCreateProductItemOptionOption.CM_CPIO_ADD_TEXT | CmCreateProductItemOptionOption.CM_CPIO_TEXT,
                   someInformation))
                {
                    progProv.AppendText(String.Format("ERROR :  CmCreateProductItemOption(Text): {0}",
                        codeMeter.CmGetLastErrorText()));
                    codeMeter.CmRelease(hcmse);
                    if (firmCode != 0)
                        codeMeter.CmRelease(hfsb);
                    return false;
                }
            }
            progProv.AppendText("  Preparing modifying Text done.");

            // 4 - Create command sequence
            byte[] progDataArray = codeMeter.CmCreateSequence(hfsb,
                GlobalProgrammingOption.CM_GP_UPDATE_PRODUCTITEM,
                ref cmCreateItem, updateProductItem);

            // CmCreateSequence turns the queued options into one byte array, and a null or empty
            // array counts as failure.
            if (progDataArray == null || progDataArray.Length == 0)
            {
                progProv.AppendText(String.Format("ERROR :  CmCreateSequence(UpdateProductItem): {0}", codeMeter.CmGetLastErrorText()));
                codeMeter.CmRelease(hcmse);
                if (firmCode != 0)
                    codeMeter.CmRelease(hfsb);
                return false;
            }
            progProv.AppendText("  Creation of Sequence done.");
                
            // The FSB entry is no longer needed
            if (firmCode != 0)
                codeMeter.CmRelease(hfsb);


            // 5 - Program command sequence
            if (false == codeMeter.CmProgram(hcmse, GlobalProgrammingOption.CM_GP_UPDATE_PRODUCTITEM, progDataArray))
            {
                // When firmCode is non-zero, the FSB handle was already released above, so this
                // failure path releases only hcmse. The sequence is programmed through the product
                // item handle.
                progProv.AppendText(String.Format("ERROR :  CmProgram(UpdateProductItem): {0}", codeMeter.CmGetLastErrorText()));
                codeMeter.CmRelease(hcmse);
                return false;
            }
            progProv.AppendText("  Programming of Product Item done.");

            // Only this method's handle is released here. The shared handle and boxInfoList from
            // Open stay as they were.
            codeMeter.CmRelease(hcmse);

            progProv.AppendText("Finished modifying Product Item without errors.");

            return true;
        }
    }
}
