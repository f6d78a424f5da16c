using System;
using System.Collections.Generic;
using System.Threading;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DigitalVoice.Enums;
using Resto.Front.Api.DigitalVoice.Models;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Resto.Front.Api.DigitalVoice.Tests
{
    public class KitchenTests : PluginTest
    {
        /// <summary>
        /// The rows give the status-specific sound played for a new kitchen order, besides
        /// NewKitchenOrder.
        /// </summary>
        [Theory]
        [InlineData(KitchenOrderProcessingStatus.Idle, "IdleKitchenOrder")]
        [InlineData(KitchenOrderProcessingStatus.Waiting, "Processing1KitchenOrder")]
        [InlineData(KitchenOrderProcessingStatus.TimeToCook, "Processing2KitchenOrder")]
        [InlineData(KitchenOrderProcessingStatus.Printed, "Processing3KitchenOrder")]
        [InlineData(KitchenOrderProcessingStatus.Processing, "Processing4KitchenOrder")]
        [InlineData(KitchenOrderProcessingStatus.Processed, "ProcessedKitchenOrder")]
        [InlineData(KitchenOrderProcessingStatus.Served, "ServedKitchenOrder")]
        public void AddedPlaysNewKitchenOrderAndTheSoundOfItsStatus(KitchenOrderProcessingStatus status, string sound)
        {
            Start(Config(v1 => v1.BalanserConfig.IsEnable = false));

            Kitchen(EntityEventType.Added, status);

            WaitForSound("NewKitchenOrder");
            WaitForSound(sound);
            // The sound is played on the device named Speakers.
            WaitFor("Проигрываем " + sound + ".wav на устройстве Speakers");
            // Each stage file is 1600 bytes of 16-bit mono at 8000 Hz, which is 800 samples or
            // 0.10 s; a split into at least three parts means the device played at least two of
            // them, the new-order sound and the status sound.
            Assert.True(SpinWait.SpinUntil(() => Output().Split("[Speakers] played 0.10 s").Length >= 3, 5000), Output());
        }

        [Fact]
        public void StatusChangePlaysItsSoundOnceAndTheSameStatusNothing()
        {
            Start(Config(v1 => v1.BalanserConfig.IsEnable = false));

            var order = Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);
            // Waiting for the previous event's overall-status line before raising the next event
            // keeps the events in a known order.
            WaitFor("Статус общий закааза");
            Kitchen(EntityEventType.Changed, KitchenOrderProcessingStatus.Waiting, like: order);
            WaitFor("Статус общий закааза", 2);
            // Repeating Waiting logs NoChanges and plays no sound, leaving one
            // Processing1KitchenOrder.
            Kitchen(EntityEventType.Changed, KitchenOrderProcessingStatus.Waiting, like: order);

            WaitFor("KitchenOrderConfig NoChanges");
            Assert.Equal(1, Sounds("Processing1KitchenOrder"));
            Assert.Equal(1, Sounds("NewKitchenOrder"));
        }

        [Fact]
        public void DeletedBaseOrderPlaysRemovedKitchenOrderOnceThenNothing()
        {
            Start(Config(v1 => v1.BalanserConfig.IsEnable = false));
            var order = Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);
            WaitFor("Статус общий закааза");
            // The base order alone is reported as deleted, and the plug-in logs that it has not
            // yet announced the removal.
            Host.Raise(EntityEventType.Changed, new Order { Id = order.BaseOrderId, Status = OrderStatus.Deleted });
            WaitFor("Пока не оповестили что удален " + order.BaseOrderId);

            // Both later changes see the deleted base order; RemovedKitchenOrder plays only once
            // and neither status sound plays.
            Kitchen(EntityEventType.Changed, KitchenOrderProcessingStatus.Processing, OrderStatus.Deleted, order);
            Kitchen(EntityEventType.Changed, KitchenOrderProcessingStatus.Processed, OrderStatus.Deleted, order);
            // A new Served order is raised after them, and its sound is waited for before
            // counting.
            Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Served);

            WaitForSound("ServedKitchenOrder");
            Assert.Equal(1, Sounds("RemovedKitchenOrder"));
            Assert.Equal(0, Sounds("Processing4KitchenOrder") + Sounds("ProcessedKitchenOrder"));
        }

        [Fact]
        public void DisabledKitchenConfigQueuesNothing()
        {
            // Both sections are off.
            Start(Config(v1 => v1.KitchenOrderConfig.IsEnable = v1.BalanserConfig.IsEnable = false));

            Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);

            // With no line to wait for, a fixed half second passes; the notification is still
            // logged once, but the enabled line never appears.
            Thread.Sleep(500);
            Assert.Equal(1, Count("KitchenOrderChangedNotification"));
            Assert.Equal(0, Count("KitchenOrderConfig оповещение включено"));
        }

        [Fact]
        public void DisposeRemovesTheButtonAndHandlesNoLaterEvent()
        {
            Start(Config(v1 => v1.BalanserConfig.IsEnable = false));
            Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);
            // Two playbacks finish: the new-order sound and the Idle sound.
            WaitFor("Воспроизведение завершено", 2);
            Assert.Equal(1, Sounds("NewKitchenOrder"));

            Plugin.Dispose();
            // A reload of the file this test saved, already under way at Dispose, may still log; that is not an event.
            Thread.Sleep(1000);
            // This is the log size after Dispose and the pause; nothing after this point may add
            // to it.
            int lines = Host.Log.Lines.Count;

            Assert.Throws<KeyNotFoundException>(() => Host.PressButton("Устройства вывода"));
            Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);
            Thread.Sleep(500);
            Assert.Equal(lines, Host.Log.Lines.Count);
            Assert.Equal(1, Sounds("NewKitchenOrder"));
        }

        [Fact]
        public void BalancerAddedOnlyRecordsTheStageAndAChangePlaysItsSound()
        {
            // Only the balancer section is on here.
            Start(Config(v1 => v1.KitchenOrderConfig.IsEnable = false));

            var order = Kitchen(EntityEventType.Added, KitchenOrderProcessingStatus.Idle);
            // Added only records the balancer stage, with Idle mapping to Waiting, and does not
            // reach HandleBalanserOrderStatus; the Processing change reaches it, once.
            WaitFor($"БАЛАНСИР {order.Id} Waiting");
            Kitchen(EntityEventType.Changed, KitchenOrderProcessingStatus.Processing, like: order);

            WaitForSound("ProcessingStateOrder");
            Assert.Equal(1, Count("HandleBalanserOrderStatus"));
        }

        [Fact]
        public void BalancerSkipsEventsOfDeletedOrders()
        {
            Start(Config(v1 => v1.KitchenOrderConfig.IsEnable = false));

            // This change's base order is deleted, so no balancer stage line appears for it; the
            // unrelated Served change is the one handled.
            var order = Kitchen(EntityEventType.Changed, KitchenOrderProcessingStatus.Processing, OrderStatus.Deleted);
            Kitchen(EntityEventType.Changed, KitchenOrderProcessingStatus.Served);

            WaitForSound("ServedStateOrder");
            Assert.Equal(0, Count($"БАЛАНСИР {order.Id}"));
            Assert.Equal(1, Count("HandleBalanserOrderStatus"));
        }

        [Fact]
        public void BalancerStageOfEachKitchenStatus()
        {
            // Idle and Printed both map to Waiting, Waiting maps to TimeToCook, and the other
            // statuses keep their own name.
            Assert.Equal(BalanserStatus.Waiting, DigitalVoicePlugin.GetStatusForKitchenOrder(KitchenOrderProcessingStatus.Idle));
            Assert.Equal(BalanserStatus.TimeToCook, DigitalVoicePlugin.GetStatusForKitchenOrder(KitchenOrderProcessingStatus.Waiting));
            Assert.Equal(BalanserStatus.Processing, DigitalVoicePlugin.GetStatusForKitchenOrder(KitchenOrderProcessingStatus.Processing));
            Assert.Equal(BalanserStatus.Processed, DigitalVoicePlugin.GetStatusForKitchenOrder(KitchenOrderProcessingStatus.Processed));
            Assert.Equal(BalanserStatus.Served, DigitalVoicePlugin.GetStatusForKitchenOrder(KitchenOrderProcessingStatus.Served));
            Assert.Equal(BalanserStatus.Waiting, DigitalVoicePlugin.GetStatusForKitchenOrder(KitchenOrderProcessingStatus.Printed));
        }

        [Fact]
        public void GrowthCheckerGivesTheFirstStageWhoseListGrew()
        {
            var one = new List<OrderItem> { new OrderItem() };
            var two = new List<OrderItem> { new OrderItem(), new OrderItem() };

            // Idle grew from 1 to 2 and Served from 0 to 1; Idle comes first and wins.
            Assert.Equal(KitchenOrderChanges.IdleStatusChanges, KitchenOrderStateGrowthChecker.GetIncreasedState(
                new KitchenOrderItemsState { IdleKitchenOrders = one }, new KitchenOrderItemsState { IdleKitchenOrders = two, ServedKitchenOrders = one }));
            // A state built with no lists compares as having none, so one Processing1 item counts
            // as growth.
            Assert.Equal(KitchenOrderChanges.Processing1StatusChanges, KitchenOrderStateGrowthChecker.GetIncreasedState(
                new KitchenOrderItemsState(), new KitchenOrderItemsState { Processing1KitchenOrders = one }));
            // Idle shrinking from 2 to 1 is ignored, and the growth of Processed is reported.
            Assert.Equal(KitchenOrderChanges.ProcessedStatusChanges, KitchenOrderStateGrowthChecker.GetIncreasedState(
                new KitchenOrderItemsState { IdleKitchenOrders = two }, new KitchenOrderItemsState { IdleKitchenOrders = one, ProcessedKitchenOrders = one }));
            // When no list grew, the result is null.
            Assert.Null(KitchenOrderStateGrowthChecker.GetIncreasedState(
                new KitchenOrderItemsState { ServedKitchenOrders = two }, new KitchenOrderItemsState { ServedKitchenOrders = one }));
        }
    }
}
