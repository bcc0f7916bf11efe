/*
 * A CSLA business rule that checks a physical count quantity. The check runs only when the
 * record's primary key value is present. It accepts counts from zero up to 999999999.999 and
 * reports anything outside that range as an error on the count property.
 */
using System;
using System.Collections.Generic;

using Csla.Rules;
using Csla.Core;

using SAP.Inventory.Business;

namespace SAP.Inventory.Business
{
    public class CountValidationRule : BusinessRule
    {
        public CountValidationRule(IPropertyInfo countProperty, IPropertyInfo phyCountPKProperty)
            : base(countProperty)
        {
            // Index 0 is the count and index 1 is the key. Execute reads the values back by these
            // positions, so the order must stay as it is.
            InputProperties = new List<IPropertyInfo> { countProperty, phyCountPKProperty };
            AffectedProperties.Add(phyCountPKProperty);
        }

        protected override void Execute(IRuleContext context)
        {
            decimal quantityProperty = Convert.ToDecimal(context.InputPropertyValues[InputProperties[0]]);
            string hanaPkId = Convert.ToString(context.InputPropertyValues[InputProperties[1]]);

            // An empty string from IsRecordValid means the record passed.
            string result = IsRecordValid(quantityProperty, hanaPkId);
            if (!string.IsNullOrWhiteSpace(result))
            {
                context.AddErrorResult(InputProperties[0], result);
            }
        }

        private string IsRecordValid(decimal count, string phyCountPKProperty)
        {
            string result = string.Empty;

            if (!string.IsNullOrWhiteSpace(phyCountPKProperty))
            {
                // For example, a count of -1 with key "A1" gets the less-than-zero message, and
                // 1000000000 gets the exceed-max message. Both messages have the key value filled
                // into their placeholder.
                if (count < 0)
                {
                    result = string.Format(
                        SAP.Inventory.Application.IntegrationStringResources.QuantityLessThanZeroMessage,
                        phyCountPKProperty);
                }
                else if (count > 999999999.999m)
                    {
                    result = string.Format(
                SAP.Inventory.Application.IntegrationStringResources.QuantityExceedMaxValueMessage,
                    phyCountPKProperty);
                }
            }
            return result;
        }
    }
}
