/*
 * Compares two snapshots of kitchen order item lists and reports the first status list whose item
 * count grew. Each check goes through CompareCount, which logs its result and treats a null list
 * as empty.
 */
using System.Collections.Generic;
using Resto.Front.Api.DigitalVoice.Enums;
using Resto.Front.Api.DigitalVoice.Models;

namespace Resto.Front.Api.DigitalVoice
{
    public static class KitchenOrderStateGrowthChecker
    {
        /// <summary>
        /// Checks run in a fixed order (Idle, Processing1 to Processing4, Served, Processed), and
        /// the first growing list wins, so growth in two lists reports only the earlier one. Null
        /// means no list grew, including when counts only fell. Both states must be non-null.
        /// </summary>
        public static KitchenOrderChanges? GetIncreasedState(KitchenOrderItemsState oldState, KitchenOrderItemsState newState)
        {
            if (CompareCount(oldState.IdleKitchenOrders, newState.IdleKitchenOrders))
                return KitchenOrderChanges.IdleStatusChanges;
            if (CompareCount(oldState.Processing1KitchenOrders, newState.Processing1KitchenOrders))
                return KitchenOrderChanges.Processing1StatusChanges;
            if (CompareCount(oldState.Processing2KitchenOrders, newState.Processing2KitchenOrders))
                return KitchenOrderChanges.Processing2StatusChanges;
            if (CompareCount(oldState.Processing3KitchenOrders, newState.Processing3KitchenOrders))
                return KitchenOrderChanges.Processing3StatusChanges;
            if (CompareCount(oldState.Processing4KitchenOrders, newState.Processing4KitchenOrders))
                return KitchenOrderChanges.Processing4StatusChanges;
            if (CompareCount(oldState.ServedKitchenOrders, newState.ServedKitchenOrders))
                return KitchenOrderChanges.ServedStatusChanges;
            if (CompareCount(oldState.ProcessedKitchenOrders, newState.ProcessedKitchenOrders))
                return KitchenOrderChanges.ProcessedStatusChanges;
            return null;
        }

        private static bool CompareCount(List<OrderItem> oldList, List<OrderItem> newList)
        {
            // Example: an old null list and a new list of 2 items compare 0 with 2, which counts
            // as growth.
            var oldCount = oldList?.Count ?? 0;
            var newCount = newList?.Count ?? 0;
            PluginContext.Log.Info($"что-то поменялось? {newCount > oldCount}");
            return newCount > oldCount;
        }
    }
}
