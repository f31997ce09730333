/*
 * Two ways the uploader can decide whether a driver is already programmed.
 */
namespace Elvotra
{
    public enum CheckDriverProgrammingStatusBy
    {
        ComparingDriverConfig,
        ComparingAlreadyProgrammedSerials
    }
}
