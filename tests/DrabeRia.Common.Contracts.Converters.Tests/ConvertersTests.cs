/*
 * Tests the extension methods that convert the definition types, which carry dates as strings and
 * their own FieldType, into DTOs with DateTime values and a separate FieldType enum, and back
 * again. The first three tests convert one way, check the mapped members, then convert back and
 * check that ids and values survive the round trip. Date strings with an offset are shifted to
 * UTC, and strings without an offset are read as UTC already. Form conversion maps EmployeeId to
 * UserId and the Deleted flag to a DeletedDate. The last test checks that SetDatesAsUtc marks a
 * DTO's own date as UTC but leaves the Uri objects held in dictionaries, lists and arrays as the
 * same instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Shared.Types;

namespace DrabeRia.Common.Contracts.Converters.Tests
{
    public class ConvertersTests
    {
        [Fact]
        public void Template_round_trips_with_fields_pages_and_utc_dates()
        {
            var fieldId = Guid.NewGuid();
            var def = new TemplateDef
            {
                Id = Guid.NewGuid(),
                Name = "Inspection",
                PdfExportUseVisible = true,
                LastUpdatedDate = "2024-05-01T10:00:00+02:00",
                Fields = new List<FieldDef> { new FieldDef { Id = fieldId, Name = "Site", Type = FieldType.Number } },
                Pages = new List<PageDef> { new PageDef { Id = Guid.NewGuid(), Number = 2, MinimumValues = 1 } },
                Deleted = true
            };

            var dto = def.ConvertToTemplateDto();

            Assert.Equal("Inspection", dto.Name);
            Assert.True(dto.PdfExportUseVisible);
            // DateTime equality compares ticks only and ignores Kind, so the UTC kind has to be
            // asserted on its own line.
            Assert.Equal(DateTimeKind.Utc, dto.LastUpdatedDate.Kind);
            // 10:00 at +02:00 becomes 08:00 UTC.
            Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0), dto.LastUpdatedDate);
            Assert.Equal(DrabeRia.Common.Contracts.Template.Enums.FieldType.Number, dto.Fields.Single().Type);
            Assert.Equal(1, dto.Pages.Single().MinimumValues);
            Assert.True(dto.Deleted);

            var back = dto.ConvertToTemplateDef();

            Assert.Equal(def.Id, back.Id);
            Assert.Equal(fieldId, back.Fields.Single().Id);
            Assert.Equal(FieldType.Number, back.Fields.Single().Type);
            Assert.Equal(2, back.Pages.Single().Number);
            Assert.True(back.Deleted);
        }

        [Fact]
        public void Form_round_trip_maps_employee_to_user_and_deleted_to_deleted_date()
        {
            var employeeId = Guid.NewGuid();
            var fieldId = Guid.NewGuid();
            var def = new FormDef
            {
                Id = Guid.NewGuid(),
                Name = "Form 1",
                EmployeeId = employeeId,
                Deleted = true,
                LastUpdatedDate = "2024-05-01T10:00:00",
                Values = new List<ValueDef> { new ValueDef { FieldId = fieldId, Value = "42" } }
            };

            var dto = def.ConvertToFormDto();

            Assert.Equal(employeeId, dto.UserId);
            // This string has no offset, so 10:00 stays 10:00 and is only marked as UTC.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), dto.LastUpdatedDate);
            Assert.Equal(DateTimeKind.Utc, dto.LastUpdatedDate.Value.Kind);
            // A deleted form takes its last update date as its deletion date.
            Assert.Equal(dto.LastUpdatedDate, dto.DeletedDate);
            Assert.Equal("42", dto.Values.Single(v => v.FieldId == fieldId).Value);

            var back = dto.ConvertToFormDef();

            Assert.Equal(employeeId, back.EmployeeId);
            Assert.True(back.Deleted);
            Assert.Equal("Form 1", back.Name);
            Assert.Equal("42", back.Values.Single().Value);

            // Not deleted either way: no deletion date, and a cleared date clears the flag.
            def.Deleted = false;
            // Reuses the same def after the round trip, with only the flag changed.
            Assert.Null(def.ConvertToFormDto().DeletedDate);
            dto.DeletedDate = null;
            // Deleted is nullable: a missing DeletedDate gives null, not false.
            Assert.Null(dto.ConvertToFormDef().Deleted);
        }

        [Fact]
        public void Item_collections_round_trip_with_their_items()
        {
            var itemId = Guid.NewGuid();
            var defs = new List<ItemCollectionDef>
            {
                new ItemCollectionDef { Id = Guid.NewGuid(), Name = "Colours", Items = new List<ItemDef> { new ItemDef { Id = itemId, DisplayName = "Red", Value = "r", SortNumber = 3 } } }
            };

            var dtos = defs.ConvertToItemCollectionDtos().ToList();

            var item = dtos.Single().Items.Single();
            Assert.Equal("Colours", dtos.Single().Name);
            // The tuple compares all three item members in one assertion.
            Assert.Equal(("Red", "r", 3), (item.DisplayName, item.Value, item.SortNumber));

            var back = dtos.ConvertToItemCollectionDefs().Single();

            Assert.Equal(defs[0].Id, back.Id);
            Assert.Equal(itemId, back.Items.Single().Id);
            Assert.Equal("Red", back.Items.Single().DisplayName);
        }

        /// <summary>
        /// A DTO whose links are framework objects, next to a date of its own.
        /// </summary>
        public class LinksDto
        {
            /// <summary>
            /// This is the only DateTime member; every other member holds Uri objects, which the
            /// conversion must not walk into.
            /// </summary>
            public DateTime LastUpdatedDate { get; set; }
            public Dictionary<string, Uri> LinksByName { get; set; }
            public List<Uri> Links { get; set; }
            public Uri[] Mirrors { get; set; }
        }

        [Fact]
        public void Dates_become_utc_without_walking_framework_objects_in_lists_and_dictionaries()
        {
            var photo = new Uri("files/photo.jpg", UriKind.Relative);
            var dto = new LinksDto
            {
                LastUpdatedDate = new DateTime(2024, 5, 1, 10, 0, 0),
                LinksByName = new Dictionary<string, Uri> { ["photo"] = photo },
                Links = new List<Uri> { photo },
                Mirrors = new[] { photo },
            };

            // Run on a type with no converter of its own, so SetDatesAsUtc works on any object,
            // not just on the contract types.
            dto.SetDatesAsUtc();

            Assert.Equal(DateTimeKind.Utc, dto.LastUpdatedDate.Kind);
            // Assert.Same checks reference identity, so a Uri copied or rebuilt during the walk
            // would fail here, as it would in the list and the array below.
            Assert.Same(photo, dto.LinksByName["photo"]);
            Assert.Same(photo, dto.Links.Single());
            Assert.Same(photo, dto.Mirrors.Single());
        }
    }
}
