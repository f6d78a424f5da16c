using System.Collections.Generic;
using Resto.Front.Api.DigitalVoice.Models.Snapshots;

namespace Resto.Front.Api.DigitalVoice.Models
{
    /// <summary>
    /// Snapshot of kitchen order items grouped by stage. Any list may be null, and the growth
    /// checker treats null as empty.
    /// </summary>
    public class KitchenOrderItemsState : Snapshot
    {
        /// <summary>
        /// Idle заказы
        /// </summary>
        public List<OrderItem> IdleKitchenOrders { get; set; }

        /// <summary>
        /// Processing1 заказы
        /// </summary>
        public List<OrderItem> Processing1KitchenOrders { get; set; }

        /// <summary>
        /// Processing2 заказы
        /// </summary>
        public List<OrderItem> Processing2KitchenOrders { get; set; }

        /// <summary>
        /// Processing3 заказы
        /// </summary>
        public List<OrderItem> Processing3KitchenOrders { get; set; }

        /// <summary>
        /// Processing4 заказы
        /// </summary>
        public List<OrderItem> Processing4KitchenOrders { get; set; }

        /// <summary>
        /// Served заказы
        /// </summary>
        public List<OrderItem> ServedKitchenOrders { get; set; }

        /// <summary>
        /// Processed заказы
        /// </summary>
        public List<OrderItem> ProcessedKitchenOrders { get; set; }
    }
}
