/*
 * Holds a BalanserStatus stage alongside an OrderStatus from the front API data.
 */
using Resto.Front.Api.DigitalVoice.Enums;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.DigitalVoice.Models
{
    internal class KitchenOrderData
    {
        public BalanserStatus State { get; set; }
        public OrderStatus order_state { get; set; }
    }
}
