/*
 * Numbers the setup, update and ClickAndGo file kinds with explicit values 0 to 12, so each
 * member's integer stays fixed whatever the order.
 */
namespace DrabeNo.Enums
{
    public enum AppFileName
    {
        CatiSetup = 0,
        CatiUpdate = 1,
        SyvonixFaceSetup = 2,
        SyvonixFaceUpdate = 3,
        FaceForCESetup = 4,
        FaceForCEUpdate = 5,
        SupervisorSetup = 6,
        SupervisorUpdate = 7,
        ReportingServiceSetup = 8,
        ReportingServiceUpdate = 9,
        WebProdSetup = 10,
        SupervisorClickAndGo = 11,
        CatiClickAndGo = 12
    }
}
