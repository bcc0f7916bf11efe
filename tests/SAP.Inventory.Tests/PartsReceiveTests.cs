/*
 * Exercises parts receipts against HostStore. Each test builds receipts with Receipt, saves them,
 * and checks receive line items, invoices, quantity on hand, unit cost and transactions. The
 * constructor saves draw-downs for lines "10" and "20" before every test, so each test starts from
 * the same order. Receipts keyed "101" post goods, and those keyed "102" reverse an earlier
 * receipt on the same invoice. Failures show up in two ways: Save throws RollbackException with a
 * formatted resource message, which Rejection and Message check, or business rules throw
 * ValidationException before anything is written.
 */
using System;
using System.Linq;
using Csla.Rules;
using FASTER.Application.Common;
using FASTER.Business.Inventory;
using FASTER.Business.Vendor;
using SAP.Inventory.Application;
using SAP.Inventory.Business;
using Xunit;

namespace SAP.Inventory.Tests
{
    public class PartsReceiveTests : HostTest
    {
        public PartsReceiveTests()
        {
            // P1 reads 14 on hand after receiving 4 and 10 after a full reversal, so the receipts
            // in these tests start from 10 units on hand.
            DrawDown("10", 10, 7).Save();
            DrawDown("20", 5, 7).Save();
        }

        /// <summary>
        /// Returns null when no invoice has the number, which the full reversal test relies on.
        /// SingleOrDefault throws if two invoices share the number.
        /// </summary>
        private static Invoice Invoice(string number) => HostStore.Rows<Invoice>().SingleOrDefault(i => i.InvoiceNumber == number);

        /// <summary>
        /// Fails the test unless Save throws RollbackException, and returns that exception's
        /// message for comparison with the expected resource text.
        /// </summary>
        private static string Rejection(PartsReceive receipt) => Assert.Throws<RollbackException>(() => receipt.Save()).Message;

        private static string Message(string format, string key) => string.Format(format, "PR_RECEIPT_PK", key, 4500, "10", "INV1");

        [Fact]
        public void GoodsReceiptWritesInvoiceAndReceiveLineItemAndAdjustsThePrice()
        {
            Receipt("101", "10", 4, 7, "INV1").Save();

            ReceiveLineItem item = HostStore.Rows<ReceiveLineItem>().Single();
            Assert.Equal(4, item.ReceiveQty);
            // Extended is quantity times unit cost, 4 × 7 = 28, and the invoice total equals it.
            Assert.Equal(28, item.Extended);
            Assert.Equal(Invoice("INV1").InvoiceID, item.InvoiceID);
            Assert.Equal(28, Invoice("INV1").TotalAmount);
            // Quantity on hand rises by the 4 units received, from 10 to 14.
            Assert.Equal(14, HostStore.QuantityOnHand(P1));
            Assert.Equal(7, HostStore.UnitCost(P1));
            // The receipt ends with a price adjustment transaction, even though the unit cost
            // stays at 7.
            Assert.Equal(InventoryTransactionType.PriceAdjust, (InventoryTransactionType)HostStore.Rows<Transaction>().Last().InventoryTransactionTypeID);

            // Line 20 loses its purchase order account; its receipt still goes through.
            Order order = Order.GetOrder(HostStore.Rows<OrderLineItem>().First().OrderID);
            order.OrderLineItemList.Last().PurchaseOrderAccountID = null;
            order.Save();
            Receipt("101", "20", 2, 7, "INV1").Save();

            Assert.Equal(42, Invoice("INV1").TotalAmount);
            Assert.Single(HostStore.Rows<Invoice>());
        }

        [Fact]
        public void PartialReversalReducesTheReceiveLineItemAndTheInvoice()
        {
            Receipt("101", "10", 4, 7, "INV1").Save();

            // A 102 reversal of 1 unit shrinks the existing line item rather than adding a new
            // row.
            Receipt("102", "10", 1, 7, "INV1").Save();

            ReceiveLineItem item = HostStore.Rows<ReceiveLineItem>().Single();
            // 4 − 1 = 3 units at 7 gives 21 for both the line and the invoice, and stock drops
            // from 14 to 13.
            Assert.Equal(3, item.ReceiveQty);
            Assert.Equal(21, item.Extended);
            Assert.Equal(21, Invoice("INV1").TotalAmount);
            Assert.Equal(13, HostStore.QuantityOnHand(P1));
        }

        [Fact]
        public void FullReversalDeletesTheReceiveLineItemAndItsLastInvoice()
        {
            Receipt("101", "10", 4, 7, "INV1").Save();

            // Reversing all 4 units removes the line item. It was the invoice's only line, so the
            // invoice goes too and stock returns to 10.
            Receipt("102", "10", 4, 7, "INV1").Save();

            Assert.Empty(HostStore.Rows<ReceiveLineItem>());
            Assert.Null(Invoice("INV1"));
            Assert.Equal(10, HostStore.QuantityOnHand(P1));
        }

        [Fact]
        public void ReceiptRejectsAnInactiveVendorAMissingPurchaseOrderOrPartAndRollsBack()
        {
            PartsReceive receipt = Receipt("101", "10", 4, 7, "INV1");
            receipt.PurchaseOrderNumber = "PO9";
            receipt.VendorName = "Renamed";
            // The unknown purchase order is reported with receipt key R10 and vendor V1.
            Assert.Equal(string.Format(IntegrationStringResources.PurchaseOrderNotExists, "PR_RECEIPT_PK", "R10", "PO9", "V1"), Rejection(receipt));
            // The vendor rename carried by the rejected receipt is rolled back with it.
            Assert.Equal("Acme", Vendor.Get("V1").VendorName);

            receipt = Receipt("101", "10", 4, 7, "INV1");
            receipt.PartNumber = "P9";
            Assert.Equal(string.Format(IntegrationStringResources.PartNotExists, "PR_RECEIPT_PK", "R10", "P9"), Rejection(receipt));

            Vendor vendor = Vendor.Get("V1");
            vendor.VendorStatusID = 2;
            vendor.Save();
            // Once status 2 is saved for V1, the same receipt is rejected as having no active
            // vendor.
            Assert.Equal(string.Format(IntegrationStringResources.ActiveVendorNotExists, "PR_RECEIPT_PK", "R10", "V1"), Rejection(Receipt("101", "10", 4, 7, "INV1")));
            // None of the three rejected receipts left a receive line item behind.
            Assert.Empty(HostStore.Rows<ReceiveLineItem>());
        }

        [Fact]
        public void ReceiptRejectsADuplicateInvoiceAQuantityOverTheBalanceOrAnEarlyDate()
        {
            PartsReceive early = Receipt("101", "10", 4, 7, "INV1");
            early.ReceiveDate = new DateTime(2026, 10, 31);
            Assert.Equal(string.Format(IntegrationStringResources.PartReceiveOrderDateValidMessage, "PR_RECEIPT_PK", "R10"), Rejection(early));

            Assert.Equal(Message(IntegrationStringResources.PartReceiveQuantityGreaterThanOrderQuantityValidationMessage, "R10"), Rejection(Receipt("101", "10", 11, 7, "INV1")));

            Receipt("101", "10", 4, 7, "INV1").Save();
            // A second goods receipt for the same line on INV1 counts as a duplicate invoice. The
            // next receipt, 4 already received plus 7 on INV2, passes the invoice check but
            // exceeds the total balance.
            Assert.Equal(Message(IntegrationStringResources.PartReceiveDuplicateInvoiceExists, "R10"), Rejection(Receipt("101", "10", 1, 7, "INV1")));
            Assert.Equal(Message(IntegrationStringResources.PartReceiveTotalQuantityGreaterThanOrderQuantityValidationMessage, "R10"), Rejection(Receipt("101", "10", 7, 7, "INV2")));
            // Zero quantity is rejected even with a fresh invoice number.
            Assert.Equal(Message(IntegrationStringResources.PartReceiveQuantityValidMessage, "R10"), Rejection(Receipt("101", "10", 0, 7, "INV3")));
        }

        [Fact]
        public void ReversalRejectsAMissingOrSmallerReceiptAndMovedOrRepricedStock()
        {
            // Reversing before any receipt exists finds no invoice to reverse.
            Assert.Equal(Message(IntegrationStringResources.PartReceiveInvoiceDoesNotExists, "R10"), Rejection(Receipt("102", "10", 1, 7, "INV1")));

            Receipt("101", "10", 4, 7, "INV1").Save();
            // Reversing 5 when only 4 were received is reported as an increase in quantity.
            Assert.Equal(Message(IntegrationStringResources.PartReceiveEditIncreaseInQuantity, "R10"), Rejection(Receipt("102", "10", 5, 7, "INV1")));

            // The price adjustment of the first receipt comes right before the second one.
            Receipt("101", "20", 2, 7, "INV2").Save();
            Assert.Equal(string.Format(IntegrationStringResources.ReceiveLineItemDeleteConflictWithNewPriceForAdjustment, "PR_RECEIPT_PK", "R20", 4500, "20", "INV2"),
                Rejection(Receipt("102", "20", 2, 7, "INV2")));

            PartQuantityAdjustment adjustment = PartQuantityAdjustment.New();
            adjustment.SapHanaPk = "A1";
            adjustment.PrimaryKeyColumnName = "PA_ADJUST_PK";
            adjustment.ItemNumber = "P1";
            adjustment.Storeroom = "MAIN";
            adjustment.Variance = -1;
            adjustment.Save();
            Assert.Equal(Message(IntegrationStringResources.ReceiveLineItemDeleteConflict, "R10"), Rejection(Receipt("102", "10", 4, 7, "INV1")));
            Assert.Equal(2, HostStore.Rows<ReceiveLineItem>().Count());
        }

        [Fact]
        public void ReceiptRulesRejectAnotherBinAndAZeroUnitCost()
        {
            PartsReceive receipt = Receipt("101", "10", 4, 0, "INV1");
            receipt.Binlocation = "c9";

            // The rule checks fail on Save with ValidationException before any write.
            Assert.Throws<ValidationException>(() => receipt.Save());
            // Sorting on whether the text contains "bin" fixes the order of the two broken rules.
            // The unit price message is formatted with an empty key.
            Assert.Equal(new[]
                {
                    string.Format(IntegrationStringResources.PartReceiveBinLocationValidMessage, "PR_RECEIPT_PK", "R10", "A1", "c9"),
                    string.Format(IntegrationStringResources.PartReceiveUnitPriceValidMessage, "PR_RECEIPT_PK", "")
                },
                receipt.BrokenRulesCollection.Select(rule => rule.Description).OrderBy(text => text.Contains("bin") ? 0 : 1));

            // Lowercase "a1" satisfies the bin rule for "A1", so the bin comparison ignores case.
            // A cost of 7 clears the unit price rule.
            receipt.Binlocation = "a1";
            receipt.ReceiveUnitCost = 7;
            Assert.Empty(receipt.BrokenRulesCollection);
        }
    }
}
