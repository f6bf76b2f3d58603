/*
 * Pairs an Items value of type T with an integer TotalCount.
 */
namespace Client.Core.ServiceAccessLayer.WebServices.Models
{
    public class PagingResult<T>
    {
        public T Items { get; set; }

        public int TotalCount { get; set; }
    }
}
