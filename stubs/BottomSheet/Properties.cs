// Only the host (stubs/AndroidHost) may act as the user or the device here (the file picked, the picture seen, the action picked).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AndroidHost")]
