// Stand-in of the host SDK: the order data a plug-in reads, with only the members that the DigitalVoice plug-in uses.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType
    {
        Added,
        Changed,
        Removed
    }

    public class EntityChangedEventArgs<T> : EventArgs
    {
        public EntityChangedEventArgs(EntityEventType eventType, T entity)
        {
            EventType = eventType;
            Entity = entity;
        }

        public EntityEventType EventType { get; }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Deleted
    }

    public enum OrderItemStatus
    {
        Printed,
        JustAdded
    }

    public interface IOrder
    {
        Guid Id { get; }

        OrderStatus Status { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderProcessingStatus
    {
        Idle,
        Waiting,
        TimeToCook,
        Printed,
        Processing,
        Processed,
        Served
    }

    public enum KitchenOrderItemProcessingStatus
    {
        Idle,
        Waiting,
        TimeToCook,
        Printed,
        Processing,
        Processed,
        Packed
    }

    public interface IKitchenOrder
    {
        Guid Id { get; }

        Guid BaseOrderId { get; }

        KitchenOrderProcessingStatus ProcessingStatus { get; }

        IReadOnlyList<IOrderItem> Items { get; }
    }

    public interface IOrderItem
    {
        Guid Id { get; }

        KitchenOrderItemProcessingStatus ProcessingStatus { get; }

        DateTime? Processing1BeginTime { get; }

        DateTime? ProcessingCompleteTime { get; }

        TimeSpan? CookingTime { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum DeliveryStatus
    {
        New,
        Confirmed,
        WaitToShip,
        OnWayInClient,
        Delivered,
        Closed,
        Cancelled
    }

    public interface IDeliveryOrder
    {
        Guid Id { get; }

        DeliveryStatus DeliveryStatus { get; }

        DateTime? BillTime { get; }

        DateTime? CookingFinishTime { get; }

        IReadOnlyList<IDeliveryOrderItem> Items { get; }
    }

    public interface IDeliveryOrderItem
    {
        OrderItemStatus Status { get; }

        DateTime? PrintTime { get; }
    }
}
