/*
 * Pairs one template DTO with its item collection DTOs so that both travel as a single object.
 */
using System.Collections.Generic;
using DrabeRia.Common.Contracts.Template.Dtos;

namespace Client.Core.DataAccessLayer
{
    public class TemplateAndItemCollectionsDto
    {
        public TemplateDto Template { get; set; }
        public IEnumerable<ItemCollectionDto> ItemCollections { get; set; }
    }
}
