/*
 * Names which change applies, with None as zero, then Add, Update, Delete.
 */
namespace DrabeRia.Common.Contracts.Template.Enums
{
    public enum CrudOperation
    {
        None = 0b00000000,
        Add = 0b00000001,
        Update = 0b00000010,
        Delete = 0b00000011
    }
}
