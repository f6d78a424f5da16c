using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Resto.Front.Api.DigitalVoice.Tests
{
    public class DeliveryTests : PluginTest
    {
        public DeliveryTests()
        {
            // Both other sections are off, so every sound line counted here comes from delivery
            // handling.
            Start(Config(v1 => v1.KitchenOrderConfig.IsEnable = v1.BalanserConfig.IsEnable = false));
        }

        [Fact]
        public void FirstEventPlaysNewDeliveryOrderAndEachChangeItsSoundOnce()
        {
            var id = Guid.NewGuid();

            // Only the first event for an id plays NewDeliveryOrder, and a repeated status plays
            // nothing, so the two OnWayInClient events give one sound.
            Delivery(EntityEventType.Added, id, DeliveryStatus.New);
            Delivery(EntityEventType.Changed, id, DeliveryStatus.New);
            Delivery(EntityEventType.Changed, id, DeliveryStatus.OnWayInClient);
            Delivery(EntityEventType.Changed, id, DeliveryStatus.OnWayInClient);
            Delivery(EntityEventType.Changed, id, DeliveryStatus.Delivered);

            // Delivered is raised last and is waited for before the earlier sounds are counted.
            WaitForSound("DeliveredStateOrder");
            Assert.Equal(1, Sounds("NewDeliveryOrder"));
            Assert.Equal(1, Sounds("OnWayStateOrder"));
        }

        /// <summary>
        /// Each row pairs a delivery status, a base order status and kitchen item states with the
        /// one expected sound. For example, a deleted base order plays CancelledStateOrder even
        /// while the delivery is on its way, and Confirmed plays PackedStateOrder with no items but
        /// PreparedStateOrder when all items are Processed.
        /// </summary>
        [Theory]
        [InlineData(DeliveryStatus.OnWayInClient, OrderStatus.Deleted, "Packed", "CancelledStateOrder")]
        [InlineData(DeliveryStatus.Cancelled, OrderStatus.New, null, "CancelledStateOrder")]
        [InlineData(DeliveryStatus.OnWayInClient, OrderStatus.New, "Packed", "OnWayStateOrder")]
        [InlineData(DeliveryStatus.Delivered, OrderStatus.New, "Packed", "DeliveredStateOrder")]
        [InlineData(DeliveryStatus.Closed, OrderStatus.New, null, "ClosedStateOrder")]
        [InlineData(DeliveryStatus.Confirmed, OrderStatus.New, "", "PackedStateOrder")]
        [InlineData(DeliveryStatus.Confirmed, OrderStatus.New, "Processed,Processed", "PreparedStateOrder")]
        [InlineData(DeliveryStatus.WaitToShip, OrderStatus.New, "Idle,Printed,Processed", "CookingStateOrder")]
        [InlineData(DeliveryStatus.WaitToShip, OrderStatus.New, "Processed,Idle", "ConfirmedStateOrder")]
        [InlineData(DeliveryStatus.WaitToShip, OrderStatus.New, null, "WaitingToShipStateOrder")]
        [InlineData(DeliveryStatus.Confirmed, OrderStatus.New, null, "ConfirmedStateOrder")]
        public void LaterEventsFollowTheDeliveryStatusRules(DeliveryStatus status, OrderStatus baseStatus, string itemStates, string sound)
        {
            var id = Guid.NewGuid();
            // A null itemStates stores no kitchen order and an empty string stores one with no
            // items; otherwise each comma-separated name becomes an item with that processing
            // status.
            var items = itemStates?.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => new KitchenOrderItem { ProcessingStatus = Enum.Parse<KitchenOrderItemProcessingStatus>(x) }).ToList();

            // The Added event comes first, so the second event is handled as a change rather than
            // as a new order.
            Delivery(EntityEventType.Added, id, DeliveryStatus.New);
            Delivery(EntityEventType.Changed, id, status, baseStatus, items);

            WaitForSound(sound);
            Assert.Equal(1, Sounds(sound));
        }

        [Fact]
        public void LatenessCheckPlaysTimeOutOnlyForLateOrdersWithoutAFinishTime()
        {
            var late = Guid.NewGuid();
            var finished = Guid.NewGuid();
            var cancelled = Guid.NewGuid();
            // Each order began an hour ago with 20 minutes' cooking, so it is 40 minutes past due;
            // only the finished one has a completion time, and only the cancelled one is later
            // cancelled.
            var started = DateTime.Now.AddHours(-1);
            Delivery(EntityEventType.Added, late, DeliveryStatus.New, kitchenItems: new List<KitchenOrderItem>
            {
                new KitchenOrderItem { Processing1BeginTime = started, CookingTime = TimeSpan.FromMinutes(20) }
            });
            Delivery(EntityEventType.Added, finished, DeliveryStatus.New, kitchenItems: new List<KitchenOrderItem>
            {
                new KitchenOrderItem { Processing1BeginTime = started, CookingTime = TimeSpan.FromMinutes(20), ProcessingCompleteTime = started.AddMinutes(20) }
            });
            Delivery(EntityEventType.Added, cancelled, DeliveryStatus.New, kitchenItems: new List<KitchenOrderItem>
            {
                new KitchenOrderItem { Processing1BeginTime = started, CookingTime = TimeSpan.FromMinutes(20) }
            });
            Delivery(EntityEventType.Changed, cancelled, DeliveryStatus.Cancelled);
            // The test waits for all three new-order sounds and the cancellation, so the plug-in
            // has seen every order before the check runs.
            WaitForSound("NewDeliveryOrder", 3);
            WaitForSound("CancelledStateOrder");

            // The private lateness check is called directly through reflection with a null
            // argument.
            typeof(DigitalVoicePlugin).GetMethod("CheckDelayCallback", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Plugin, new object[] { null });

            // Only the late order without a finish time is logged as late and plays
            // TimeOutStateOrder; the cancelled order is skipped too.
            Assert.Equal(1, Count("Опаздывает заказ " + late));
            Assert.Equal(0, Count("Опаздывает заказ " + finished));
            Assert.Equal(0, Count("Опаздывает заказ " + cancelled));
            Assert.Equal(1, Sounds("TimeOutStateOrder"));
        }

        [Fact]
        public void DevicesButtonWritesTheDeviceListAndShowsThePopup()
        {
            // The device list comes from AUDIO_DEVICES for this press only; finally clears it so
            // no later test sees it.
            Environment.SetEnvironmentVariable("AUDIO_DEVICES", "Kitchen Speaker;Hall");
            try
            {
                Host.PressButton("Устройства вывода");
            }
            finally
            {
                Environment.SetEnvironmentVariable("AUDIO_DEVICES", null);
            }

            // The devices are written one per line to a file in the host's data storage directory.
            var path = Path.Combine(Host.Integration.GetDataStorageDirectoryPath(), "Доступные устройства.txt");
            Assert.Equal(new[] { "Kitchen Speaker", "Hall" }, File.ReadAllLines(path));
            Assert.Contains("[Popup] Доступные устройства получены", Output());
        }
    }
}
