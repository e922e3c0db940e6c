/*
 * States for the ability display and the flight machine; Glide and Climb receive the Hraesvelgr
 * tailwind.
 */
namespace WingsOfTheForgottenGods.Flight
{
    internal enum WingAbilityDisplayState
    {
        None,
        Ready,
        Aiming,
        Cooldown
    }

    internal enum WingFlightState
    {
        Grounded,
        Airborne,
        Takeoff,
        Climb,
        Glide,
        Flight,
        Exhausted
    }
}
