using System.Collections.Generic;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Answer of PUT forms/{id}; an empty error list means the form was saved.
    /// </summary>
    public class FormsSaveResultDto
    {
        public List<FormsSaveErrorDto> Errors { get; set; }
    }
}
