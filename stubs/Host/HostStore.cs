// Stand-in for the host inventory system, which can't be had here: a plain in-memory store that
// the host classes in this folder read and write. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Csla;
using FASTER.Application.FieldConfiguration;
using FASTER.Application.TableLookup;
using FASTER.Business.Inventory;
using Transaction = FASTER.Business.Inventory.Transaction;

namespace FASTER.Application.Common
{
    /// <summary>
    /// The host's data: one table of rows a type, keyed by ID. A stored row is never changed in
    /// place; a save puts a copy, so a snapshot of the tables is enough to roll a transaction back.
    /// Tests and the example put opening stock, settings, storerooms and reason texts in here.
    /// </summary>
    public static class HostStore
    {
        private static State _state = new State();
        private static Enlistment _enlistment;

        private sealed class State
        {
            public Dictionary<Type, SortedDictionary<int, object>> Tables = new Dictionary<Type, SortedDictionary<int, object>>();
            public Dictionary<Type, int> LastIds = new Dictionary<Type, int>();

            public SortedDictionary<int, object> Table<T>()
            {
                if (!Tables.TryGetValue(typeof(T), out SortedDictionary<int, object> table))
                    Tables[typeof(T)] = table = new SortedDictionary<int, object>();
                return table;
            }

            public State Copy()
            {
                var copy = new State { LastIds = new Dictionary<Type, int>(LastIds) };
                foreach (var table in Tables)
                    copy.Tables[table.Key] = new SortedDictionary<int, object>(table.Value);
                return copy;
            }
        }

        /// <summary>
        /// Empties the store.
        /// </summary>
        public static void Reset()
        {
            _state = new State();
            _enlistment = null;
        }

        public static void SetSetting(ApplicationSetting setting, string value)
        {
            Put((int)setting, new ApplicationSettingsInfo { ApplicationSettingID = (int)setting, Value = value });
        }

        public static int AddStoreroom(string code, decimal defaultMarkup)
        {
            int id = NextId<TLStoreroomInfo>();
            Put(id, new TLStoreroomInfo { StoreroomID = id, Storeroom = code, DefaultMarkup = defaultMarkup });
            return id;
        }

        public static int AddPriceAdjustmentReason(string text)
        {
            int id = NextId<TLPartPriceAdjustmentReasonInfo>();
            Put(id, new TLPartPriceAdjustmentReasonInfo { PartPriceAdjustmentReasonID = id, Description = text });
            return id;
        }

        /// <summary>
        /// Sets a part's quantity on hand and unit cost, as opening stock: no transaction is written.
        /// </summary>
        public static void PutStock(int partID, decimal quantityOnHand, decimal unitCost)
        {
            Put(partID, new Stock(partID, quantityOnHand, unitCost));
        }

        public static decimal QuantityOnHand(int partID)
        {
            return GetStock(partID).QuantityOnHand;
        }

        public static decimal UnitCost(int partID)
        {
            return GetStock(partID).UnitCost;
        }

        public static IEnumerable<T> Rows<T>()
        {
            return Table<T>().Values.Cast<T>();
        }

        internal static Stock GetStock(int partID)
        {
            return Find<Stock>(partID) ?? new Stock(partID, 0, 0);
        }

        /// <summary>
        /// Moves a part's stock by the quantity and writes the inventory transaction.
        /// </summary>
        internal static void Move(int partID, InventoryTransactionType type, decimal quantity, int receiveLineItemID = 0)
        {
            AddStock(partID, quantity);
            AddTransaction(partID, type, quantity, receiveLineItemID);
        }

        internal static void AddStock(int partID, decimal quantity)
        {
            Stock stock = GetStock(partID);
            Put(partID, stock with { QuantityOnHand = stock.QuantityOnHand + quantity });
        }

        internal static void AddTransaction(int partID, InventoryTransactionType type, decimal quantity, int receiveLineItemID)
        {
            int id = NextId<Transaction>();
            Put(id, new Transaction { TransactionID = id, PartID = partID, InventoryTransactionTypeID = (int)type, Quantity = quantity, ReceiveLineItemID = receiveLineItemID });
        }

        internal static SortedDictionary<int, object> Table<T>()
        {
            return _state.Table<T>();
        }

        internal static T Find<T>(int id) where T : class
        {
            return Table<T>().TryGetValue(id, out object row) ? (T)row : null;
        }

        internal static int NextId<T>()
        {
            int id = 0;
            Change(state =>
            {
                state.LastIds.TryGetValue(typeof(T), out int last);
                id = state.LastIds[typeof(T)] = Math.Max(id, last + 1);
            });
            return id;
        }

        internal static void Put<T>(int id, T row)
        {
            Change(state => state.Table<T>()[id] = row);
        }

        internal static void Remove<T>(int id)
        {
            Change(state => state.Table<T>().Remove(id));
        }

        /// <summary>
        /// Copies each public property that the target can take from the source.
        /// </summary>
        internal static T Copy<T>(object source, T target)
        {
            foreach (var from in source.GetType().GetProperties())
            {
                var to = typeof(T).GetProperty(from.Name);
                if (to != null && to.CanWrite && to.SetMethod.IsPublic && to.PropertyType.IsAssignableFrom(from.PropertyType))
                    to.SetValue(target, from.GetValue(source));
            }
            return target;
        }

        /// <summary>
        /// Before the first change inside a transaction, the store keeps a snapshot, which it
        /// puts back if the transaction rolls back. A change made outside the transaction while
        /// it runs (under a suppressing scope) is made on the snapshot too, so it stays.
        /// </summary>
        private static void Change(Action<State> change)
        {
            System.Transactions.Transaction current = System.Transactions.Transaction.Current;
            if (current != null && _enlistment == null)
            {
                _enlistment = new Enlistment(_state.Copy());
                current.EnlistVolatile(_enlistment, EnlistmentOptions.None);
            }
            change(_state);
            if (current == null && _enlistment != null)
                change(_enlistment.Snapshot);
        }

        private sealed class Enlistment : IEnlistmentNotification
        {
            public Enlistment(State snapshot)
            {
                Snapshot = snapshot;
            }

            public State Snapshot { get; }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                preparingEnlistment.Prepared();
            }

            public void Commit(System.Transactions.Enlistment enlistment)
            {
                _enlistment = null;
                enlistment.Done();
            }

            public void Rollback(System.Transactions.Enlistment enlistment)
            {
                _state = Snapshot;
                _enlistment = null;
                enlistment.Done();
            }

            public void InDoubt(System.Transactions.Enlistment enlistment)
            {
                _enlistment = null;
                enlistment.Done();
            }
        }
    }

    /// <summary>
    /// A part's quantity on hand and unit cost.
    /// </summary>
    internal sealed record Stock(int PartID, decimal QuantityOnHand, decimal UnitCost);

    /// <summary>
    /// A saved host object: a save gives a new object the next higher ID and stores a copy of it;
    /// a get by ID returns a copy, or an object whose ID is 0 when nothing matches.
    /// </summary>
    [Serializable]
    public abstract class HostObject<T> : BusinessBase<T> where T : HostObject<T>
    {
        internal abstract int Key { get; set; }

        internal static T Fetch(int id)
        {
            return Load(HostStore.Find<T>(id));
        }

        internal static T Fetch(Func<T, bool> match)
        {
            return Load(HostStore.Rows<T>().FirstOrDefault(match));
        }

        internal static List<T> FetchAll(Func<T, bool> match)
        {
            return HostStore.Rows<T>().Where(match).Select(Load).ToList();
        }

        private static T Load(T row)
        {
            if (row == null)
                return (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            T result = row.Clone();
            result.MarkOld();
            return result;
        }

        internal virtual T Clone()
        {
            return (T)MemberwiseClone();
        }

        /// <summary>
        /// Runs after the object is stored; before is the stored row that it replaced, if any.
        /// </summary>
        internal virtual void OnSaved(T before)
        {
        }

        protected override void DataPortal_Insert()
        {
            Key = HostStore.NextId<T>();
            HostStore.Put(Key, Clone());
            OnSaved(null);
        }

        protected override void DataPortal_Update()
        {
            T before = HostStore.Find<T>(Key);
            HostStore.Put(Key, Clone());
            OnSaved(before);
        }

        protected override void DataPortal_DeleteSelf()
        {
            HostStore.Remove<T>(Key);
        }
    }
}
