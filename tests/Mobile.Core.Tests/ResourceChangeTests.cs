using System;
using System.Linq;
using Mobile.Common;
using Mobile.Common.Models;
using Mobile.Core.Sync;

namespace Mobile.Core.Tests
{
    public class ResourceChangeTests
    {
        [Fact]
        public void ChangesThatCannotBeReadAreLeftOut()
        {
            var id = Guid.NewGuid();
            var templateId = Guid.NewGuid();
            var timeStamp = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            var changes = new[]
            {
                new ResourceChangeDto { ResourceId = "not-an-id", ResourceType = ResourceType.Form, Data = new { Name = "bad id" } },
                new ResourceChangeDto { ResourceId = Guid.NewGuid().ToString(), ResourceType = ResourceType.Form },
                new ResourceChangeDto { ResourceId = id.ToString(), ResourceType = ResourceType.Form, TimeStamp = timeStamp, Data = new { Name = "Kept", TemplateId = templateId } }
            };

            var form = Assert.Single(changes.ToFormDbos(null));

            Assert.Equal(id, form.Id);
            Assert.Equal(templateId, form.TemplateId);
            Assert.Equal(timeStamp.ToDbDate(), form.LastUpdatedDate);
        }
    }
}
