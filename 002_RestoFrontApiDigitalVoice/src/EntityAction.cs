using System;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.DigitalVoice
{
    /// <summary>
    /// Pairs an entity id with the kind of event raised for it, so a change can be queued or passed
    /// on as one value.
    /// </summary>
    public class EntityAction
    {
        /// <summary>
        /// Id сущности
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Тип события для сущности
        /// </summary>
        public EntityEventType EventType { get; set; }
    }
}
