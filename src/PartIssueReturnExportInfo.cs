using System;
using System.Data;
using System.Data.SqlClient;

using Csla;
using Csla.Data;

using FASTER.Application;
using FASTER.Application.Common;
using FASTER.Business;
using FASTER.BusinessInfo.Part;

using SAP.Inventory.Application;
using SAP.Inventory.Business;

namespace SAP.Inventory.Business
{
    /// <summary>
    /// PartIssueReturnExportInfo (read only object).<br/>
    /// This is a generated <see cref="PartIssueReturnExportInfo"/> business object.
    /// </summary>
    [Serializable]
    public class PartIssueReturnExportInfo : ReadOnlyBase<PartIssueReturnExportInfo>
    {
        #region Properties

        public static readonly PropertyInfo<string> RecordsProperty = RegisterProperty<string>(c => c.Records);
        public string Records
        {
            get { return GetProperty(RecordsProperty); }
            private set { LoadProperty(RecordsProperty, value); }
        }

        #endregion

        #region Constructor

        private PartIssueReturnExportInfo()
        { /* Require use of factory methods */ }
        internal PartIssueReturnExportInfo(SafeDataReader reader)
        {
            Fetch(reader);
        }

        #endregion

        #region Authorization Rules

        public static bool CanGetObject()
        {
            return true;
        }

        #endregion

        #region Data Access & Factory Methods

        private void Fetch(SafeDataReader reader)
        {
            // Each row holds a single preformatted string in a column named "Records". No other
            // columns are read.
            Records = reader.GetString("Records");
        }

        #endregion
    }

    /// <summary>
    /// PartIssueReturnExportInfoList (read only list).<br/>
    /// This is a generated <see cref="PartIssueReturnExportInfoList"/> business object.
    /// </summary>
    [Serializable]
    public class PartIssueReturnExportInfoList : ReadOnlyListBase<PartIssueReturnExportInfoList, PartIssueReturnExportInfo>
    {
        #region Constructor

        private PartIssueReturnExportInfoList()
        { /* Require use of factory methods */ }

        #endregion

        #region Authorization Rules

        public static bool CanGetObject()
        {
            return true;
        }

        #endregion

        #region Factory Methods

        [Serializable]
        private class Criteria : CriteriaBase<Criteria>
        {
            public static readonly PropertyInfo<int> UserTimeZoneIDProperty = RegisterProperty<int>(c => c.UserTimeZoneID);
            public int UserTimeZoneID
            {
                get { return ReadProperty(UserTimeZoneIDProperty); }
                private set { LoadProperty(UserTimeZoneIDProperty, value); }
            }

            public static readonly PropertyInfo<DateTime> LastExecutionDateTimeProperty = RegisterProperty<DateTime>(c => c.LastExecutionDateTime);
            public DateTime LastExecutionDateTime
            {
                get { return ReadProperty(LastExecutionDateTimeProperty); }
                set { LoadProperty(LastExecutionDateTimeProperty, value); }
            }

            public Criteria(int userTimeZoneID, DateTime lastExecutionDateTime)
            {
                this.UserTimeZoneID = userTimeZoneID;
                this.LastExecutionDateTime = lastExecutionDateTime;
            }
        }

        /// <summary>
        /// The fetch writes the new execution time to the Criteria object, and it is handed back
        /// through the ref parameter.
        /// </summary>
        public static PartIssueReturnExportInfoList GetInfoList(int userTimeZoneID, ref DateTime lastExecutionDateTime)
        {
            if (!CanGetObject())
                throw new System.Security.SecurityException(string.Format(ExceptionResources.ObjectViewNotAllowed, "StockIssuedReturnedPartExportInfoList"));

            // The criteria object carries the time zone and the last execution time to the data
            // portal. It is also where the fetch writes the new execution time.
            var criteria = new Criteria(userTimeZoneID, lastExecutionDateTime);
            var list = DataPortal.Fetch<PartIssueReturnExportInfoList>(criteria);
            lastExecutionDateTime = criteria.LastExecutionDateTime;
            return list;
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // The list is unlocked and change notifications are suppressed while rows are added.
            // Both settings are restored at the end of the fetch.
            RaiseListChangedEvents = false;
            IsReadOnly = false;

            using (var ctx = ZennotiaConnectionManager.GetMultiTennantManager(null))
            {
                using (var cmd = ctx.CreateCommand(CommandType.StoredProcedure, "integration.StockIssuedReturnedPartExport"))
                {
                    cmd.Parameters.Add(ctx.CreateParameter("@p_TimeZoneID", criteria.UserTimeZoneID));
                    // The procedure takes the last execution time held in the criteria and supplies
                    // the new execution timestamp through the same parameter.
                    cmd.Parameters.Add(ctx.CreateOutParameter("@p_LastExecutionDateTime", DbType.DateTime));
                    cmd.Parameters["@p_LastExecutionDateTime"].Direction = ParameterDirection.InputOutput;
                    cmd.Parameters["@p_LastExecutionDateTime"].Value = criteria.LastExecutionDateTime;

                    using (var dr = new SafeDataReader(cmd.ExecuteReader(true)))
                    {
                        while (dr.Read())
                        {
                            Add(new PartIssueReturnExportInfo(dr));
                        }
                    }

                    // The output parameter is read only after the reader is disposed, because
                    // ADO.NET fills output parameters only once the result set is closed. If the
                    // procedure returns DBNull, Convert.ToDateTime yields DateTime.MinValue.
                    criteria.LastExecutionDateTime = Convert.ToDateTime(cmd.Parameters["@p_LastExecutionDateTime"].Value);
                }

                // If the reader throws, these lines are skipped and the list is never handed back.
                // So the half-built, writable state is never seen by callers.
                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }
        #endregion
    }
}
