/*
 * Kinds of pending request. None (0) means nothing is waiting, and Take leaves the slot in that
 * state.
 */
namespace MID.RevitAddin.Common.IdlingEvent
{
    public enum RequestType
    {
        None = 0,
        PlaceRFAFamilyInstance = 1,
        EditRFAFamilyInstance = 2,
        PlaceRFAFamilyInstanceFromBCD = 3,
        EditRFAFamilyInstanceFromBCD = 4
    }
}
