/*
 * Declares a chargeValue that can be read and written, and a charge update event.
 */
namespace LorbeRen
{
    public interface IChargeUpdater
    {
        float chargeValue { get;  set; }
        event ChargeUpdateDelegate ChargeUpdate_subscription;
    }
}
