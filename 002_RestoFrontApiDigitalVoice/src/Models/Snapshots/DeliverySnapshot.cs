using System;
using Resto.Front.Api.DigitalVoice.Enums;

namespace Resto.Front.Api.DigitalVoice.Models.Snapshots
{
    /// <summary>
    /// Last detected delivery change with cooking times. CookingCompletedTime is not nullable, so
    /// when unset it holds DateTime.MinValue, unlike OrderCookingFinishTime.
    /// </summary>
    public class DeliverySnapshot : Snapshot
    {
        /// <summary>
        /// Состояние доставки
        /// </summary>
        public DeliveryChangesStatus Status { get; set; }

        /// <summary>
        /// Дата и время окончания готовки заказа
        /// </summary>
        public DateTime CookingCompletedTime { get; set; }

        /// <summary>
        /// Время окончания готовки заказа
        /// </summary>
        public DateTime? OrderCookingFinishTime { get; set; }
    }
}
