using Resto.Front.Api.Data.Kitchen;

namespace Resto.Front.Api.DigitalVoice.Models.Snapshots
{
    /// <summary>
    /// Last known kitchen queue status of an order, stamped with its capture time.
    /// </summary>
    internal class KitchenOrderSnapshot : Snapshot
    {
        /// <summary>
        /// Состояние заказа в очереди на кухне
        /// </summary>
        public KitchenOrderProcessingStatus Status { get; set; }
    }
}
