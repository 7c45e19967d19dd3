/*
 * Result codes of both signs: -1, -7 and 0 share values with ReturnType's UNKNOWN_TOKEN,
 * INVALID_XML and NO_ERROR, while the locking, name and save results are positive. Members are not
 * in value order, and 21 and 31 sit beside 2 and 3.
 */
namespace DrabeNo.Enums
{
    public enum UpdObjEnum
    {
        ERR_TALVAVAN_UNKNOWN_TOKEN = -1,
        RESULT_UNKNOWN_ERROR = 10,
        ERR_TALVAVAN_INVALID_XML = -7,
        RESULT_REQUESTLOCKING_VIEW_NOT_ALLOWED = 3,
        RESULT_REQUESTLOCKING_OBJECT_NOT_FOUND = 1,
        RESULT_REQUESTLOCKING_ALREADY_LOCKED = 2,
        RESULT_REQUESTLOCKING_ALREADY_LOCKED_NO_EDIT_RIGHTS = 21,
        RESULT_REQUESTLOCKING_EDIT_NOT_ALLOWED = 31,
        RESULT_NAME_ALREADY_USED = 5,
        RESULT_NTACCOUNT_ALREADY_USED = 23,
        RESULT_SAVE_FAILED = 6,
        ERR_TALVAVAN_NO_ERROR = 0
    }
}
