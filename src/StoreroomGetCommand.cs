/*
 * Looks up a storeroom code for a plant and storeroom pair through a CSLA command object. The
 * constructor stores both inputs, and DataPortal_Execute passes them as parameters to a stored
 * procedure inside a transaction scope. The caller reads StoreroomCode from the command that
 * DataPortal.Execute returns.
 */
using System;
using Csla;
using SAP.Inventory.Business;
using FASTER.Application.Common;
using Csla.Core;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;

namespace SAP.Inventory.Business
{
    [Serializable]
    public class StoreroomGetCommand : CommandBase<StoreroomGetCommand>
    {
        public static readonly PropertyInfo<String> PlantNumberProperty = RegisterProperty<String>(c => c.PlantNumber);
        /// <summary>
        /// The inputs and the result all have private setters, so only the constructor and
        /// DataPortal_Execute assign them.
        /// </summary>
        public String PlantNumber
        {
            get { return ReadProperty(PlantNumberProperty); }
            private set { LoadProperty(PlantNumberProperty, value); }
        }
        public static readonly PropertyInfo<string> StoreroomProperty = RegisterProperty<string>(c => c.Storeroom);
        public string Storeroom
        {
            get { return ReadProperty(StoreroomProperty); }
            private set { LoadProperty(StoreroomProperty, value); }
        }
        public static readonly PropertyInfo<String> StoreroomCodeProperty = RegisterProperty<String>(c => c.StoreroomCode);
        public String StoreroomCode
        {
            get { return ReadProperty(StoreroomCodeProperty); }
            private set { LoadProperty(StoreroomCodeProperty, value); }
        }
        /// <summary>
        /// The parameter names match the property names, so the this prefix is needed to assign the
        /// properties rather than the arguments to themselves.
        /// </summary>
        public StoreroomGetCommand(String PlantNumber, string Storeroom)
        {
            this.PlantNumber = PlantNumber;
            this.Storeroom = Storeroom;
        }
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Execute()
        {
            using (ZennotiaConnectionManager CMgr =
                        ZennotiaConnectionManager.GetMultiTennantManager())
            {
                using (CommandWrapper cmd = CMgr.CreateCommand(CommandType.StoredProcedure,
                                                "faster.TLUserDefinedGet"))
                {
                    // Both inputs go to the procedure as given, and a null plant number or
                    // storeroom is passed through without a check here.
                    cmd.Parameters.Add(CMgr.CreateParameter("@p_PlantNumber", PlantNumber));
                    cmd.Parameters.Add(CMgr.CreateParameter("@p_StoreRoom", Storeroom));
                    object result = cmd.ExecuteScalar();
                    // When the procedure yields no value or a database null, StoreroomCode keeps
                    // its default instead of raising an error. A non-string result is turned into
                    // text by Convert.ToString.
                    if (result != null && result != DBNull.Value)
                    {
                        StoreroomCode = Convert.ToString(result);
                    }
                }
            }
        }
    }
}
