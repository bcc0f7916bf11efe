/*
 * A CSLA business rule that checks an item number and storeroom pair. It picks the key-column
 * constant from the record's primary key column name and passes it to
 * Function.IsStoreRoomAndPartRecordValid. Any message that call returns becomes an error on the
 * item number. A part ID found by the call is written back to the object's PartID property.
 */
using System;
using System.Collections.Generic;

using Csla.Rules;
using Csla.Core;

using FASTER.Business;

using FASTER.BusinessInfo.Part;
using SAP.Inventory.Application;
using SAP.Inventory.Business;


namespace SAP.Inventory.Business
{
    public class PartNumberAndStoreroomValidationRule : BusinessRule
    {
        public PartNumberAndStoreroomValidationRule(IPropertyInfo itemNumberProperty, IPropertyInfo storeroomProperty,
            IPropertyInfo SapHanaPkProperty, IPropertyInfo PartIDProperty, IPropertyInfo PrimaryKeyColumnNameProperty)
            : base(itemNumberProperty)
        {
            // The PartID property is only an output, not an input. Execute reads the inputs by
            // position, so their order matters.
            InputProperties = new List<IPropertyInfo> { itemNumberProperty, storeroomProperty, SapHanaPkProperty, PrimaryKeyColumnNameProperty };
            AffectedProperties.Add(PartIDProperty);
        }

        protected override void Execute(IRuleContext context)
        {
            string itemNumberProperty = Convert.ToString(context.InputPropertyValues[InputProperties[0]]);
            string storeroomProperty = Convert.ToString(context.InputPropertyValues[InputProperties[1]]);
            string hanaPkId = Convert.ToString(context.InputPropertyValues[InputProperties[2]]);
            string PrimaryKeyColumnName = Convert.ToString(context.InputPropertyValues[InputProperties[3]]);
            // partID stays 0 unless the validation call sets it through its ref parameter.
            int partID = 0;
            string result = string.Empty; 
            // The physical count, adjustment and transfer branches compare against literal column
            // names, while the receipt branch compares against the resource value. Any other
            // column name matches no branch, so result stays empty and no error is added.
            if (PrimaryKeyColumnName.Equals("PCC_PHYCOUNT_PK"))
            {
                result = SAP.Inventory.Application.Function.IsStoreRoomAndPartRecordValid(itemNumberProperty, storeroomProperty, hanaPkId,
                    IntegrationStringResources.PCC_PHYCOUNT_PK, ref partID, true);
            }
            else if (PrimaryKeyColumnName.Equals("PA_ADJUST_PK"))
            {
                result = SAP.Inventory.Application.Function.IsStoreRoomAndPartRecordValid(itemNumberProperty, storeroomProperty, hanaPkId,
                    IntegrationStringResources.PA_ADJUST_PK, ref partID, true);
            }
            else if (PrimaryKeyColumnName.Equals("PX_TRANSFER_PK"))
            {
                result = SAP.Inventory.Application.Function.IsStoreRoomAndPartRecordValid(itemNumberProperty, storeroomProperty, hanaPkId,
                    IntegrationStringResources.PX_TRANSFER_PK, ref partID, true);
            }
            else if (PrimaryKeyColumnName.Equals(IntegrationStringResources.PR_RECEIPT_PK))
            {
                // Receipts pass false as the last argument, while the other three record types
                // pass true.
                result = SAP.Inventory.Application.Function.IsStoreRoomAndPartRecordValid(itemNumberProperty, storeroomProperty, hanaPkId,
                    IntegrationStringResources.PR_RECEIPT_PK, ref partID, false);
            }
            if (!string.IsNullOrWhiteSpace(result))
            {
                context.AddErrorResult(InputProperties[0], result);
            }

            // AffectedProperties[1] is the PartID property added in the constructor after the
            // primary property. Only a positive ID is written back.
            if(partID > 0)
            context.AddOutValue(AffectedProperties[1], partID);
        }
    }
}
