/*
 * A CSLA business rule that rejects a transfer whose quantity exceeds the stock available for the
 * source part. When the record has a key value, it reads the costing setting and asks
 * TransactionInfoList for the available quantity of the source PartID. It reports any excess as an
 * error on the source part number.
 */
using System;
using System.Collections.Generic;

using Csla.Rules;
using Csla.Core;

using SAP.Inventory.Business;
using FASTER.BusinessInfo.Part;
using FASTER.Application.FieldConfiguration;
using SAP.Inventory.Application;

namespace SAP.Inventory.Business
{
    public class TransferQuantityValidationRule : BusinessRule
    {
        public TransferQuantityValidationRule(IPropertyInfo transferFromPartNumberProperty, IPropertyInfo transferFromStoreroomProperty, IPropertyInfo SapHanaPkProperty,
            IPropertyInfo transferQtyProperty, IPropertyInfo transferFromPartIDProperty)
            : base(transferFromPartNumberProperty)
        {
            // Execute reads these inputs by index, so the order matters.
            InputProperties = new List<IPropertyInfo> { transferFromPartNumberProperty, transferFromStoreroomProperty, SapHanaPkProperty,
                transferQtyProperty, transferFromPartIDProperty };
            AffectedProperties.Add(transferFromPartIDProperty);
        }

        protected override void Execute(IRuleContext context)
        {
            string itemNumberProperty = Convert.ToString(context.InputPropertyValues[InputProperties[0]]);
            string storeroomProperty = Convert.ToString(context.InputPropertyValues[InputProperties[1]]);
            string hanaPkId = Convert.ToString(context.InputPropertyValues[InputProperties[2]]);
            decimal transferQtyProperty = Convert.ToDecimal(context.InputPropertyValues[InputProperties[3]]);
            // The rule does not look up the source part itself. It uses whatever PartID value the
            // object holds when the rule runs.
            int transferFromPartID = Convert.ToInt32(context.InputPropertyValues[InputProperties[4]]);

            string result = string.Empty;

            // Records without a key value skip the stock lookup entirely.
            if(!string.IsNullOrWhiteSpace(hanaPkId))
            {
                // The costing setting is passed to the available-quantity lookup together with the
                // source PartID.
                int costingInfo = Convert.ToInt32(ApplicationSettingsInfo.GetCostingInfo().Value);

                decimal availableQty = TransactionInfoList.GetAvailableQty(transferFromPartID, costingInfo);

                // Equal quantities pass. With 5 available, a transfer of 5 is accepted and a
                // transfer of 7 fails. The message includes both the available and the requested
                // amounts.
                if (transferQtyProperty > availableQty)
                {
                    result = string.Format(
                        SAP.Inventory.Application.IntegrationStringResources.TransferQtyLessAvailableQtyMessage,
                        IntegrationStringResources.PX_TRANSFER_PK,
                        hanaPkId,
                        itemNumberProperty,
                        storeroomProperty,
                        availableQty,
                        transferQtyProperty);

                }
            }
            if (!string.IsNullOrWhiteSpace(result))
            {
                context.AddErrorResult(InputProperties[0], result);
            }
        }
    }
}
