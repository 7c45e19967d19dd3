/*
 * Gives each application package a fixed integer value, counting from zero to eleven with no gaps
 * or duplicates.
 */
namespace TalvavanPortal
{
    public enum AppFileName: int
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
        SupervisorClickAndGo = 11
    }

}
