/*
 * Report result codes: 0 to 3 are general outcomes, with RESULT_CRPE_ERROR at 3 though it is
 * listed last, and 20 to 29 name specific errors.
 */
namespace DrabeNo.Enums
{
    public enum ReportReturnType
    {
        OK = 0,
        ABORTED = 1,
        ERROR = 2,
        ERROR_UNKNOWN = 20,
        ERROR_INVALID_REPORT = 21,
        ERROR_INVALID_FIELDTYPE = 22,
        ERROR_INVALID_FILTER = 23,
        ERROR_RETRIEVING_REPORTFILE = 24,
        ERROR_INVALID_FORMULA = 25,
        ERROR_RETRIEVING_RESULT = 26,
        ERROR_ABORTED = 27,
        ERROR_RETRIEVING_DB_NAME = 28,
        ERROR_CONNECTING = 29,
        RESULT_CRPE_ERROR = 3        
    }
}
