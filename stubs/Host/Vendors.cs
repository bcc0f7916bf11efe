// Stand-in for the host inventory system, which can't be had here: vendors, purchase orders,
// orders, receipts and invoices over the in-memory HostStore. Only the members that src/ and its
// Function call; arguments the callers pass that change nothing here are taken and ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using Csla;
using FASTER.Application.Common;
using FASTER.Business.Inventory;

namespace FASTER.Business.Vendor
{
    public class VendorCategory
    {
        public string VendorCategoryDesc { get; set; }
    }

    [Serializable]
    public class Vendor : HostObject<Vendor>
    {
        internal override int Key { get => VendorID; set => VendorID = value; }

        public int VendorID { get; set; }
        public string VendorCode { get; set; }
        public string VendorName { get; set; }
        public int VendorStatusID { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public List<VendorCategory> CategoryList { get; private set; } = new List<VendorCategory>();

        private Vendor()
        {
        }

        public static Vendor NewVendor()
        {
            return DataPortal.Create<Vendor>();
        }

        public static Vendor Get(string vendorCode)
        {
            return Fetch(v => v.VendorCode == vendorCode);
        }

        internal override Vendor Clone()
        {
            Vendor clone = base.Clone();
            clone.CategoryList = new List<VendorCategory>(CategoryList);
            return clone;
        }
    }

    [Serializable]
    public class VendorPurchaseOrder : HostObject<VendorPurchaseOrder>
    {
        internal override int Key { get => PurchaseOrderID; set => PurchaseOrderID = value; }

        public int PurchaseOrderID { get; set; }
        public int VendorID { get; set; }
        public string PurchaseOrderNumber { get; set; }
        public string Description { get; set; }
        public DateTime ExpirationDate { get; set; }

        private VendorPurchaseOrder()
        {
        }

        public static VendorPurchaseOrder NewVendorPurchaseOrder()
        {
            return DataPortal.Create<VendorPurchaseOrder>();
        }

        public static VendorPurchaseOrder Get(string purchaseOrderNumber, int vendorID)
        {
            return Fetch(p => p.PurchaseOrderNumber == purchaseOrderNumber && p.VendorID == vendorID);
        }
    }

    [Serializable]
    public class VendorPart : HostObject<VendorPart>
    {
        internal override int Key { get => VendorPartID; set => VendorPartID = value; }

        public int VendorPartID { get; set; }
        public int VendorID { get; set; }
        public int PartID { get; set; }
        public string VendorPartNumber { get; set; }

        private VendorPart()
        {
        }

        public static VendorPart NewVendorPart()
        {
            return DataPortal.Create<VendorPart>();
        }

        public static VendorPart Get(int vendorPartID)
        {
            return Fetch(vendorPartID);
        }

        /// <summary>
        /// The ID of the vendor's item for the part, or 0.
        /// </summary>
        public static int CheckVendorPartExists(int vendorID, string vendorPartNumber, int partID)
        {
            return Fetch(v => v.VendorID == vendorID && v.VendorPartNumber == vendorPartNumber && v.PartID == partID).VendorPartID;
        }
    }

    /// <summary>
    /// An order with its line items and their receipts; saving it saves them all.
    /// </summary>
    [Serializable]
    public class Order : HostObject<Order>
    {
        private List<int> _removedLineItemIDs = new List<int>();

        internal override int Key { get => OrderID; set => OrderID = value; }

        public int OrderID { get; set; }
        public int? PurchaseOrderID { get; set; }
        public int VendorID { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public int OrderedByUserID { get; set; }
        public int? TaxCodeID { get; set; }
        public int ShippingLocationID { get; set; }
        public int OrderDeliveryStatusID { get; set; }
        public int OrderReceiveStatusID { get; set; }
        public OrderLineItemList OrderLineItemList { get; private set; } = new OrderLineItemList();

        private Order()
        {
        }

        public static Order NewOrder()
        {
            return DataPortal.Create<Order>();
        }

        public static Order GetOrder(int orderID)
        {
            return GetOrder(orderID, false);
        }

        public static Order GetOrder(int orderID, bool readOnly)
        {
            Order order = Fetch(orderID);
            order.OrderLineItemList = new OrderLineItemList();
            order.OrderLineItemList.AddRange(OrderLineItem.FetchAll(l => l.OrderID == orderID && orderID > 0));
            foreach (OrderLineItem line in order.OrderLineItemList)
                line.ReceiveLineItemList = ReceiveLineItem.FetchAll(r => r.OrderLineItemID == line.OrderLineItemID);
            return order;
        }

        public void AddOrderLineItem(int partID, string unitOfOrder, int vendorPartID, string comment, string storeroom,
            decimal orderQty, decimal unitPrice, decimal shipping, decimal taxCost, decimal otherCharges, DateTime requiredDate,
            int purchaseOrderAccountID, int? workOrderID, decimal discount, string vendorPartNumber)
        {
            OrderLineItemList.Add(new OrderLineItem
            {
                PartID = partID,
                UnitOfOrder = unitOfOrder,
                VendorPartID = vendorPartID,
                Comment = comment,
                Storeroom = storeroom,
                OrderQty = orderQty,
                UnitPrice = unitPrice,
                Shipping = shipping,
                TaxCost = taxCost,
                RequiredDate = requiredDate,
                PurchaseOrderAccountID = purchaseOrderAccountID,
                VendorPartNumber = vendorPartNumber
            });
        }

        public void RemoveOrderLineItem(int orderLineItemID)
        {
            OrderLineItemList.RemoveAll(l => l.OrderLineItemID == orderLineItemID);
            _removedLineItemIDs.Add(orderLineItemID);
        }

        internal override Order Clone()
        {
            Order clone = base.Clone();
            clone._removedLineItemIDs = new List<int>();
            return clone;
        }

        internal override void OnSaved(Order before)
        {
            foreach (int id in _removedLineItemIDs)
                HostStore.Remove<OrderLineItem>(id);
            _removedLineItemIDs.Clear();
            foreach (OrderLineItem line in OrderLineItemList)
            {
                line.OrderID = OrderID;
                line.Save();
                foreach (ReceiveLineItem receipt in line.ReceiveLineItemList.Where(r => r.ReceiveLineItemID == 0))
                {
                    receipt.OrderLineItemID = line.OrderLineItemID;
                    receipt.PartID = line.PartID;
                    receipt.Save();
                }
            }
        }

        protected override void DataPortal_DeleteSelf()
        {
            base.DataPortal_DeleteSelf();
            foreach (OrderLineItem line in HostStore.Rows<OrderLineItem>().Where(l => l.OrderID == OrderID).ToList())
                HostStore.Remove<OrderLineItem>(line.OrderLineItemID);
        }
    }

    [Serializable]
    public class OrderLineItem : HostObject<OrderLineItem>
    {
        internal override int Key { get => OrderLineItemID; set => OrderLineItemID = value; }

        public int OrderLineItemID { get; set; }
        public int OrderID { get; set; }
        public int PartID { get; set; }
        public string UnitOfOrder { get; set; }
        public int VendorPartID { get; set; }
        public string VendorPartNumber { get; set; }
        public string Comment { get; set; }
        public string Storeroom { get; set; }
        public decimal OrderQty { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Shipping { get; set; }
        public decimal TaxCost { get; set; }
        public DateTime RequiredDate { get; set; }
        public int? PurchaseOrderAccountID { get; set; }
        public List<ReceiveLineItem> ReceiveLineItemList { get; internal set; } = new List<ReceiveLineItem>();

        internal OrderLineItem()
        {
        }
    }

    public class OrderLineItemList : List<OrderLineItem>
    {
        public void AddReceiveLineItem(int orderLineItemID, int invoiceID, string comment, decimal receiveQty, decimal unitPrice,
            decimal shipping, decimal taxCost, decimal appliedTaxCost, decimal otherChargeTotal, DateTime receiveDate,
            bool isCredit, int creditCardID, int? purchaseOrderAccountID, int paymentTermID)
        {
            this.First(l => l.OrderLineItemID == orderLineItemID).ReceiveLineItemList.Add(new ReceiveLineItem
            {
                InvoiceID = invoiceID,
                ReceiveQty = receiveQty,
                UnitPrice = unitPrice,
                Shipping = shipping,
                TaxCost = taxCost,
                AppliedTaxCost = appliedTaxCost,
                OtherChargeTotal = otherChargeTotal,
                ReceiveDate = receiveDate,
                PurchaseOrderAccountID = purchaseOrderAccountID
            });
        }
    }

    /// <summary>
    /// A receipt of an order line: saving it moves the part's stock by the quantity received,
    /// and deleting it takes that stock and its transactions back out.
    /// </summary>
    [Serializable]
    public class ReceiveLineItem : HostObject<ReceiveLineItem>
    {
        internal override int Key { get => ReceiveLineItemID; set => ReceiveLineItemID = value; }

        public int ReceiveLineItemID { get; set; }
        public int OrderLineItemID { get; set; }
        public int InvoiceID { get; set; }
        public int PartID { get; set; }
        public decimal ReceiveQty { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Shipping { get; set; }
        public decimal TaxCost { get; set; }
        public decimal AppliedTaxCost { get; set; }
        public decimal OtherChargeTotal { get; set; }
        public decimal Extended { get; set; }
        public DateTime ReceiveDate { get; set; }
        public int? PurchaseOrderAccountID { get; set; }
        public int TransactionID { get; set; }
        public int PreviousTransactionID { get; set; }

        internal ReceiveLineItem()
        {
        }

        public static ReceiveLineItem GetReceiveLineItem(int receiveLineItemID)
        {
            return Fetch(receiveLineItemID);
        }

        /// <summary>
        /// Whether the part's stock moved after this receipt; transactionID is the receipt's own.
        /// </summary>
        public static bool HasMovementOccurred(int partID, int receiveLineItemID, global::FASTER.BusinessInfo.Part.CostingMethodType costingMethod, out int transactionID)
        {
            List<Transaction> transactions = HostStore.Rows<Transaction>().Where(t => t.PartID == partID).ToList();
            transactionID = transactions.FirstOrDefault(t => t.ReceiveLineItemID == receiveLineItemID)?.TransactionID ?? 0;
            int receiptTransactionID = transactionID;
            return transactions.Any(t => t.TransactionID > receiptTransactionID && t.Quantity != 0 && t.ReceiveLineItemID != receiveLineItemID);
        }

        internal override void OnSaved(ReceiveLineItem before)
        {
            decimal quantity = ReceiveQty - (before?.ReceiveQty ?? 0);
            if (quantity != 0)
                HostStore.Move(PartID, InventoryTransactionType.Receipt, quantity, ReceiveLineItemID);
        }

        protected override void DataPortal_DeleteSelf()
        {
            ReceiveLineItem stored = HostStore.Find<ReceiveLineItem>(ReceiveLineItemID);
            base.DataPortal_DeleteSelf();
            HostStore.AddStock(stored.PartID, -stored.ReceiveQty);
            foreach (Transaction transaction in HostStore.Rows<Transaction>().Where(t => t.ReceiveLineItemID == ReceiveLineItemID).ToList())
                HostStore.Remove<Transaction>(transaction.TransactionID);
        }
    }

    [Serializable]
    public class Invoice : HostObject<Invoice>
    {
        internal override int Key { get => InvoiceID; set => InvoiceID = value; }

        public int InvoiceID { get; set; }
        public int VendorID { get; set; }
        public int? CreditCardID { get; set; }
        public int PurchaseOrderID { get; set; }
        public string InvoiceNumber { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime ReceiveDate { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int? PaymentTermID { get; set; }
        public int OrderReceiveStatusID { get; set; }
        public string InvoiceType { get; set; }

        private Invoice()
        {
        }

        public static Invoice NewInvoice()
        {
            return DataPortal.Create<Invoice>();
        }

        public static Invoice GetInvoice(int invoiceID)
        {
            return Fetch(invoiceID);
        }

        public Invoice SaveReOpenInvoice()
        {
            return Save();
        }
    }

    public class InvoiceInfo
    {
        public int InvoiceID { get; set; }

        public static InvoiceInfo GetInvoice(string invoiceNumber, int vendorID)
        {
            return new InvoiceInfo { InvoiceID = Invoice.Fetch(i => i.InvoiceNumber == invoiceNumber && i.VendorID == vendorID).InvoiceID };
        }
    }

    /// <summary>
    /// An order line with its order date and what has been received on it.
    /// </summary>
    public class OrderLineItemInfo
    {
        public int OrderLineItemID { get; set; }
        public int OrderID { get; set; }
        public int PartID { get; set; }
        public decimal OrderQty { get; set; }
        public decimal UnitPrice { get; set; }
        public int? PurchaseOrderAccountID { get; set; }
        public DateTime OrderDate { get; set; }
        public decimal ReceiveQty { get; set; }
        public decimal TotalReceivedQty => ReceiveQty;
        public decimal OrderLineItemTotal { get; set; }

        public static OrderLineItemInfo GetInfo(int orderLineItemID)
        {
            return GetInfo(orderLineItemID, false, false);
        }

        public static OrderLineItemInfo GetInfo(int orderLineItemID, bool readOnly, bool withDetail)
        {
            OrderLineItem line = OrderLineItem.Fetch(orderLineItemID);
            OrderLineItemInfo info = HostStore.Copy(line, new OrderLineItemInfo());
            info.OrderDate = Order.Fetch(line.OrderID).OrderDate;
            info.ReceiveQty = HostStore.Rows<ReceiveLineItem>().Where(r => r.OrderLineItemID == orderLineItemID).Sum(r => r.ReceiveQty);
            info.OrderLineItemTotal = line.OrderQty * line.UnitPrice + line.Shipping + line.TaxCost;
            return info;
        }
    }
}

namespace FASTER.Business.Vendor.PurchaseOrderAccount
{
    /// <summary>
    /// The amount open on a purchase order.
    /// </summary>
    [Serializable]
    public class PurchaseOrderAccount : HostObject<PurchaseOrderAccount>
    {
        internal override int Key { get => PurchaseOrderAccountID; set => PurchaseOrderAccountID = value; }

        public int PurchaseOrderAccountID { get; set; }
        public int PurchaseOrderID { get; set; }
        public decimal Amount { get; set; }

        private PurchaseOrderAccount()
        {
        }

        public static PurchaseOrderAccount NewPurchaseOrderAccount()
        {
            return DataPortal.Create<PurchaseOrderAccount>();
        }

        public static PurchaseOrderAccount Get(int purchaseOrderAccountID)
        {
            return Fetch(purchaseOrderAccountID);
        }

        public static PurchaseOrderAccount GetByPurchaseOrderID(int purchaseOrderID)
        {
            return Fetch(a => a.PurchaseOrderID == purchaseOrderID);
        }
    }
}
