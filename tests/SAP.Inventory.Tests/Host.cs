/*
 * Test base that rebuilds the in-memory host store before each test and hands out import rows.
 * Draw-down and receipt rows built with the same line string carry the same order number, vendor,
 * purchase order, part and storeroom.
 */
using System;
using FASTER.Application.Common;
using FASTER.Business.Part;
using FASTER.BusinessInfo.Part;
using SAP.Inventory.Application;
using SAP.Inventory.Business;
using Xunit;

// The host stand-in is one static store, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAP.Inventory.Tests
{
    /// <summary>
    /// Each test starts on a store with the costing setting, storerooms MAIN and EAST, the price
    /// adjustment reasons, and part P1 in MAIN, bin A1, 10 on hand at 5.00.
    /// </summary>
    public abstract class HostTest
    {
        protected const int IntegrationID = 7;
        protected readonly int P1;

        protected HostTest()
        {
            // Reset comes first because the store is static; without it, rows from an earlier test
            // would still be there.
            HostStore.Reset();
            // The setting's Value is a string, so the enum's number is stored as text.
            HostStore.SetSetting(ApplicationSetting.CostingMethod, ((int)CostingMethodType.Average).ToString());
            HostStore.AddStoreroom("MAIN", 0.25m);
            HostStore.AddStoreroom("EAST", 0.40m);
            HostStore.AddPriceAdjustmentReason("Price adjust - SAP Parts Transfer Import");
            HostStore.AddPriceAdjustmentReason("Price adjust - SAP Goods Receipt Import");
            // P1 keeps the numeric ID the store assigned, not the part number.
            P1 = AddPart("P1", "MAIN", "A1", 10, 5m);
        }

        protected static int AddPart(string partNumber, string storeroom, string bin, decimal quantity, decimal unitCost)
        {
            Part part = Function.AddPart(storeroom, partNumber, "Filter " + partNumber, "EA", "EA", 1, 1, "Filters", bin, 0, 0);
            // Stock goes in only after the part exists, since PutStock takes the ID that AddPart
            // returned.
            HostStore.PutStock(part.PartID, quantity, unitCost);
            return part.PartID;
        }

        /// <summary>
        /// The getter builds a new configuration on every read, so a test that edits one row's
        /// configuration leaves the other rows untouched.
        /// </summary>
        protected static ImportConfiguration Configuration => new ImportConfiguration
        {
            IntegrationID = IntegrationID, FasterUserID = 3, ShippingLocation = 1, VendorCountry = "US", VendorState = "TX",
            UnitOfOrder = "EA", UnitOfIssue = "EA", UnitMultiplier = 1, ItemTypeID = 1
        };

        /// <summary>
        /// A draw-down row of SAP order 4500 for vendor V1, purchase order PO1, part P1 in MAIN.
        /// </summary>
        protected static DrawDownsAndPurchaseOrders DrawDown(string line, decimal quantity, decimal unitCost)
        {
            DrawDownsAndPurchaseOrders row = DrawDownsAndPurchaseOrders.New();
            row.ImportConfiguration = Configuration;
            // The "D" prefix keeps draw-down keys apart from receipt keys, which start with "R".
            // For example, line "10" gives D10 here and R10 for its receipt.
            row.PrimaryKeyColumnName = IntegrationStringResources.DRAWDOWN_PK;
            row.SapHanaPk = "D" + line;
            row.VendorCode = "V1";
            row.VendorName = "Acme";
            row.PurchaseOrderNumber = "PO1";
            row.PurchaseOrderDesc = "Filters";
            row.ExpirationDate = new DateTime(2027, 12, 31);
            row.OrderDate = new DateTime(2026, 11, 1);
            row.SapOrderNumber = 4500;
            row.SapOrderLineItem = line;
            row.PartNumber = "P1";
            row.Storeroom = "MAIN";
            row.PartCategory = "Filters";
            row.PartDesc = "Oil filter";
            row.OrderQty = quantity;
            row.OrderUnitCost = unitCost;
            return row;
        }

        /// <summary>
        /// A receipt row of SAP order 4500 for part P1 in MAIN on the given invoice.
        /// </summary>
        protected static PartsReceive Receipt(string movementType, string line, decimal quantity, decimal unitCost, string invoiceNumber)
        {
            PartsReceive receipt = PartsReceive.New();
            receipt.IntegrationID = IntegrationID;
            receipt.PrimaryKeyColumnName = IntegrationStringResources.PR_RECEIPT_PK;
            receipt.SapHanaPk = "R" + line;
            receipt.MovementType = movementType;
            receipt.VendorCode = "V1";
            receipt.VendorName = "Acme";
            receipt.PurchaseOrderNumber = "PO1";
            receipt.PurchaseOrderDescription = "Filters";
            receipt.PurchaseOrderExpireDate = new DateTime(2027, 12, 31);
            receipt.OrderNumber = 4500;
            // The receipt reuses the draw-down's line string and order 4500, so a receipt for line
            // "10" has the same order and line values as the draw-down for line "10".
            receipt.OrderLineItem = line;
            receipt.PartNumber = "P1";
            receipt.Storeroom = "MAIN";
            receipt.ReceiveQty = quantity;
            receipt.ReceiveUnitCost = unitCost;
            // The invoice number is taken as given, so several receipts can share one invoice.
            receipt.InvoiceNumber = invoiceNumber;
            receipt.ReceiveDate = new DateTime(2026, 11, 20);
            return receipt;
        }
    }
}
