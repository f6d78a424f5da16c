/*
 * Status values held by BalanserSnapshot.Status and KitchenOrderData.State, Waiting through
 * Processed.
 */
namespace Resto.Front.Api.DigitalVoice.Enums
{
    /// <summary>
    /// Состояние БО
    /// </summary>
    public enum BalanserStatus
    {
        Waiting,
        TimeToCook,
        Processing,
        Served,
        Processed
    }
}
