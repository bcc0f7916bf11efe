/*
 * Imports one part transfer as a CSLA business object: the caller fills the properties, the
 * registered rules validate them, and Save runs DataPortal_Insert in a transaction scope. A
 * same-storeroom transfer only moves the source part's bin. Otherwise TransferOut saves a pending
 * PartTransfer, creating the target part through AddPart when needed, and TransferIn completes it.
 * TransferIn then adjusts the target's price when its unit value differs from the source's.
 * Private fields carry the transfer ID and cost figures between these steps, so the order matters.
 * Validation failures pass through HandleValidationException, which records messages or logs them,
 * then always throws.
 */
using System;
using System.Linq;
using System.Text;
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;
using SAP.Inventory.Application;
using FASTER.Application;
using FASTER.Application.Common;
using FASTER.Application.Security;
using FASTER.Business.Helper;
using FASTER.Business.Part;
using SAP.Inventory.Application.SAPHana;
using FASTER.BusinessObject.Validation;
using FASTER.Business.Validation;
using FASTER.BusinessInfo.Part;
using FASTER.Application.TableLookup;
using FASTER.Business.Parts;

namespace SAP.Inventory.Business
{
    [Serializable]
    public class PartTransferInOut : BusinessBase<PartTransferInOut>
    {
        #region Business Methods
        /// <summary>
        /// Set by TransferOut from the saved transfer and handed to TransferIn, which reloads the
        /// transfer by this ID.
        /// </summary>
        int partTransferID = 0;
        /// <summary>
        /// tax, shipping, otherCharges and availableQty are filled by reference in
        /// GetCurrentPartInfo. The source read fills them first, and the target read in TransferIn
        /// overwrites them before they go into the price adjustment criteria.
        /// </summary>
        decimal tax = 0;
        decimal shipping = 0;
        decimal otherCharges = 0;
        decimal availableQty = 0;
        /// <summary>
        /// The source part's unit price, read before the transfer is saved, so TransferIn can
        /// compare it with the target part's value afterwards.
        /// </summary>
        decimal transferFromPartUnitPrice = 0;
        /// <summary>
        /// Read from application settings when the instance is built and passed to both
        /// GetCurrentPartInfo calls, so source and target values are worked out by the same method.
        /// </summary>
        private int costingMethod = Convert.ToInt32(FASTER.Application.FieldConfiguration.ApplicationSettingsInfo.GetInfo(ApplicationSetting.CostingMethod).Value);

        public static readonly PropertyInfo<string> SapHanaPkProperty = RegisterProperty<string>(c => c.SapHanaPk);
        public string SapHanaPk
        {
            get { return GetProperty(SapHanaPkProperty); }
            set { SetProperty(SapHanaPkProperty, value); }
        }

        public static readonly PropertyInfo<int> FromPartIDProperty = RegisterProperty<int>(c => c.FromPartID);
        public int FromPartID
        {
            get { return GetProperty(FromPartIDProperty); }
            set { SetProperty(FromPartIDProperty, value); }
        }

        public static readonly PropertyInfo<int> ToPartIDProperty = RegisterProperty<int>(c => c.ToPartID);
        public int ToPartID
        {
            get { return GetProperty(ToPartIDProperty); }
            set { SetProperty(ToPartIDProperty, value); }
        }

        public static readonly PropertyInfo<decimal> TransferQtyProperty = RegisterProperty<decimal>(c => c.TransferQty);
        public decimal TransferQty
        {
            get { return GetProperty(TransferQtyProperty); }
            set { SetProperty(TransferQtyProperty, value); }
        }

        public static readonly PropertyInfo<string> PlantNumberProperty = RegisterProperty<string>(c => c.PlantNumber);
        public string PlantNumber
        {
            get { return GetProperty(PlantNumberProperty); }
            set { SetProperty(PlantNumberProperty, value); }
        }

        public static readonly PropertyInfo<string> TransferOutPartNumberProperty = RegisterProperty<string>(c => c.TransferOutPartNumber);
        public string TransferOutPartNumber
        {
            get { return GetProperty(TransferOutPartNumberProperty); }
            set { SetProperty(TransferOutPartNumberProperty, value); }
        }

        public static readonly PropertyInfo<string> TransferInPartNumberProperty = RegisterProperty<string>(c => c.TransferInPartNumber);
        public string TransferInPartNumber
        {
            get { return GetProperty(TransferInPartNumberProperty); }
            set { SetProperty(TransferInPartNumberProperty, value); }
        }

        public static readonly PropertyInfo<string> FromStoreroomProperty = RegisterProperty<string>(c => c.FromStoreroom);
        public string FromStoreroom
        {
            get { return GetProperty(FromStoreroomProperty); }
            set { SetProperty(FromStoreroomProperty, value); }
        }

        public static readonly PropertyInfo<string> ToStoreroomProperty = RegisterProperty<string>(c => c.ToStoreroom);
        public string ToStoreroom
        {
            get { return GetProperty(ToStoreroomProperty); }
            set { SetProperty(ToStoreroomProperty, value); }
        }

        public static readonly PropertyInfo<string> AdditionalCommentProperty = RegisterProperty<string>(c => c.AdditionalComment);
        public string AdditionalComment
        {
            get { return GetProperty(AdditionalCommentProperty); }
            set { SetProperty(AdditionalCommentProperty, value); }
        }

        public static readonly PropertyInfo<string> FromBinlocationProperty = RegisterProperty<string>(c => c.FromBinlocation);
        public string FromBinlocation
        {
            get { return GetProperty(FromBinlocationProperty); }
            set { SetProperty(FromBinlocationProperty, value); }
        }

        public static readonly PropertyInfo<string> ToBinlocationProperty = RegisterProperty<string>(c => c.ToBinlocation);
        public string ToBinlocation
        {
            get { return GetProperty(ToBinlocationProperty); }
            set { SetProperty(ToBinlocationProperty, value); }
        }

        public static readonly PropertyInfo<int> IntegrationIDProperty = RegisterProperty<int>(c => c.IntegrationID);
        public int IntegrationID
        {
            get { return GetProperty(IntegrationIDProperty); }
            set { SetProperty(IntegrationIDProperty, value); }
        }

        public static readonly PropertyInfo<DateTime> TransactionDateProperty = RegisterProperty<DateTime>(c => c.TransactionDate);
        public DateTime TransactionDate
        {
            get { return GetProperty(TransactionDateProperty); }
            set { SetProperty(TransactionDateProperty, value); }
        }

        public static readonly PropertyInfo<string> PrimaryKeyColumnNameProperty = RegisterProperty<string>(c => c.PrimaryKeyColumnName);
        public string PrimaryKeyColumnName
        {
            get { return GetProperty(PrimaryKeyColumnNameProperty); }
            set { SetProperty(PrimaryKeyColumnNameProperty, value); }
        }

        public static readonly PropertyInfo<StringBuilder> ErrorMessagesProperty = RegisterProperty<StringBuilder>(c => c.ErrorMessages);
        /// <summary>
        /// A new builder is created at the start of each insert, and HandleValidationException
        /// appends broken-rule text to it before throwing. After a failed save it holds the
        /// messages for the caller.
        /// </summary>
        public StringBuilder ErrorMessages
        {
            get { return GetProperty(ErrorMessagesProperty); }
            private set { SetProperty(ErrorMessagesProperty, value); }
        }

        /// <summary>
        /// The first four rules check the target storeroom, the source part and storeroom, the pair
        /// of parts with storerooms and bins, and the quantity against the source part; each also
        /// receives SapHanaPkProperty. The last rule caps TransferQty at 999999999.999, so
        /// 1000000000 fails while 999999999.999 passes.
        /// </summary>
        protected override void AddBusinessRules()
        {

            BusinessRules.AddRule(new StoreroomValidationRule(ToStoreroomProperty, SapHanaPkProperty, PrimaryKeyColumnNameProperty));
            BusinessRules.AddRule(new PartNumberAndStoreroomValidationRule(TransferOutPartNumberProperty, FromStoreroomProperty, SapHanaPkProperty, FromPartIDProperty, PrimaryKeyColumnNameProperty));
            BusinessRules.AddRule(new TransferPartNumberAndStoreroomValidationRule(TransferOutPartNumberProperty, FromStoreroomProperty, FromBinlocationProperty, TransferInPartNumberProperty, ToStoreroomProperty, ToBinlocationProperty, SapHanaPkProperty));
            BusinessRules.AddRule(new TransferQuantityValidationRule(TransferOutPartNumberProperty, FromStoreroomProperty, SapHanaPkProperty, TransferQtyProperty, FromPartIDProperty));
            BusinessRules.AddRule(new MaxValue<decimal>(TransferQtyProperty, 999999999.999m, String.Format(IntegrationStringResources.PartTransferMaxQuantityValidMessage, IntegrationStringResources.PX_TRANSFER_PK, SapHanaPkProperty)));
        }

        #endregion

        #region Factory Methods

        private PartTransferInOut() { /* require use of factory methods */ }

        /// <summary>
        /// Creates a new instance through the data portal. Because the object is new, calling Save
        /// after the properties are set reaches DataPortal_Insert.
        /// </summary>
        public static PartTransferInOut New()
        {
            return DataPortal.Create<PartTransferInOut>();
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Every failure path below rethrows, so the transaction scope is left uncompleted whenever
        /// any step fails.
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Insert()
        {
            try
            {
                // Bypassing property checks lets the assignments to ErrorMessages and ToPartID
                // made inside skip authorization and rule checking.
                using (this.BypassPropertyChecks)
                {
                    ErrorMessages = new StringBuilder();

                    // Matching storerooms mean a move within one part record. The source part gets
                    // ToBinlocation, and no PartTransfer is written and no cost is read.
                    if (FromStoreroom.Equals(ToStoreroom))
                    {
                        PartIdentification p = PartIdentification.Get(FromPartID, false);
                        p.BinLocation = ToBinlocation;
                        p.Save();
                    }
                    else
                    {
                       
                        // The source cost must be read before TransferOut saves anything, so that
                        // TransferIn compares against the pre-transfer value.
                        transferFromPartUnitPrice = TransactionInfoHelper.GetCurrentPartInfo(FromPartID, costingMethod, ref tax, ref shipping, ref otherCharges, ref availableQty);
                        TransferOut();
                        // TransferIn depends on partTransferID and ToPartID that TransferOut has
                        // just set, so it must run second.
                        TransferIn(partTransferID);
                    }
                }
            }

            catch (Exception ex)
            {
                // A ValidationException has already been logged or turned into ErrorMessages by
                // HandleValidationException, so only other errors are logged here. Both are
                // rethrown, so the transaction scope rolls back.
                if (!(ex is ValidationException))
                {
                    Function.WriteIntegrationLog(IntegrationID, IntegrationLogLevel.Error, IntegrationLogMessageType.Error, ex.Message, Convert.ToString(IXLATOInventoryImportType.PartTransfer), String.Empty);
                }
                throw;
            }




        }

        /// <summary>
        /// Builds and saves a pending PartTransfer from this object's fields and records its ID. If
        /// the target part does not exist yet, it creates it first.
        /// </summary>
        private void TransferOut()
        {
            PartTransfer pt = null;
            try
            {
                pt = PartTransfer.NewPartTransfer();
                
            }
            catch (ValidationException exception)
            {
                // HandleValidationException always throws, so the second block never runs with a
                // null transfer.
                HandleValidationException(exception, pt);

            }

            try
            {
                
                pt.FromPartID = FromPartID;
                pt.Qty = TransferQty;
                pt.FromStoreroom = FromStoreroom;
                pt.TransferOutPartNumber = TransferOutPartNumber;
                pt.ToStoreroom = ToStoreroom;
                pt.TransferOutDate = TransactionDate;
                pt.TransferInPartNumber = TransferInPartNumber;
                pt.TransferOutComment = AdditionalComment;
                // A result of 0 is treated as no part with the transfer-in number in the target
                // storeroom. AddPart then creates one and sets ToPartID before it is copied to the
                // transfer.
                ToPartID = PartInfo.GetPartID(TransferInPartNumber, ToStoreroom);
                if (ToPartID == 0)
                {
                    AddPart();
                }
                pt.ToPartID = ToPartID;
                // Saved as Pending because TransferIn acts only on Pending transfers. Save returns
                // the saved copy, which carries the new PartTransferID.
                pt.PartTransferStatusID = (int)PartTransferStatus.Pending;
                pt = pt.Save();
                partTransferID = pt.PartTransferID;
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, pt);
            }
        }

        /// <summary>
        /// Reloads the transfer and, only while it is Pending, marks it Complete with the same
        /// quantity, target and date, accepts it and saves it. A transfer in any other status is
        /// left as it is without error.
        /// </summary>
        private void TransferIn(int partTransferID)
        {
            PartTransfer pt = PartTransfer.Get(partTransferID, false);

            try
            {

                if (pt.PartTransferStatusID == (int)PartTransferStatus.Pending)
                {
                    pt.Qty = TransferQty;
                    pt.ToPartID = ToPartID;
                    pt.TransferInPartNumber = TransferInPartNumber;
                    pt.ToStoreroom = ToStoreroom;
                    pt.PartTransferStatusID = (int)PartTransferStatus.Complete;
                    pt.TransferInDate = TransactionDate;
                    pt.TransferOutDate = TransactionDate;

                    try
                    {
                        pt.IsAccept = true;
                        pt.Save();
                        
                        // This second read is for the target part after the transfer. For example,
                        // a source price of 10.00 and a target value of 9.50 trigger an
                        // adjustment, while equal values skip it.
                        var updatedPartUnitValue = TransactionInfoHelper.GetCurrentPartInfo(ToPartID, costingMethod, ref tax, ref shipping, ref otherCharges, ref availableQty);
                        if (updatedPartUnitValue != transferFromPartUnitPrice)
                        {
                            // The reason is looked up by its text, so it needs a row whose text
                            // matches exactly.
                            TLPartPriceAdjustmentReasonInfo priceAdjustmentInfo = TLPartPriceAdjustmentReasonInfo.GetInfo("Price adjust - SAP Parts Transfer Import");
                            // The criteria pair the target's new value with the source's
                            // pre-transfer price. The tax and shipping figures from the target
                            // read fill both the new and old positions.
                            var criteria = new PartPriceAdjustmentCriteria(ToPartID, updatedPartUnitValue, tax, shipping, transferFromPartUnitPrice, tax, shipping, availableQty, priceAdjustmentInfo.PartPriceAdjustmentReasonID, string.Empty, false);
                            FASTER.Business.Helper.BusinessHelper.AdjustPartPrice(criteria);
                        }
                    }
                    catch (ValidationException validationException)
                    {
                        HandleValidationException(validationException, pt);
                    }

                }
            }
            // The inner handler's exception, which wraps the original, has already reported pt's
            // broken rules, so it passes on as it is.
            catch (ValidationException exception) when (!(exception.InnerException is ValidationException))
            {
                HandleValidationException(exception, pt);
            }
        }

        /// <summary>
        /// Creates the target part in ToStoreroom under TransferInPartNumber and sets ToPartID from
        /// it. Most descriptive fields are copied from the source part, the bin comes from
        /// ToBinlocation, and the markup comes from the source storeroom's default.
        /// </summary>
        private void AddPart()
        {
            FASTER.Business.Part.Part part = null;
            try
            {
                part = FASTER.Business.Part.Part.NewPart();
            }
            catch (ValidationException exception)
            {
                // HandleValidationException always throws, so the null check below only matters if
                // NewPart returns null.
                HandleValidationException(exception, part);

            }

            try
            {
                PartInfo transferOutPartInfo = PartInfo.GetInfo(TransferOutPartNumber, FromStoreroom, false);

                if (part != null)
                {
                    TLStoreroomInfo tLStoreroomInfo = TLStoreroomInfo.GetInfo(FromStoreroom, false);
                    part.Markup = tLStoreroomInfo.DefaultMarkup;
                    part.PartName = transferOutPartInfo.PartName;
                    part.PartNumber = TransferInPartNumber;
                    part.Storeroom = ToStoreroom;
                    part.PartTypeID = transferOutPartInfo.PartTypeID;
                    part.PartStockTypeID = transferOutPartInfo.PartStockTypeID;
                    part.UnitOfOrder = transferOutPartInfo.UnitOfOrder;
                    part.UnitOfIssue = transferOutPartInfo.UnitOfIssue;
                    part.UnitMultiplier = transferOutPartInfo.UnitMultiplier;
                    part.PartStatus = PartStatus.Active.ToString();
                    part.PartCategory = transferOutPartInfo.PartCategory;
                    part.VendorID = transferOutPartInfo.VendorID;
                    part.BinLocation = ToBinlocation;
                    part.AlternateLocation = transferOutPartInfo.AlternateLocation;
                    part = part.Save();
                    // Taken from the saved copy returned by Save, which holds the new ID that
                    // TransferOut then writes to the transfer.
                    ToPartID = part.PartID;
                }


              
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, part);
            }
        }

        /// <summary>
        /// Every path ends in a throw. If the object has broken rules, their messages are appended
        /// to ErrorMessages and a new ValidationException wrapping the original is thrown.
        /// Otherwise the original message is written to the integration log and the original
        /// exception is rethrown.
        /// </summary>
        private void HandleValidationException(ValidationException exception, Csla.Core.BusinessBase businessObject)
        {
            if (businessObject != null && businessObject.BrokenRulesCollection.Count > 0)
            {
                ErrorMessages.Append(Application.Function.GetValidationMessages(businessObject));

                // If the broken rules produce only blank text, nothing is logged and the original
                // exception is rethrown below.
                if (!string.IsNullOrWhiteSpace(ErrorMessages.ToString()))
                {
                    throw new ValidationException(ErrorMessages.ToString(), exception);
                }
            }
            else
            {
                Application.Function.WriteIntegrationLog(this.IntegrationID, IntegrationLogLevel.Error, IntegrationLogMessageType.Error, exception.Message, Convert.ToString(IXLATOInventoryImportType.PartTransfer), String.Empty);
            }

            throw exception;

        }
        #endregion
    }

}
