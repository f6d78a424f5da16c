namespace Resto.Front.Api.DigitalVoice.Enums
{
    /// <summary>
    /// Delivery stage transitions. NoChanges means nothing was detected, and Waiting comes last, so
    /// its numeric value comes after Cancelled and not in stage order. Values are numbered by
    /// position, so inserting a member in the middle changes every stored or compared value after
    /// it.
    /// </summary>
    public enum DeliveryChangesStatus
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
        /// Подтвержден
        /// </summary>
        Confirmed,
        /// <summary>
        /// Начало приготовления
        /// </summary>
        CookingStarted,
        /// <summary>
        /// Конец приготовления
        /// </summary>
        CookingCompleted,
        /// <summary>
        /// Упакован
        /// </summary>
        Packed,
        /// <summary>
        /// В пути
        /// </summary>
        OnWay,
        /// <summary>
        /// Доставлен
        /// </summary>
        Delivered,
        /// <summary>
        /// Закрыт
        /// </summary>
        Closed,
        /// <summary>
        /// Отменен
        /// </summary>
        Cancelled,
        /// <summary>
        /// Ожидание
        /// </summary>
        Waiting,
    }
}
