namespace Resto.Front.Api.DigitalVoice.Enums
{
    /// <summary>
    /// Изменения состояний заказов
    /// </summary>
    public enum KitchenOrderChanges
    {
        /// <summary>
        /// Нет изменений в статусах
        /// </summary>
        NoChanges,
        /// <summary>
        /// Новый заказ
        /// </summary>
        New,
        /// <summary>
        /// Изменения в состоянии Idle
        /// </summary>
        IdleStatusChanges,
        /// <summary>
        ///  Изменения в состоянии Processing1
        /// </summary>
        Processing1StatusChanges,
        /// <summary>
        ///  Изменения в состоянии Processing2
        /// </summary>
        Processing2StatusChanges,
        /// <summary>
        ///  Изменения в состоянии Processing3
        /// </summary>
        Processing3StatusChanges,
        /// <summary>
        ///  Изменения в состоянии Processing4
        /// </summary>
        Processing4StatusChanges,
        /// <summary>
        /// Изменения в состоянии Served
        /// </summary>
        ServedStatusChanges,
        /// <summary>
        /// Изменения в состоянии Processed
        /// </summary>
        ProcessedStatusChanges,
    }
}
