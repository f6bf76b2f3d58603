/*
 * Form history entry kinds with explicit values zero through two.
 */
namespace Client.Core.BusinessLayer.FormLayer;

public enum HistoryType
{
    TRANSFER = 0,
    CREATED = 1,
    COMPLETED = 2
}
