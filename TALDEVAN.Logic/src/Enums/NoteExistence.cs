/*
 * Two-state marker for whether notes exist. NoNotes is zero, so it is the default.
 */
namespace TALDEVAN.Logic.Enums
{
    public enum NoteExistence
    {
        NoNotes = 0,
        HasNotes = 1
    }
}
