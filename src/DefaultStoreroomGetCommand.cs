/*
 * Looks up a plant's default storeroom code through a CSLA command object. The constructor stores
 * the plant number. DataPortal_Execute passes it to a stored procedure inside a transaction scope.
 * The caller then reads StoreroomCode from the command that DataPortal.Execute returns.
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
    public class DefaultStoreroomGetCommand : CommandBase<DefaultStoreroomGetCommand>
    {
        public static readonly PropertyInfo<String> PlantNumberProperty = RegisterProperty<String>(c => c.PlantNumber);
        /// <summary>
        /// Both properties have private setters, so only the constructor and DataPortal_Execute
        /// assign them. Callers can read them but never change them.
        /// </summary>
        public String PlantNumber
        {
            get { return ReadProperty(PlantNumberProperty); }
            private set { LoadProperty(PlantNumberProperty, value); }
        }
        public static readonly PropertyInfo<String> StoreroomCodeProperty = RegisterProperty<String>(c => c.StoreroomCode);
        public String StoreroomCode
        {
            get { return ReadProperty(StoreroomCodeProperty); }
            private set { LoadProperty(StoreroomCodeProperty, value); }
        }
        public DefaultStoreroomGetCommand(String plantNumber)
        {
            PlantNumber = plantNumber;
        }
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Execute()
        {
            using (ZennotiaConnectionManager CMgr =
                        ZennotiaConnectionManager.GetMultiTennantManager())
            {
                using (CommandWrapper cmd = CMgr.CreateCommand(CommandType.StoredProcedure,
                                                "faster.TLStoreroomDefaultGet"))
                {
                    cmd.Parameters.Add(CMgr.CreateParameter("@p_PlantNumber", PlantNumber));                    
                    object result = cmd.ExecuteScalar();
                    // When the procedure yields no value or a database null, StoreroomCode keeps
                    // its default instead of raising an error. Callers must check for a missing
                    // code themselves.
                    if (result != null && result != DBNull.Value)
                    {
                        StoreroomCode = Convert.ToString(result);
                    }
                }
            }
        }
    }

}
