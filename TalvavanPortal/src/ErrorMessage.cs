/*
 * Turns signed 16-bit result codes into short English descriptions through one static lookup
 * table, read by a single static method.
 */
using System;
using System.Collections.Generic;

namespace TalvavanPortal
{
    public class ErrorMessage
    {
        /// <summary>
        /// Holds 0, codes 1 to 3, codes 20 to 29 and negative codes -1 to -22; entries are not
        /// listed in numeric order.
        /// </summary>
        static Dictionary<Int16, String> ErrorMsg = new Dictionary<Int16, String>
        {
            { 0, "Succes" },
	{ 1, "Report aborted" },
	{ 2, "Error in report"},
	{ 20, "Unknown error in report" },
	{ 21, "Invalid report"},
	{ 22, "Invalid field type in report" },
	{ 23, "Invalid filter in report" },
	{ 24, "Error retrieving report file" },
	{ 25, "Invalid formula in report" },
	{ 26, "Error retrieving result" },
	{ 27, "Aborted" },
	{ 28, "Error retrieving database name" },
	{ 29, "Error connecting" },
	{ 3, "CRPE Error"},
	{ -1, "Unknown token" },
	{ -2, "Unknown object" },
	{ -3, "Not member" },
	{ -4, "Object not ready"},
	{ -5, "No data" },
	{ -6, "Database error" },
	{ -7, "Invalid XML" },
	{ -8, "Lock timeout" },
	{ -9, "Unknown question" },
	{ -10, "Cannot update object" },
	{ -11, "No right to API" },
	{ -12, "Already logged" },
	{ -13, "Existing object" },
	{ -14, "Unknown" },
	{ -15, "Subsurvey locked" },
	{ -16, "Subsurvey not locked" },
	{ -17, "Cannot update metadata" },
	{ -18, "Default directory not set" },
	{ -19, "Unknown resource" },
	{ -20, "Incompatible data" },
	{ -21, "Incompatible level" },
	{ -22, "Access denied" }
        };

        public static String GetDetail(Int16 code)
        {
            // Uses the dictionary indexer, so a code missing from the table, such as 4 or -23,
            // throws KeyNotFoundException instead of returning text.
            return ErrorMsg[code];
        }

    }

}
