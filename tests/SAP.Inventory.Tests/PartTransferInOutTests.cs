/*
 * Checks PartTransferInOut, which moves stock of P1 out of MAIN (10 on hand in bin A1 at unit cost
 * 5) into a target part named by number and storeroom. Across storerooms, the save finds or
 * creates the target part, records a completed PartTransfer and moves the quantity. It books a
 * price adjustment only when the target's price changes. Within one storeroom it only rewrites the
 * bin. The rules test walks one transfer through each broken rule in turn as its properties
 * change.
 */
using System.Linq;
using Csla.Rules;
using FASTER.Application.Common;
using FASTER.Business.Inventory;
using FASTER.Business.Part;
using FASTER.BusinessInfo.Part;
using SAP.Inventory.Application;
using SAP.Inventory.Business;
using Xunit;

namespace SAP.Inventory.Tests
{
    public class PartTransferInOutTests : HostTest
    {
        /// <summary>
        /// Builds an unsaved transfer out of P1 in MAIN into bin B1. Callers choose the target
        /// part, the storeroom, the source bin and the quantity.
        /// </summary>
        private static PartTransferInOut Transfer(string toPartNumber, string toStoreroom, string fromBin, decimal quantity)
        {
            PartTransferInOut transfer = PartTransferInOut.New();
            transfer.IntegrationID = IntegrationID;
            transfer.SapHanaPk = "X1";
            transfer.PrimaryKeyColumnName = IntegrationStringResources.PX_TRANSFER_PK;
            transfer.TransferOutPartNumber = "P1";
            transfer.FromStoreroom = "MAIN";
            transfer.FromBinlocation = fromBin;
            transfer.TransferInPartNumber = toPartNumber;
            transfer.ToStoreroom = toStoreroom;
            transfer.ToBinlocation = "B1";
            transfer.TransferQty = quantity;
            transfer.TransactionDate = new System.DateTime(2026, 12, 1);
            return transfer;
        }

        [Fact]
        public void TransferCreatesTheMissingTargetPartMovesStockAndAdjustsItsPrice()
        {
            // The source bin given as a1 still matches P1's bin A1. EAST has no P1 yet, so the
            // save has to create it.
            PartTransferInOut transfer = Transfer("P1", "EAST", "a1", 4);

            transfer.Save();

            PartInfo target = PartInfo.GetInfo("P1", "EAST", false);
            Assert.Equal(target.PartID, transfer.ToPartID);
            Assert.Equal("B1", target.BinLocation);
            // The new target gets bin B1 and markup 0.25.
            Assert.Equal(0.25m, HostStore.Rows<Part>().Single(p => p.PartID == target.PartID).Markup);
            Assert.Equal(PartTransferStatus.Complete, (PartTransferStatus)HostStore.Rows<PartTransfer>().Single().PartTransferStatusID);
            // 10 − 4 leaves 6 in MAIN, and the 4 arrive in EAST at unit cost 5, with a PriceAdjust
            // transaction booked for the new part.
            Assert.Equal(6, HostStore.QuantityOnHand(P1));
            Assert.Equal(4, HostStore.QuantityOnHand(target.PartID));
            Assert.Equal(5m, HostStore.UnitCost(target.PartID));
            Assert.Contains(HostStore.Rows<Transaction>(), t => t.PartID == target.PartID && t.InventoryTransactionTypeID == (int)InventoryTransactionType.PriceAdjust);
        }

        [Fact]
        public void TransferToAnExistingPartAtTheSamePriceBooksNoAdjustment()
        {
            // An existing EAST part with 2 on hand at cost 5 is reused: 2 + 4 = 6, no second part
            // row is added, and with equal prices no PriceAdjust is booked.
            int east = AddPart("P1", "EAST", "B1", 2, 5m);

            Transfer("P1", "EAST", "A1", 4).Save();

            Assert.Equal(6, HostStore.QuantityOnHand(east));
            Assert.Single(HostStore.Rows<Part>(), p => p.PartNumber == "P1" && p.Storeroom == "EAST");
            Assert.DoesNotContain(HostStore.Rows<Transaction>(), t => t.InventoryTransactionTypeID == (int)InventoryTransactionType.PriceAdjust);
        }

        [Fact]
        public void TransferWithinOneStoreroomOnlyMovesTheBin()
        {
            // With the same storeroom and part, only the bin changes to B1. Stock stays at 10 and
            // no PartTransfer row is written.
            Transfer("P1", "MAIN", "A1", 4).Save();

            Assert.Equal("B1", PartIdentification.Get(P1, false).BinLocation);
            Assert.Equal(10, HostStore.QuantityOnHand(P1));
            Assert.Empty(HostStore.Rows<PartTransfer>());
        }

        [Fact]
        public void TransferRulesRejectBadStoreroomsPartsBinsAndQuantities()
        {
            PartTransferInOut transfer = Transfer("P1", "WEST", "A1", 4);
            Assert.Equal(string.Format(IntegrationStringResources.StoreroomNotExistsMessage, "PX_TRANSFER_PK", "X1", "WEST"),
                Assert.Single(transfer.BrokenRulesCollection).Description);

            transfer.ToStoreroom = "MAIN";
            // Within one storeroom the in and out part numbers must match, so P2 against P1 breaks
            // that rule.
            transfer.TransferInPartNumber = "P2";
            Assert.Equal(string.Format(IntegrationStringResources.PartTransferSameStoreroomValidMessage, "PX_TRANSFER_PK", "X1", "P2", "P1"),
                Assert.Single(transfer.BrokenRulesCollection).Description);

            transfer.ToStoreroom = "EAST";
            // Across storerooms the source bin must be P1's bin A1, so C9 is rejected.
            transfer.FromBinlocation = "C9";
            Assert.Equal(string.Format(IntegrationStringResources.PartTransferDifferentStoreroomValidMessage, "PX_TRANSFER_PK", "X1", "P1", "MAIN", "A1", "C9"),
                Assert.Single(transfer.BrokenRulesCollection).Description);

            transfer.FromBinlocation = "A1";
            // 10.001 exceeds the 10 available by a thousandth, while exactly 10 passes.
            transfer.TransferQty = 10.001m;
            Assert.Equal(string.Format(IntegrationStringResources.TransferQtyLessAvailableQtyMessage, "PX_TRANSFER_PK", "X1", "P1", "MAIN", 10m, 10.001m),
                Assert.Single(transfer.BrokenRulesCollection).Description);

            transfer.TransferQty = 10;
            Assert.Empty(transfer.BrokenRulesCollection);

            // An oversized quantity breaks two rules at once, and the failed Save leaves MAIN at
            // 10.
            transfer.TransferQty = 1000000000m;
            Assert.Equal(2, transfer.BrokenRulesCollection.Count);
            Assert.Throws<ValidationException>(() => transfer.Save());
            Assert.Equal(10, HostStore.QuantityOnHand(P1));
        }
    }
}
