/*
 * Static entry points that run three data portal commands. Two look up a storeroom code for a
 * plant, either the plant's default or one for a given storeroom, and one inserts an integration
 * account. Callers read results from the returned command.
 */
using Csla;
using System;

namespace SAP.Inventory.Business
{
    [Serializable]
    public class BusinessHelper : BusinessBase<BusinessHelper>
    {
        #region Business Logic Methods
        public static DefaultStoreroomGetCommand StoreroomGet(String plantNumber)
        {

            return DataPortal.Execute<DefaultStoreroomGetCommand>(new DefaultStoreroomGetCommand(plantNumber));
        }
        public static StoreroomGetCommand StoreroomGet(String PlantNumber, string Storeroom)
        {

            return DataPortal.Execute<StoreroomGetCommand>(new StoreroomGetCommand(PlantNumber, Storeroom));
        }
        public static void InsertIntegrationAccount()
        {
            DataPortal.Execute<IntegrationAccountInsertCommand>(new IntegrationAccountInsertCommand());
        }
        #endregion
    }
}
