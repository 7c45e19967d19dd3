/*
 * Status codes where NO_ERROR is zero and each failure is a distinct negative value from -1 to
 * -23. A single less-than-zero test therefore separates success from failure, and every value fits
 * in a short, the return type of most contract operations.
 */
namespace DrabeNo.Enums
{
    public enum ReturnType
    { 
        NO_ERROR = 0,
        UNKNOWN_TOKEN = -1,
        UNKNOWN_OBJECT = -2,
        NOT_MEMBER = -3,
        OBJECT_NOT_READY = -4,
        NO_DATA = -5,
        DATABASE_ERROR = -6,
        INVALID_XML = -7,
        LOCK_TIMEOUT = -8,
        UNKNOWN_QUESTION = -9,
        CANNOT_UPDATE_OBJECT = -10,
        NO_RIGHT_TO_API = -11,
        ALREADY_LOGGED = -12,
        EXISTING_OBJECT = -13,
        UNKNOWN = -14,
        SUBSURVEY_LOCKED = -15,
        SUBSURVEY_NOT_LOCKED = -16,
        CANNOT_UPD_METADATA = -17,
        DEFAULT_DIR_NOT_SET = -18,
        UNKNOWN_RESOURCE = -19,
        INCOMPATIBLE_DATA = -20,
        INCOMPATIBLE_LEVEL = -21,
        ACCESS_DENIED = -22,
        BAD_CRC = -23
    }
}
