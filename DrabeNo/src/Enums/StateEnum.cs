/*
 * States numbered 0 to 18 without gaps; LoggedOff is 0, so a StateEnum field that was never set
 * reads as LoggedOff, and UnKnown is the highest at 18.
 */
namespace DrabeNo.Enums
{
    public enum StateEnum
    {
        LoggedOff = 0,
        Ready = 1,
        Pause = 2,
        InboundCall = 3,
        OutboundCall = 4,
        ManualCall = 5,
        InboundClerical = 6,
        OutboundClerical = 7,
        EmailProcessing = 8,
        FaxProcessing = 9,
        VoicemailProcessing = 10,
        chatProcessing = 11,
        OffHook = 12,
        CallMe = 13,
        KeyIn = 14,
        CapiConnection = 15,
        Selecting = 16,
        Brief = 17,
        UnKnown = 18
    }
}
