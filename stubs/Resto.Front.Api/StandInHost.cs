// Stand-in of the host program behind PluginContext: an in-memory order store, notifications, a plug-ins menu,
// a console log, a console popup and a data storage folder. It is not the host program; it only lets a plug-in run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.StandIn
{
    /// <summary>
    /// The host's side: creating it sets PluginContext up; telling it of an order event stores the order and
    /// notifies the subscribers.
    /// </summary>
    public sealed class StandInHost
    {
        public StandInHost(string dataStorageDirectory)
        {
            Integration = new HostIntegration(dataStorageDirectory);
            PluginContext.Initialize(this);
        }

        public HostLog Log { get; } = new HostLog();

        public HostOperations Operations { get; } = new HostOperations();

        public HostNotifications Notifications { get; } = new HostNotifications();

        public HostIntegration Integration { get; }

        public void Raise(EntityEventType eventType, IOrder order)
        {
            Operations.Store(order);
            Notifications.OrderChangedSubject.OnNext(new EntityChangedEventArgs<IOrder>(eventType, order));
        }

        public void Raise(EntityEventType eventType, IKitchenOrder kitchenOrder)
        {
            Operations.Store(kitchenOrder, eventType == EntityEventType.Removed);
            Notifications.KitchenOrderChangedSubject.OnNext(new EntityChangedEventArgs<IKitchenOrder>(eventType, kitchenOrder));
        }

        public void Raise(EntityEventType eventType, IDeliveryOrder deliveryOrder)
        {
            Operations.Store(deliveryOrder);
            Notifications.DeliveryOrderChangedSubject.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(eventType, deliveryOrder));
        }

        public void PressButton(string caption)
        {
            Operations.Buttons[caption]((new ConsolePopup(), null));
        }

        private sealed class ConsolePopup : IViewManager
        {
            public void ShowOkPopup(string title, string message, object owner)
            {
                Console.WriteLine("[Popup] " + title + Environment.NewLine + message);
            }
        }
    }

    /// <summary>
    /// Writes each line with its level to the console and keeps it.
    /// </summary>
    public sealed class HostLog
    {
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        public void Info(string message) => Write("INFO", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            Lines.Enqueue(level + " " + message);
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
        }
    }

    /// <summary>
    /// The order store and the plug-ins menu. Removed orders stay readable by id; GetKitchenOrders lists
    /// removed kitchen orders only when asked to.
    /// </summary>
    public sealed class HostOperations
    {
        private readonly ConcurrentDictionary<Guid, IOrder> orders = new ConcurrentDictionary<Guid, IOrder>();
        private readonly ConcurrentDictionary<Guid, IDeliveryOrder> deliveryOrders = new ConcurrentDictionary<Guid, IDeliveryOrder>();
        private readonly ConcurrentDictionary<Guid, (IKitchenOrder Order, bool Removed)> kitchenOrders =
            new ConcurrentDictionary<Guid, (IKitchenOrder, bool)>();

        internal ConcurrentDictionary<string, Action<(IViewManager, IReceiptPrinter)>> Buttons { get; } =
            new ConcurrentDictionary<string, Action<(IViewManager, IReceiptPrinter)>>();

        public void Store(IOrder order) => orders[order.Id] = order;

        public void Store(IKitchenOrder kitchenOrder, bool removed = false) => kitchenOrders[kitchenOrder.Id] = (kitchenOrder, removed);

        public void Store(IDeliveryOrder deliveryOrder) => deliveryOrders[deliveryOrder.Id] = deliveryOrder;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            Buttons[caption] = callback;
            return Disposable.Create(() => Buttons.TryRemove(caption, out _));
        }

        public IOrder GetOrderById(Guid id) => Find(orders, id);

        public IOrder TryGetOrderById(Guid id) => orders.TryGetValue(id, out var order) ? order : null;

        public IKitchenOrder GetKitchenOrderById(Guid id) => Find(kitchenOrders, id).Order;

        public IDeliveryOrder GetDeliveryOrderById(Guid id) => Find(deliveryOrders, id);

        public IEnumerable<IKitchenOrder> GetKitchenOrders(bool includeRemoved)
        {
            return kitchenOrders.Values.Where(x => includeRemoved || !x.Removed).Select(x => x.Order).ToList();
        }

        private static T Find<T>(ConcurrentDictionary<Guid, T> store, Guid id)
        {
            if (!store.TryGetValue(id, out var entity))
            {
                throw new KeyNotFoundException($"No {typeof(T).Name} with id {id}");
            }
            return entity;
        }
    }

    public sealed class HostNotifications
    {
        internal Subject<EntityChangedEventArgs<IOrder>> OrderChangedSubject { get; } = new Subject<EntityChangedEventArgs<IOrder>>();

        internal Subject<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChangedSubject { get; } = new Subject<EntityChangedEventArgs<IKitchenOrder>>();

        internal Subject<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChangedSubject { get; } = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => OrderChangedSubject;

        public IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged => KitchenOrderChangedSubject;

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => DeliveryOrderChangedSubject;
    }

    public sealed class HostIntegration
    {
        private readonly string dataStorageDirectory;

        internal HostIntegration(string dataStorageDirectory)
        {
            this.dataStorageDirectory = dataStorageDirectory;
        }

        public string GetDataStorageDirectoryPath()
        {
            Directory.CreateDirectory(dataStorageDirectory);
            return dataStorageDirectory;
        }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }

        public OrderStatus Status { get; set; }
    }

    public class KitchenOrder : IKitchenOrder
    {
        public Guid Id { get; set; }

        public Guid BaseOrderId { get; set; }

        public KitchenOrderProcessingStatus ProcessingStatus { get; set; }

        public List<KitchenOrderItem> Items { get; set; } = new List<KitchenOrderItem>();

        IReadOnlyList<IOrderItem> IKitchenOrder.Items => Items;
    }

    public class KitchenOrderItem : IOrderItem
    {
        public Guid Id { get; set; }

        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }

        public DateTime? Processing1BeginTime { get; set; }

        public DateTime? ProcessingCompleteTime { get; set; }

        public TimeSpan? CookingTime { get; set; }
    }

    public class DeliveryOrder : IDeliveryOrder
    {
        public Guid Id { get; set; }

        public DeliveryStatus DeliveryStatus { get; set; }

        public DateTime? BillTime { get; set; }

        public DateTime? CookingFinishTime { get; set; }

        public List<DeliveryOrderItem> Items { get; set; } = new List<DeliveryOrderItem>();

        IReadOnlyList<IDeliveryOrderItem> IDeliveryOrder.Items => Items;
    }

    public class DeliveryOrderItem : IDeliveryOrderItem
    {
        public OrderItemStatus Status { get; set; }

        public DateTime? PrintTime { get; set; }
    }
}
