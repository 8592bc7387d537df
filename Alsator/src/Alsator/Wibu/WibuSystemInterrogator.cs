/*
 * Decides whether usable licences exist for one firm and product code. LoadLicences opens a
 * WibuAccessPoint, reads the matching licences and keeps the feature maps of those not yet
 * expired, then closes the access point once it was opened. The result and the licence list stay
 * in fields, so GetLicencesInfo works only after a load that got as far as reading licences.
 */
using System;
using System.Collections.Generic;

using CodeMeter;

namespace Alsator.Wibu
{
    class WibuSystemInterrogator
    {
        CmAccessOption accessOption;
        UInt32 firmCode;
        UInt32 productCode;
        bool licencesLoaded = false;

        List<WibuLicenceInfo> licenceInfoList = null;

        /// <summary>
        /// Cleared at each load. It can hold duplicates when several licences share a feature map.
        /// </summary>
        List<uint> featureMaps = new List<UInt32>();

        public WibuSystemInterrogator(CmAccessOption accessOption, UInt32 firmCode, UInt32 productCode)
        {
            this.accessOption = accessOption;
            this.firmCode = firmCode;
            this.productCode = productCode;
        }

        public bool LoadLicences()
        {
            // Starts true, and each later stage can only clear it, so no box, no matching licence,
            // no unexpired licence or a caught exception each give false.
            this.licencesLoaded = true;

            this.featureMaps.Clear();

            WibuAccessPoint wibuAccessPoint = new WibuAccessPoint();
            // Open is outside the try, so a WibuException from it reaches the caller instead of
            // turning into false.
            int boxCount = wibuAccessPoint.Open(this.accessOption, this.firmCode);

            try
            {
                if (boxCount == 0)
                {
                    this.licencesLoaded = false;
                }

                if (this.licencesLoaded)
                {
                    // Retrieve licence information for our dongles
                    this.licenceInfoList = wibuAccessPoint.InvestigateLicences(this.firmCode, this.productCode);
                    if (licenceInfoList.Count == 0)
                    {
                        this.licencesLoaded = false;
                    }
                }

                if (licencesLoaded)
                {
                    // A licence is kept if it has no expiry date, or if its date is at or after
                    // local DateTime.Now. For example, one that expired an hour ago is skipped.
                    foreach (WibuLicenceInfo licence in this.licenceInfoList)
                    {
                        // Ignore licences that have expired
                        if ((!licence.HasExpiryDate) || (licence.ExpiryDate >= DateTime.Now))
                            featureMaps.Add(licence.FeatureMap);
                    }
                    if (featureMaps.Count == 0)
                    {
                        this.licencesLoaded = false;
                    }
                }
            }
            catch
            {
              // Swallows any exception from the steps above. licenceInfoList may then still hold
              // the list from an earlier load.
              this.licencesLoaded = false;
            }
            finally
            {
                wibuAccessPoint.Close();
            }

            return this.licencesLoaded;
        }

        public List<WibuLicenceInfo> GetLicencesInfo()
        {
            // Null only until a load assigns the list. After a load that returned false because
            // every licence had expired, the list is still returned.
            if (licenceInfoList == null)
                throw new WibuException("The licence info has not been read successfully.");

            return licenceInfoList;
        }
    }
}
