/*
 * Web result codes whose values equal HTTP status numbers, so an integer status casts straight to
 * its member.
 */
namespace Client.Core.ServiceAccessLayer.WebServices
{
    public enum ResultStatus
    {
        // Success
        Success = 200,
        Created = 201,
        Accepted = 202,
        NoContent = 204,
        // Problem
        Error = 500,
        NotFound = 404,
        BadRequest = 400,
        UnprocessableEntity = 422
    }
}
