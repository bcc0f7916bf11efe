/*
 * A CSLA business rule that checks a part transfer's source and destination. It runs only when
 * both bin locations are given. Within one storeroom, the source and destination part numbers must
 * be identical. Across storerooms, the source part must exist in the source storeroom and its
 * recorded bin must match the source bin. The first failure found becomes an error on the source
 * part number.
 */
using System;
using System.Collections.Generic;

using Csla.Rules;
using Csla.Core;

using SAP.Inventory.Business;
using FASTER.BusinessInfo.Part;
using SAP.Inventory.Application;

namespace SAP.Inventory.Business
{
    public class TransferPartNumberAndStoreroomValidationRule : BusinessRule
    {
        public TransferPartNumberAndStoreroomValidationRule(IPropertyInfo transferFromPartNumberProperty, IPropertyInfo transferFromStoreroomProperty,
            IPropertyInfo transferFromBinLocationProperty, IPropertyInfo transferToPartNumberProperty, IPropertyInfo transferToStoreroomProperty,
            IPropertyInfo transferToBinLocationProperty, IPropertyInfo SapHanaPkProperty)
            : base(transferFromPartNumberProperty)
        {
            // The seven inputs are read back by index in Execute: three for the source, three for
            // the destination, then the key value.
            InputProperties = new List<IPropertyInfo> { transferFromPartNumberProperty, transferFromStoreroomProperty, transferFromBinLocationProperty,
            transferToPartNumberProperty, transferToStoreroomProperty, transferToBinLocationProperty, SapHanaPkProperty };
        }

        protected override void Execute(IRuleContext context)
        {
            string result = string.Empty;
            string sfItemNumberProperty = Convert.ToString(context.InputPropertyValues[InputProperties[0]]);
            string sfStoreroomProperty = Convert.ToString(context.InputPropertyValues[InputProperties[1]]);
            string sfBinLocationProperty = Convert.ToString(context.InputPropertyValues[InputProperties[2]]);
            string stItemNumberProperty = Convert.ToString(context.InputPropertyValues[InputProperties[3]]);
            string stStoreroomProperty = Convert.ToString(context.InputPropertyValues[InputProperties[4]]);
            string stBinLocationProperty = Convert.ToString(context.InputPropertyValues[InputProperties[5]]);
            string hanaPkId = Convert.ToString(context.InputPropertyValues[InputProperties[6]]);


            // If either bin location is blank, no checks run.
            if (!string.IsNullOrWhiteSpace(stBinLocationProperty) && !string.IsNullOrWhiteSpace(sfBinLocationProperty))
            {
                // string.Equals here is ordinal and case-sensitive, so "s1" and "S1" count as
                // different storerooms.
                if (sfStoreroomProperty.Equals(stStoreroomProperty))
                {
                    // For example, a transfer from "P1" in storeroom "S1" to "P2" in "S1" is
                    // rejected with the same-storeroom message.
                    if (!sfItemNumberProperty.Equals(stItemNumberProperty))
                    {
                        result = string.Format(
                            SAP.Inventory.Application.IntegrationStringResources.PartTransferSameStoreroomValidMessage,
                            IntegrationStringResources.PX_TRANSFER_PK,
                            hanaPkId,
                            stItemNumberProperty,
                            sfItemNumberProperty);
                    }
                }
                else
                {
                    // Only the source part is looked up. The destination part number and bin are
                    // not compared with stored data on this path.
                    PartInfo partInfo = PartInfo.GetInfo(sfItemNumberProperty, sfStoreroomProperty, false);

                    // A PartID of 0 means no part with that item number was found in the source
                    // storeroom.
                    if (partInfo.PartID == 0)
                    {
                        result = string.Format(
                            SAP.Inventory.Application.IntegrationStringResources.ItemNumberNotInStoreroomMessage,
                            IntegrationStringResources.PX_TRANSFER_PK,
                                hanaPkId,
                                sfItemNumberProperty,
                                sfStoreroomProperty);

                    }
                    else if (!partInfo.BinLocation.Equals(sfBinLocationProperty, StringComparison.OrdinalIgnoreCase))
                    {
                        result = string.Format(
                            SAP.Inventory.Application.IntegrationStringResources.PartTransferDifferentStoreroomValidMessage,
                            IntegrationStringResources.PX_TRANSFER_PK,
                            hanaPkId,
                            sfItemNumberProperty,
                            sfStoreroomProperty,
                            partInfo.BinLocation,
                            sfBinLocationProperty);
                    }
                }

            }
            if (!string.IsNullOrWhiteSpace(result))
            {
                context.AddErrorResult(InputProperties[0], result);
            }
        }
    }
}
