/*
 * Numbers the kinds of configuration object, the type LstBaseObjects takes to choose what to list.
 * Values are explicit and not contiguous: SURVEY, VBSCRIPT and CTSCRIPT are 71 to 73 after TASK at
 * 7, and CHAT and CALLME are 91 and 92 after WEB at 9. No member has 15, 18 or 19, so casting such
 * an integer gives an unnamed value.
 */
namespace DrabeNo.Enums
{
    public enum ObjectType
    {
        OUTBOUNDGROUP = 0,
        INBOUNDGROUP = 1,
        AGENT = 2,
        LOCATION = 3,
        RESTRICTION = 4,
        PROJECT = 5,
        ROUTE = 6,
        TASK = 7,
        SURVEY = 71,
        VBSCRIPT = 72,
        CTSCRIPT = 73,
        EMAILBOX = 8,
        WEB = 9,
        CHAT = 91,
        CALLME = 92,
        LIST = 10,
        SKILL = 11,
        ALARM = 12,
        RECORDING = 13,
        INBOUNDNUMBER = 14,
        GENERALALARM = 16,
        PAUSE = 17,
        EXTERNALNUMBER = 20,
        LEGEND = 21,
        EXIT = 22,
        VERTICAL_LINE = 23,
        GENERALSETTING = 24,
        BLACKLIST = 25,
        SLA = 26,
        PREDEFINEDMESSAGE = 27,
        MAILINGOPTIONS = 28,
        CAPIGROUP = 29,
        REPORT = 30,
        REPORT_FIELDTYPE = 31,
        LOGFILE = 32,
        CODINGGROUP = 33
    }
}
