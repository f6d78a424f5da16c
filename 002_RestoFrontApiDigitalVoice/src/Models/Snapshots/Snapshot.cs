/*
 * Base for status snapshots; each instance stamps UtcNow when constructed.
 */
using System;

namespace Resto.Front.Api.DigitalVoice.Models.Snapshots
{
    public class Snapshot
    {
        /// <summary>
        /// Дата обновления
        /// </summary>
        public DateTime UpdateDateTimeUtc { get; set; } = DateTime.UtcNow;
    }
}
