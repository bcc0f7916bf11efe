/*
 * Drives the drawdown and purchase-order import end to end through the host store. Each test saves
 * one or more DrawDownsAndPurchaseOrders rows built by DrawDown, Receipt or Reversal, then reads
 * the resulting vendor, account, order, line and map rows back. Lines are found through the data
 * map keyed by SAP order 4500 and the line number, so the assertions depend on the import writing
 * that map. A failed import surfaces as RollbackException, and the tests check that earlier rows
 * and the account amount are left as they were.
 */
using System;
using System.Linq;
using FASTER.Application.Common;
using FASTER.Business.Integration;
using FASTER.Business.Part;
using FASTER.Business.Vendor;
using FASTER.Business.Vendor.PurchaseOrderAccount;
using FASTER.BusinessInfo.Integration;
using SAP.Inventory.Application;
using SAP.Inventory.Business;
using Xunit;

namespace SAP.Inventory.Tests
{
    public class DrawDownsAndPurchaseOrdersTests : HostTest
    {
        /// <summary>
        /// Single throws unless there is exactly one purchase order account. In these tests its
        /// Amount is quantity times price summed over the lines: for example, 10 at 5 gives 50.
        /// </summary>
        private static decimal AccountAmount => HostStore.Rows<PurchaseOrderAccount>().Single().Amount;

        /// <summary>
        /// Returns null when no map exists for the line, which lets a test check whether a line
        /// survived.
        /// </summary>
        private static OrderLineItem Line(string sapLine)
        {
            DataMapInfo map = DataMapInfo.GetInfo(IntegrationID, "Inventory", "OrderLineItem", "OrderLineItemID", null, "4500:" + sapLine);
            // ColumnValue is a string, so the row ID is compared through ToString.
            return HostStore.Rows<OrderLineItem>().SingleOrDefault(l => l.OrderLineItemID.ToString() == map.ColumnValue);
        }

        private static DrawDownsAndPurchaseOrders Reversal(string line)
        {
            // A reversal is the same draw-down row with quantity 0 and the delete flag set, so it
            // carries the same keys as the line it reverses.
            DrawDownsAndPurchaseOrders row = DrawDown(line, 0, 5);
            row.DeleteFlag = true;
            return row;
        }

        [Fact]
        public void ImportCreatesVendorPurchaseOrderAndOrderThenAddsLinesToThatOrder()
        {
            // The first import for V1 has to create an active vendor with the Inventory category,
            // the order, its map and the account: 10 at 5 gives 50.
            DrawDown("10", 10, 5).Save();

            Vendor vendor = Vendor.Get("V1");
            Assert.Equal(1, vendor.VendorStatusID);
            Assert.Equal("Inventory", vendor.CategoryList.Single().VendorCategoryDesc);
            Assert.Equal(50, AccountAmount);
            OrderLineItem first = Line("10");
            Assert.Equal(P1, first.PartID);
            Assert.Equal(10, first.OrderQty);
            Assert.Equal(HostStore.Rows<PurchaseOrderAccount>().Single().PurchaseOrderAccountID, first.PurchaseOrderAccountID);
            Assert.Equal("SAP order 4500 line 10", first.Comment);
            Assert.Equal(first.OrderID.ToString(), DataMapInfo.GetInfo(IntegrationID, "Inventory", "Order", "OrderID", null, "4500").ColumnValue);
            Assert.Equal("Oil filter", PartIdentification.Get(P1, false).PartName);

            // A second line on SAP order 4500 joins the existing order and adds 2 at 5 to the
            // account: 50 + 10 = 60.
            DrawDown("20", 2, 5).Save();

            Assert.Equal(first.OrderID, Line("20").OrderID);
            Assert.Equal(60, AccountAmount);
            Assert.Single(HostStore.Rows<Order>());
        }

        [Fact]
        public void ImportOfAMappedLineUpdatesItAndTheAccount()
        {
            DrawDown("10", 10, 5).Save();

            // Re-importing a mapped line replaces its quantity rather than adding a line, so the
            // account goes from 10 × 5 = 50 to 12 × 5 = 60.
            DrawDown("10", 12, 5).Save();

            Assert.Equal(12, Line("10").OrderQty);
            Assert.Single(HostStore.Rows<OrderLineItem>());
            Assert.Equal(60, AccountAmount);
        }

        [Fact]
        public void ImportOfANewPartAddsThePartAndItsVendorItem()
        {
            DrawDownsAndPurchaseOrders row = DrawDown("10", 1, 5);
            // The unknown part number P9 makes the import create the part in MAIN and a vendor
            // part with the same number.
            row.PartNumber = "P9";
            row.Save();

            int partID = PartIdentification.Get("P9", "MAIN").PartID;
            Assert.True(partID > 0);
            Assert.Equal(partID, Line("10").PartID);
            Assert.Equal("P9", VendorPart.Get(Line("10").VendorPartID).VendorPartNumber);
        }

        [Fact]
        public void ReversalOfAnUnreceivedLineRemovesTheLineTheOrderAndTheirMaps()
        {
            DrawDown("10", 10, 5).Save();

            // With nothing received, the reversal removes the line, the now-empty order and all
            // map rows.
            Reversal("10").Save();

            Assert.Empty(HostStore.Rows<OrderLineItem>());
            Assert.Empty(HostStore.Rows<Order>());
            Assert.Empty(HostStore.Rows<DataMap>());
        }

        [Fact]
        public void ReversalOfAPartlyReceivedLineCutsItToTheReceivedQuantity()
        {
            DrawDown("10", 10, 5).Save();
            Receipt("101", "10", 4, 5, "INV1").Save();

            // With 4 of 10 received, the reversal can't remove the line and cuts its quantity to 4
            // instead.
            Reversal("10").Save();

            Assert.Equal(4, Line("10").OrderQty);
        }

        [Fact]
        public void ImportRejectsAnInactiveVendorOrOneWithoutTheInventoryCategory()
        {
            // V1 exists beforehand with status 2, so the import fails the active check and rolls
            // back.
            Vendor vendor = Function.AddVendor("V1", "Acme", "US", "TX");
            vendor.VendorStatusID = 2;
            vendor.Save();
            var exception = Assert.Throws<RollbackException>(() => DrawDown("10", 10, 5).Save());
            Assert.Equal(string.Format(IntegrationStringResources.VendorNotActive, "DRAWDOWN_PK", "D10", "V1"), exception.Message);

            vendor.VendorStatusID = 1;
            // With the status restored, an empty category list fails the next check, and neither
            // rollback leaves a vendor purchase order behind.
            vendor.CategoryList.Clear();
            vendor.Save();
            exception = Assert.Throws<RollbackException>(() => DrawDown("10", 10, 5).Save());
            Assert.Equal(string.Format(IntegrationStringResources.InventoryCategoryNotAssignedToVendor, "DRAWDOWN_PK", "D10", "V1"), exception.Message);
            Assert.Empty(HostStore.Rows<VendorPurchaseOrder>());
        }

        [Fact]
        public void ImportRejectsAQuantityBelowTheReceivedAndRollsBack()
        {
            DrawDown("10", 10, 5).Save();
            Receipt("101", "10", 4, 5, "INV1").Save();
            // The amount is captured after the receipt so that the rollback can be checked against
            // it.
            decimal amount = AccountAmount;

            // A quantity of 3 is below the 4 already received.
            var exception = Assert.Throws<RollbackException>(() => DrawDown("10", 3, 5).Save());

            Assert.Equal(string.Format(IntegrationStringResources.DrawDownsAndPO_CannotReduceOrderQuantity, "D10"), exception.Message);
            Assert.Equal(10, Line("10").OrderQty);
            Assert.Equal(amount, AccountAmount);
        }

        [Fact]
        public void ReversalRejectsAFullyReceivedLine()
        {
            // Ordering 4 and receiving 4 leaves nothing to reverse, so the reversal is refused and
            // the line stays.
            DrawDown("10", 4, 5).Save();
            Receipt("101", "10", 4, 5, "INV1").Save();

            var exception = Assert.Throws<RollbackException>(() => Reversal("10").Save());

            Assert.Equal(string.Format(IntegrationStringResources.DrawDownsAndPO_CannotDeleteFullReceipt, "D10"), exception.Message);
            Assert.NotNull(Line("10"));
        }

        [Fact]
        public void ReversalOfAnUnmappedLineIsRejectedAndLogged()
        {
            var exception = Assert.Throws<RollbackException>(() => Reversal("10").Save());

            Assert.Equal(string.Format(IntegrationStringResources.OrderLineItemMappingNotExists, "DRAWDOWN_PK", "D10", 4500, "10"), exception.Message);
            IntegrationLog log = HostStore.Rows<IntegrationLog>().Single();
            Assert.Equal(exception.Message, log.Message);
            Assert.Equal("DrawDownsAndPO", log.ImportType);
        }
    }
}
