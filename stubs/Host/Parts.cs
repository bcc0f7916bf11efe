// Stand-in for the host inventory system, which can't be had here: parts, variances, transfers
// and costing over the in-memory HostStore. Only the members that src/ calls; flags the callers
// pass that change nothing here are taken and ignored.
using System;
using Csla;
using FASTER.Application.Common;
using FASTER.Business.Inventory;
using FASTER.BusinessInfo.Part;

namespace FASTER.Business.Part
{
    public enum PartStatus
    {
        Active
    }

    public enum PartTransferStatus
    {
        Pending = 1,
        Complete = 2
    }

    [Serializable]
    public class Part : HostObject<Part>
    {
        internal override int Key { get => PartID; set => PartID = value; }

        public int PartID { get; set; }
        public string PartNumber { get; set; }
        public string Storeroom { get; set; }
        public string PartName { get; set; }
        public int PartTypeID { get; set; }
        public int PartStockTypeID { get; set; }
        public string UnitOfOrder { get; set; }
        public string UnitOfIssue { get; set; }
        public decimal UnitMultiplier { get; set; }
        public string PartStatus { get; set; }
        public string PartCategory { get; set; }
        public int VendorID { get; set; }
        public string BinLocation { get; set; } = string.Empty;
        public string AlternateLocation { get; set; }
        public decimal Markup { get; set; }
        public decimal MaxLevel { get; set; }
        public decimal ReorderPoint { get; set; }
        public int PartVarianceID { get; set; }

        private Part()
        {
        }

        public static Part NewPart()
        {
            return DataPortal.Create<Part>();
        }

        internal static Part Get(string partNumber, string storeroom)
        {
            return Fetch(p => p.PartNumber == partNumber && p.Storeroom == storeroom);
        }
    }

    /// <summary>
    /// The identifying and stocking fields of a part; saving it writes them to the part.
    /// </summary>
    [Serializable]
    public class PartIdentification : BusinessBase<PartIdentification>
    {
        public int PartID { get; set; }
        public string PartNumber { get; set; }
        public string Storeroom { get; set; }
        public string PartName { get; set; }
        public string PartCategory { get; set; }
        public string BinLocation { get; set; }
        public decimal MaxLevel { get; set; }
        public decimal ReorderPoint { get; set; }
        public int PartVarianceID { get; set; }

        private PartIdentification()
        {
        }

        public static PartIdentification Get(int partID, bool readOnly)
        {
            return From(Part.Fetch(partID));
        }

        public static PartIdentification Get(string partNumber, string storeroom)
        {
            return From(Part.Get(partNumber, storeroom));
        }

        private static PartIdentification From(Part part)
        {
            PartIdentification result = HostStore.Copy(part, new PartIdentification());
            result.MarkOld();
            return result;
        }

        protected override void DataPortal_Update()
        {
            HostStore.Put(PartID, HostStore.Copy(this, HostStore.Find<Part>(PartID).Clone()));
        }
    }

    [Serializable]
    public class PartVariance : HostObject<PartVariance>
    {
        internal override int Key { get => PartVarianceID; set => PartVarianceID = value; }

        public int PartVarianceID { get; set; }
        public int PartID { get; set; }
        public decimal Count { get; set; }
        public decimal Variance { get; set; }
        public int AdjustmentReasonID { get; set; }
        public string AdditionalComment { get; set; }
        public int CycleNumber { get; set; }

        private PartVariance()
        {
        }

        public static PartVariance NewPartVariance()
        {
            return DataPortal.Create<PartVariance>();
        }

        internal override void OnSaved(PartVariance before)
        {
            if (before == null)
                HostStore.Move(PartID, InventoryTransactionType.Variance, Variance);
        }
    }

    /// <summary>
    /// A transfer between two parts; the stock moves when it is saved as complete.
    /// </summary>
    [Serializable]
    public class PartTransfer : HostObject<PartTransfer>
    {
        internal override int Key { get => PartTransferID; set => PartTransferID = value; }

        public int PartTransferID { get; set; }
        public int FromPartID { get; set; }
        public int ToPartID { get; set; }
        public decimal Qty { get; set; }
        public string FromStoreroom { get; set; }
        public string ToStoreroom { get; set; }
        public string TransferOutPartNumber { get; set; }
        public string TransferInPartNumber { get; set; }
        public DateTime TransferOutDate { get; set; }
        public DateTime TransferInDate { get; set; }
        public string TransferOutComment { get; set; }
        public int PartTransferStatusID { get; set; }
        public bool IsAccept { get; set; }

        private PartTransfer()
        {
        }

        public static PartTransfer NewPartTransfer()
        {
            return DataPortal.Create<PartTransfer>();
        }

        public static PartTransfer Get(int partTransferID, bool readOnly)
        {
            return Fetch(partTransferID);
        }

        internal override void OnSaved(PartTransfer before)
        {
            if (PartTransferStatusID == (int)PartTransferStatus.Complete && before?.PartTransferStatusID != (int)PartTransferStatus.Complete)
            {
                HostStore.Move(FromPartID, InventoryTransactionType.TransferOut, -Qty);
                HostStore.Move(ToPartID, InventoryTransactionType.TransferIn, Qty);
            }
        }
    }
}

namespace FASTER.BusinessInfo.Part
{
    public enum CostingMethodType
    {
        Average = 1,
        Fifo = 2,
        Lifo = 3
    }

    public class PartInfo
    {
        public int PartID { get; set; }
        public string PartNumber { get; set; }
        public string Storeroom { get; set; }
        public string PartName { get; set; }
        public int PartTypeID { get; set; }
        public int PartStockTypeID { get; set; }
        public string UnitOfOrder { get; set; }
        public string UnitOfIssue { get; set; }
        public decimal UnitMultiplier { get; set; }
        public string PartCategory { get; set; }
        public int VendorID { get; set; }
        public string BinLocation { get; set; }
        public string AlternateLocation { get; set; }

        public static PartInfo GetInfo(string partNumber, string storeroom, bool readOnly)
        {
            return HostStore.Copy(global::FASTER.Business.Part.Part.Get(partNumber, storeroom), new PartInfo());
        }

        public static int GetPartID(string partNumber, string storeroom)
        {
            return global::FASTER.Business.Part.Part.Get(partNumber, storeroom).PartID;
        }
    }

    public static class TransactionInfoList
    {
        /// <summary>
        /// The part's quantity on hand; every costing method keeps one quantity here.
        /// </summary>
        public static decimal GetAvailableQty(int partID, int costingMethod)
        {
            return HostStore.QuantityOnHand(partID);
        }
    }

    public static class TransactionInfoHelper
    {
        public static decimal GetCurrentPartInfo(int partID, int costingMethod, ref decimal quantityOnHand, ref decimal layerUnitCost, ref decimal layerExtended, ref decimal lotQuantity)
        {
            return GetCurrentPartInfo(partID, (CostingMethodType)costingMethod, out quantityOnHand, out layerUnitCost, out layerExtended, out lotQuantity);
        }

        /// <summary>
        /// Returns the part's unit cost. The store keeps one cost layer a part, so the layer is
        /// the whole quantity on hand at that cost.
        /// </summary>
        public static decimal GetCurrentPartInfo(int partID, CostingMethodType costingMethod, out decimal quantityOnHand, out decimal layerUnitCost, out decimal layerExtended, out decimal lotQuantity)
        {
            Stock stock = HostStore.GetStock(partID);
            quantityOnHand = stock.QuantityOnHand;
            layerUnitCost = stock.UnitCost;
            layerExtended = stock.QuantityOnHand * stock.UnitCost;
            lotQuantity = stock.QuantityOnHand;
            return stock.UnitCost;
        }
    }
}

namespace FASTER.Business.Parts
{
    public class PartPriceAdjustmentCriteria
    {
        public PartPriceAdjustmentCriteria(int partID, decimal oldUnitCost, decimal oldQuantityOnHand, decimal oldLayerUnitCost,
            decimal newUnitCost, decimal newQuantityOnHand, decimal newLayerUnitCost, decimal lotQuantity,
            int partPriceAdjustmentReasonID, string comment, bool isUserAdjustment = true)
        {
            PartID = partID;
            NewUnitCost = newUnitCost;
        }

        public int PartID { get; }

        public decimal NewUnitCost { get; }
    }
}

namespace FASTER.Business.Helper
{
    public static class BusinessHelper
    {
        /// <summary>
        /// Sets the part's unit cost and writes a price adjustment transaction.
        /// </summary>
        public static void AdjustPartPrice(global::FASTER.Business.Parts.PartPriceAdjustmentCriteria criteria)
        {
            HostStore.Put(criteria.PartID, HostStore.GetStock(criteria.PartID) with { UnitCost = criteria.NewUnitCost });
            HostStore.AddTransaction(criteria.PartID, InventoryTransactionType.PriceAdjust, 0, 0);
        }
    }
}
