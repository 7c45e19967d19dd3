/*
 * Names kinds of report data, from DateTime and String to object kinds; the names mix letter case,
 * so Enum.Parse matches them case-sensitively unless ignoreCase is set.
 */
using System;

namespace DrabeNo.Enums
{
    public enum ReportDataType
    {
        Unspecified = 0,
        DateTime = 1,
        task = 2,
        agent = 3,
        String = 4,
        DateRange = 5,
        list = 6,        
        survey = 7,
        vbscript = 8,
        ctscript = 9,
        inboundgroup = 10,
        datetimeinterval = 11
    }
}
