/*
 * A CSLA business rule for part receipts that compares an incoming bin location with the bin
 * already recorded for the part in the given storeroom. It looks up the part and reports a
 * mismatch as an error on the part number.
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
    public class ReceiptStoreroomValidationRule : BusinessRule
    {
        public ReceiptStoreroomValidationRule(IPropertyInfo partNumberProperty, IPropertyInfo storeroomProperty,
            IPropertyInfo binLocationProperty, IPropertyInfo SapHanaPkProperty)
            : base(partNumberProperty)
        {
            InputProperties = new List<IPropertyInfo> { partNumberProperty, storeroomProperty, binLocationProperty, SapHanaPkProperty };
        }

        protected override void Execute(IRuleContext context)
        {
            string result = string.Empty;
            string itemNumberProperty = Convert.ToString(context.InputPropertyValues[InputProperties[0]]);
            string storeroomProperty = Convert.ToString(context.InputPropertyValues[InputProperties[1]]);
            string binLocationProperty = Convert.ToString(context.InputPropertyValues[InputProperties[2]]);
            string hanaPkId = Convert.ToString(context.InputPropertyValues[InputProperties[3]]);

            // With no incoming bin location there is nothing to compare, so no lookup is made and
            // no error is added.
            if (!string.IsNullOrWhiteSpace(binLocationProperty))
            {
                PartInfo partInfo = PartInfo.GetInfo(itemNumberProperty, storeroomProperty, false);
                // A part with no bin on record accepts any incoming bin. The comparison ignores
                // case, so a stored "A-01" passes an incoming "a-01" but fails against "B-02".
                if (!string.IsNullOrWhiteSpace(partInfo.BinLocation) && !partInfo.BinLocation.Equals(binLocationProperty, StringComparison.OrdinalIgnoreCase))
                {
                    // The message is filled with the receipt key column, the key value, the stored
                    // bin and the incoming bin, in that order.
                    result = string.Format(
                        SAP.Inventory.Application.IntegrationStringResources.PartReceiveBinLocationValidMessage,
                        IntegrationStringResources.PR_RECEIPT_PK,
                        hanaPkId,
                        partInfo.BinLocation,
                        binLocationProperty);

                }
            }
            if (!string.IsNullOrWhiteSpace(result))
            {
                context.AddErrorResult(InputProperties[0], result);
            }
        }
    }
}
