/*
 * Note severities, each tagged with a Description string prefixed T_.
 */
using System.ComponentModel;

namespace ApplicationLogic.Helper;

public enum NoteCategory
{
    [Description("T_Info")]
    Info,

    [Description("T_Warning")]
    Warning
}
