// The stand-in's members that Android has no public equivalent of (making list items, the options
// menu, the screen's size, raising a pick in a menu…) are internal: only the host may call them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AndroidHost")]
