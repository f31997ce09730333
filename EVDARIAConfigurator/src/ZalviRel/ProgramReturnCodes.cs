/*
 * Program result codes with explicit numbers, so reordering members never changes them. 0 is
 * success, 1 to 10 are errors, and 200 and 201 are update-check results.
 */
namespace ZalviRel
{
    public enum ProgramReturnCodes
    {
        SUCCESS = 0,
        ERROR_ILLEGAL_ARGUMENT = 1,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_ILLEGAL_CONFIGURATION_FILE = 3,
        ERROR_MULTIPLE_RESPONSE = 4,
        ERROR_NO_RESPONSE = 5,
        ERROR_DEVICE_NOT_COMPATIBLE = 6,
        ERROR_PORT_NOT_AVAILABLE = 7,
        ERROR_VERIFY_FAILED = 8,
        ERROR_UNKNOWN = 9,
        ERROR_DALI_BUS_EMPTY = 10,
        ERROR_QUERY_UPDATE_INFO = 200,
        INFO_UPDATE_AVAILABLE = 201
    }
}
