/*
 * Records a BalanserStatus with the UTC timestamp it inherits from Snapshot.
 */
using Resto.Front.Api.DigitalVoice.Enums;

namespace Resto.Front.Api.DigitalVoice.Models.Snapshots
{
    public class BalanserSnapshot : Snapshot
    {
        /// <summary>
        /// Состояние БО
        /// </summary>
        public BalanserStatus Status { get; set; }
    }
}
