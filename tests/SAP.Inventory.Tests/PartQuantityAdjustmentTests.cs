/*
 * Checks how PartQuantityAdjustment turns an imported physical count or quantity adjustment into
 * stock changes for part P1 in MAIN, which starts here with 10 on hand in bin A1. A physical count
 * supplies Count and the save derives Variance. An adjustment supplies Variance and the save
 * derives Count. The last two tests exercise the validation rules, which update
 * BrokenRulesCollection as properties change and make Save throw ValidationException.
 */
using System.Linq;
using Csla.Rules;
using FASTER.Application.Common;
using FASTER.Business.Part;
using SAP.Inventory.Application;
using SAP.Inventory.Business;
using Xunit;

namespace SAP.Inventory.Tests
{
    public class PartQuantityAdjustmentTests : HostTest
    {
        /// <summary>
        /// Builds an unsaved row with key C1 and reason 2. Callers then set the count or the
        /// variance.
        /// </summary>
        private static PartQuantityAdjustment Adjustment(string keyColumn, string partNumber, string storeroom)
        {
            PartQuantityAdjustment adjustment = PartQuantityAdjustment.New();
            adjustment.IntegrationID = IntegrationID;
            adjustment.SapHanaPk = "C1";
            adjustment.PrimaryKeyColumnName = keyColumn;
            adjustment.ItemNumber = partNumber;
            adjustment.Storeroom = storeroom;
            adjustment.QuantityAdjustmentReasonID = 2;
            return adjustment;
        }

        [Fact]
        public void PhysicalCountDerivesTheVarianceAndMovesTheBin()
        {
            PartQuantityAdjustment count = Adjustment("PCC_PHYCOUNT_PK", "P1", "MAIN");
            count.IsPhysicalCountImport = true;
            count.Count = 7;
            count.Binlocation = "B2";

            // Counting 7 against 10 on hand gives a variance of 7 − 10 = −3. A physical count also
            // moves the part to bin B2 and links the part to the new variance row.
            count.Save();

            Assert.Equal(P1, count.PartID);
            Assert.Equal(-3, count.Variance);
            Assert.Equal(7, HostStore.QuantityOnHand(P1));
            PartIdentification part = PartIdentification.Get(P1, false);
            Assert.Equal("B2", part.BinLocation);
            PartVariance variance = HostStore.Rows<PartVariance>().Single();
            Assert.Equal(variance.PartVarianceID, part.PartVarianceID);
            Assert.Equal(7, variance.Count);
        }

        [Fact]
        public void QuantityAdjustmentDerivesTheCountAndKeepsTheBin()
        {
            PartQuantityAdjustment adjustment = Adjustment("PA_ADJUST_PK", "P1", "MAIN");
            adjustment.Variance = 4;
            adjustment.Binlocation = "B2";

            // An adjustment of +4 on 10 gives a count of 14, but the bin stays A1 because only the
            // physical count path moved it.
            adjustment.Save();

            Assert.Equal(14, adjustment.Count);
            Assert.Equal(14, HostStore.QuantityOnHand(P1));
            Assert.Equal("A1", PartIdentification.Get(P1, false).BinLocation);
        }

        [Fact]
        public void AZeroVarianceWritesNothing()
        {
            PartQuantityAdjustment count = Adjustment("PCC_PHYCOUNT_PK", "P1", "MAIN");
            count.IsPhysicalCountImport = true;
            count.Count = 10;

            // Counting 10 against 10 on hand gives a variance of 0, so no variance row is written.
            count.Save();

            Assert.Empty(HostStore.Rows<PartVariance>());
        }

        [Fact]
        public void CountRuleRejectsANegativeOrTooLargeCount()
        {
            PartQuantityAdjustment count = Adjustment("PCC_PHYCOUNT_PK", "P1", "MAIN");
            count.Count = -1;
            // A count of −1 is below zero, so Save throws, and the one broken rule names key C1.
            Assert.Throws<ValidationException>(() => count.Save());
            Assert.Equal(string.Format(IntegrationStringResources.QuantityLessThanZeroMessage, "C1"), Assert.Single(count.BrokenRulesCollection).Description);

            // The max-value message replaces the below-zero one, so only one count rule is broken
            // at a time.
            count.Count = 1000000000m;
            Assert.Equal(string.Format(IntegrationStringResources.QuantityExceedMaxValueMessage, "C1"), Assert.Single(count.BrokenRulesCollection).Description);

            // Once the key is emptied, the count rule reports nothing, even though the oversized
            // count is still set.
            count.SapHanaPk = "";
            Assert.Empty(count.BrokenRulesCollection);
        }

        [Fact]
        public void PartRuleRejectsAnUnknownStoreroomOrPart()
        {
            // WEST is not a storeroom, while EAST exists but holds no P1, which is why the second
            // message differs.
            PartQuantityAdjustment adjustment = Adjustment("PA_ADJUST_PK", "P1", "WEST");
            Assert.Equal(string.Format(IntegrationStringResources.StoreroomNotExistsMessage, "PA_ADJUST_PK", "C1", "WEST"),
                Assert.Single(adjustment.BrokenRulesCollection).Description);

            adjustment.Storeroom = "EAST";
            Assert.Equal(string.Format(IntegrationStringResources.ItemNumberNotInStoreroomMessage, "PA_ADJUST_PK", "C1", "P1", "EAST"),
                Assert.Single(adjustment.BrokenRulesCollection).Description);
            Assert.Throws<ValidationException>(() => adjustment.Save());
        }
    }
}
