/*
 * Records a single stock adjustment for one part, as a CSLA business object. On insert it reads
 * the part's available quantity and works out the missing figure: the variance for a physical
 * count import, the count otherwise. When the count differs from the available quantity, it saves
 * a PartVariance and links it to the part's PartIdentification. For physical imports, that step
 * can also move the part's bin location. Validation failures are gathered into ErrorMessages and
 * rethrown, other errors are logged against IntegrationID, and everything runs inside one
 * transaction scope.
 */
using System;
using System.Linq;
using System.Text;
using Csla;
using Csla.Core;
using Csla.Rules;
using FASTER.Application.Common;
using FASTER.Application.FieldConfiguration;
using FASTER.Business;
using FASTER.Business.Part;
using FASTER.BusinessInfo;
using SAP.Inventory.Application;

namespace SAP.Inventory.Business
{
	[Serializable()]
	public class PartQuantityAdjustment : BusinessBase<PartQuantityAdjustment>
	{
		#region ~ Properties ~

        /// <summary>
        /// Passed to both validation rules below, together with the property each rule checks.
        /// </summary>
        public static readonly PropertyInfo<string> SapHanaPkProperty =
           RegisterProperty<string>(c => c.SapHanaPk);
        public string SapHanaPk
        {
            get { return GetProperty(SapHanaPkProperty); }
            set { SetProperty(SapHanaPkProperty, value); }
        }

        public static readonly PropertyInfo<int> PartIDProperty = RegisterProperty<int>(c => c.PartID);
        public int PartID
        {
            get { return GetProperty(PartIDProperty); }
            set { SetProperty(PartIDProperty, value); }
        }

        public static readonly PropertyInfo<decimal> CountProperty = RegisterProperty<decimal>(c => c.Count);
        public decimal Count
        {
            get { return GetProperty(CountProperty); }
            set { SetProperty(CountProperty, value); }
        }

        public static readonly PropertyInfo<decimal> VarianceProperty = RegisterProperty<decimal>(c => c.Variance);
        public decimal Variance
        {
            get { return GetProperty(VarianceProperty); }
            set { SetProperty(VarianceProperty, value); }
        }

        public static readonly PropertyInfo<string> ItemNumberProperty = RegisterProperty<string>(c => c.ItemNumber);
        public string ItemNumber
        {
            get { return GetProperty(ItemNumberProperty); }
            set { SetProperty(ItemNumberProperty, value); }
        }

        public static readonly PropertyInfo<string> StoreroomProperty = RegisterProperty<string>(c => c.Storeroom);
        public string Storeroom
        {
            get { return GetProperty(StoreroomProperty); }
            set { SetProperty(StoreroomProperty, value); }
        }

        public static readonly PropertyInfo<string> AdditionalCommentProperty = RegisterProperty<string>(c => c.AdditionalComment);
        public string AdditionalComment
        {
            get { return GetProperty(AdditionalCommentProperty); }
            set { SetProperty(AdditionalCommentProperty, value); }
        }

        public static readonly PropertyInfo<string> BinlocationProperty = RegisterProperty<string>(c => c.Binlocation);
        public string Binlocation
        {
            get { return GetProperty(BinlocationProperty); }
            set { SetProperty(BinlocationProperty, value); }
        }

        public static readonly PropertyInfo<int> IntegrationIDProperty = RegisterProperty<int>(c => c.IntegrationID);
        public int IntegrationID
        {
            get { return GetProperty(IntegrationIDProperty); }
            set { SetProperty(IntegrationIDProperty, value); }
        }

        public static readonly PropertyInfo<int> QuantityAdjustmentReasonIDProperty = RegisterProperty<int>(c => c.QuantityAdjustmentReasonID);
        public int QuantityAdjustmentReasonID
        {
            get { return GetProperty(QuantityAdjustmentReasonIDProperty); }
            set { SetProperty(QuantityAdjustmentReasonIDProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsPhysicalCountImportProperty = RegisterProperty<bool>(c => c.IsPhysicalCountImport);
        public bool IsPhysicalCountImport
        {
            get { return GetProperty(IsPhysicalCountImportProperty); }
            set { SetProperty(IsPhysicalCountImportProperty, value); }
        }

        /// <summary>
        /// Handed to the part-number rule alongside SapHanaPk and PartID.
        /// </summary>
        public static readonly PropertyInfo<string> PrimaryKeyColumnNameProperty = RegisterProperty<string>(c => c.PrimaryKeyColumnName);
        public string PrimaryKeyColumnName
        {
            get { return GetProperty(PrimaryKeyColumnNameProperty); }
            set { SetProperty(PrimaryKeyColumnNameProperty, value); }
        }

        /// <summary>
        /// Rebuilt empty at the start of each insert, so messages from an earlier save attempt are
        /// not carried over; only this class can replace it.
        /// </summary>
        public static readonly PropertyInfo<System.Text.StringBuilder> ErrorMessagesProperty =
            RegisterProperty<StringBuilder>(c => c.ErrorMessages);
        public StringBuilder ErrorMessages
        {
            get { return GetProperty(ErrorMessagesProperty); }
            private set { SetProperty(ErrorMessagesProperty, value); }
        }
		#endregion

		#region ~ Methods ~

		#region ~ 1.Part Quantity Adjustment Variance ~

        #region ~ Rules and Factory Methods ~

        /// <summary>
        /// Adds business rules specific to this class.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // Rules registered here run through CSLA's rule engine when properties change, not
            // during DataPortal_Insert, which bypasses property checks.
            BusinessRules.AddRule(new PartNumberAndStoreroomValidationRule(ItemNumberProperty,
                StoreroomProperty, SapHanaPkProperty, PartIDProperty, PrimaryKeyColumnNameProperty));
            BusinessRules.AddRule(new CountValidationRule(CountProperty, SapHanaPkProperty));
        }

        /// <summary>
        /// Private, so instances come only from New or the data portal.
        /// </summary>
        private PartQuantityAdjustment() { }

        /// <summary>
        /// Factory method. Creates a new object.
        /// </summary>
        public static PartQuantityAdjustment New()
        {
            // Objects created through the data portal start out new, so a later Save routes to
            // DataPortal_Insert.
            return DataPortal.Create<PartQuantityAdjustment>();
        }
        #endregion

        #region ~ Data Access ~ 

        /// <summary>
        /// The PartVariance save and the PartIdentification save commit or roll back together;
        /// every catch below rethrows so a failure rolls back both.
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Insert()
        {
            try
            {
                // Lets Variance, Count and ErrorMessages be assigned without rule checks or
                // authorization while the derived values are filled in.
                using (BypassPropertyChecks)
                {
                    ErrorMessages = new StringBuilder();
                    decimal _availableQty = this.GetAvailableQuantity(this.PartID);
                    if (this.IsPhysicalCountImport)
                    {
                        // Example: Count 12 with 10 available gives Variance 2; a count below
                        // stock gives a negative variance.
                        this.Variance = Count - _availableQty;
                    }
                    else
                    {
                        // Example: 10 available with Variance -3 gives Count 7.
                        this.Count = _availableQty + this.Variance;
                    }
                    // A zero variance, or a count equal to stock, saves nothing and leaves the
                    // part untouched.
                    if (this.Count != _availableQty)
                    {
                        PartVariance _partVariance = null;
                        try
                        {
                            _partVariance = PartVariance.NewPartVariance();
                            _partVariance.PartID = this.PartID;
                            _partVariance.Count = this.Count;
                            _partVariance.AdjustmentReasonID = this.QuantityAdjustmentReasonID;
                            _partVariance.AdditionalComment = this.AdditionalComment;
                            _partVariance.Variance = this.Variance;
                            _partVariance.CycleNumber = 0;
                            // Save returns the persisted instance; reassigning it is what makes
                            // PartVarianceID available below.
                            _partVariance = _partVariance.Save();

                            // The part's PartIdentification is reloaded so it can point at the new
                            // variance record.
                            PartIdentification _partIdentification = PartIdentification.Get(this.PartID, 
                                false);
                            try
                            {
                                _partIdentification.PartVarianceID = _partVariance.PartVarianceID;
                                // The bin location is replaced only for physical count imports,
                                // and only when the imported value differs from the stored one.
                                if (!_partIdentification.BinLocation.Equals(this.Binlocation) && IsPhysicalCountImport)
                                {
                                    _partIdentification.BinLocation = this.Binlocation;
                                }
                                _partIdentification.Save();
                            }
                            catch (ValidationException ex)
                            {
                                // The ValidationException thrown by the handler reaches the outer
                                // catch below, which runs the handler again with _partVariance.
                                HandleValidationException(ex, _partIdentification);
                            }
                        }
                        catch (ValidationException ex)
                        {
                            // _partVariance is still null if NewPartVariance itself threw. In that
                            // case the handler skips the broken-rules branch, logs and rethrows.
                            HandleValidationException(ex, _partVariance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation exceptions have already been handled by HandleValidationException, so
                // only other exceptions are logged against the integration. Both are rethrown so
                // the transaction scope rolls back.
                if (!(ex is ValidationException))
                {
                    // Non-validation errors are tagged with the PhysicalInventory import type in
                    // the integration log.
                    Function.WriteIntegrationLog(this.IntegrationID, IntegrationLogLevel.Error, IntegrationLogMessageType.Error, ex.Message, STLInventoryImportType.PhysicalInventory.ToString(), "");
                }
                throw;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// get available quantity for the given item id from TransactionInfo
        /// </summary>
        private decimal GetAvailableQuantity(int itemID)
        {
            // Stays zero when no costing setting exists. A non-import adjustment then gets a Count
            // equal to its Variance.
            decimal availableQuantity = 0;
            ApplicationSettingsInfo _costingInfo = ApplicationSettingsInfo.GetCostingInfo();
            if (_costingInfo != null)
            {
                int _costingOptionID = 0;
                // An unparsable setting leaves the costing option ID at 0, and that value is still
                // passed to the lookup.
                int.TryParse(_costingInfo.Value, out _costingOptionID);
                availableQuantity = FASTER.BusinessInfo.Part.TransactionInfoList.GetAvailableQty(itemID, _costingOptionID);
            }
            return availableQuantity;
        }


        /// <summary>
        /// Never returns normally; every path throws. If the object has broken rules, their
        /// messages are appended to ErrorMessages and a new ValidationException wrapping the
        /// original is thrown. Otherwise the original message is logged against IntegrationID and
        /// the original exception is rethrown.
        /// </summary>
        private void HandleValidationException(ValidationException exception, BusinessBase businessObject)
        {
            if ((businessObject != null) && (businessObject.BrokenRulesCollection.Count > 0))
            {
                this.ErrorMessages.Append(Function.GetValidationMessages(businessObject));

                // If the appended messages are blank, control falls through to the rethrow below
                // without logging.
                if (!string.IsNullOrWhiteSpace(this.ErrorMessages.ToString()))
                    throw new ValidationException(this.ErrorMessages.ToString(), exception);
            }
            else
            {
                Function.WriteIntegrationLog(this.IntegrationID, IntegrationLogLevel.Error, IntegrationLogMessageType.Error, exception.Message, STLInventoryImportType.PhysicalInventory.ToString(), "");
            }
            throw exception;
        }
		#endregion
	}
}
