using System;
using Resto.Front.Api.Data.Kitchen;

namespace Resto.Front.Api.DigitalVoice.Models
{
    /// <inheritdoc cref="IOrderItem"/>
    public class OrderItem
    {
        /// <inheritdoc cref="IOrderItem.Id"/>
        public Guid Id { get; set; }

        /// <inheritdoc cref="IOrderItem.ProcessingStatus"/>
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
    }
}
