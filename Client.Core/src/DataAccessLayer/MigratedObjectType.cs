namespace Client.Core.DataAccessLayer
{
    /// <summary>
    /// Values of MigratedObject.Type; Database reads forms as Type 0 and files as Type 1.
    /// </summary>
    public static class MigratedObjectType
    {
        public const int FormDef = 0;
        public const int FileDef = 1;
    }
}
