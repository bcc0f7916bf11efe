/*
 * A CSLA business rule that checks a storeroom for transfer and drawdown records. It chooses the
 * key-column constant from the record's primary key column name and calls
 * Function.IsStoreRoomRecordValid. Any message returned is attached as an error to the storeroom
 * property.
 */
using System;
using System.Collections.Generic;

using Csla.Rules;
using Csla.Core;


using SAP.Inventory.Business;

using SAP.Inventory.Application;

namespace SAP.Inventory.Business
{
    public class StoreroomValidationRule : BusinessRule
    {
        public StoreroomValidationRule(IPropertyInfo transferTostoreroomProperty, IPropertyInfo SapHanaPkProperty, IPropertyInfo PrimaryKeyColumnNameProperty)
            : base(transferTostoreroomProperty)
        {
            // Execute reads these values by position: storeroom, key value, then key column name.
            InputProperties = new List<IPropertyInfo> { transferTostoreroomProperty, SapHanaPkProperty, PrimaryKeyColumnNameProperty };
        }

        protected override void Execute(IRuleContext context)
        {
            string transferTostoreroomProperty = Convert.ToString(context.InputPropertyValues[InputProperties[0]]);
            string hanaPkId = Convert.ToString(context.InputPropertyValues[InputProperties[1]]);
            string PrimaryKeyColumnName = Convert.ToString(context.InputPropertyValues[InputProperties[2]]);
            string result = string.Empty;
            // Record types other than transfer and drawdown skip the check, and result stays
            // empty.
            if (PrimaryKeyColumnName.Equals(IntegrationStringResources.PX_TRANSFER_PK))
            {
                result = SAP.Inventory.Application.Function.IsStoreRoomRecordValid(transferTostoreroomProperty, hanaPkId, IntegrationStringResources.PX_TRANSFER_PK);
            }else if (PrimaryKeyColumnName.Equals(IntegrationStringResources.DRAWDOWN_PK))
            {
                result = SAP.Inventory.Application.Function.IsStoreRoomRecordValid(transferTostoreroomProperty, hanaPkId, IntegrationStringResources.DRAWDOWN_PK);
            }
            if (!string.IsNullOrWhiteSpace(result))
            {
                context.AddErrorResult(InputProperties[0], result);
            }


        }
    }
}
